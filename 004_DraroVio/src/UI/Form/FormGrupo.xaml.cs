/*
 * Collapsible group of form fields: a title label sits above an inner layout whose children are
 * the fields, and a button toggles between hiding that layout with the frame shrunk to 40 and
 * showing it again at the height captured during construction.
 */
using System;
using System.Collections.Generic;
using DraroVio;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Plugin.LocalNotifications;

using Newtonsoft.Json;

namespace DraroVio.UI.Form
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormGrupo : ContentView
    {
        /// <summary>
        /// Reads and writes go straight to the header label, so there is no separate backing value.
        /// </summary>
        public string Titulo
        {
            get{ return lblTitulo.Text; }
            set{ lblTitulo.Text = value; }
        }
        public int ID { get; set; }
        /// <summary>
        /// This is the inner layout's own child collection, so changes here change the layout.
        /// Formularios.LimpaValores walks it and casts every entry to FormCampo, so only field
        /// views belong here.
        /// </summary>
        public IList<View> Campos
        {
            get{ return this.layMain.Children; }
        }

        /// <summary>
        /// "Down" means expanded and "Up" means collapsed. YsGroup_Clicked compares against these
        /// exact strings.
        /// </summary>
        string Direction = "Down";
        double height;

        ImageSource IconUp;
        ImageSource IconDown;
        
        public FormGrupo()
        {
            InitializeComponent();
            btnCollapse.IsVisible = false;
            // This is read after InitializeComponent so any height set in XAML is captured, and it
            // is applied to the frame on expand. If none was set, Xamarin.Forms reports -1, which
            // restores automatic sizing.
            height = this.layMain.HeightRequest;

            // Glyph codes are read by reflection from static FontAwesome fields. An icon stays
            // null when its field holds null, which leaves the button without an image.
            object ObjUp = typeof(FontAwesome).GetField("SortUp").GetValue(null);
            object ObjDown = typeof(FontAwesome).GetField("SortDown").GetValue(null);

            if(ObjUp != null)
            {
                IconUp = DraroVio.UI.FontAwesome.Get(ObjUp.ToString(), Color.Black, 20);
            }
            if(ObjDown != null)
            {
                IconDown = DraroVio.UI.FontAwesome.Get(ObjDown.ToString(), Color.Black, 20);
            }

        } 

        void YsGroup_Clicked(object sender, EventArgs e)
        {

            if(Direction == "Down")
            {
                Direction = "Up";
                this.layMain.IsVisible = false;
                // While collapsed, the frame is fixed at 40 units whatever height was captured.
                frame.HeightRequest = 40;
                btnCollapse.ImageSource = IconDown;
                return;
            }

            Direction = "Down";
            this.layMain.IsVisible = true;
            frame.HeightRequest = height;
            btnCollapse.ImageSource = IconUp;
        }
    }
}
