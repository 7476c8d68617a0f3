/*
 * Dashboard group with a title, a child list exposed as Campos, and a collapse button. The
 * constructor keeps the layout's requested height and looks up the up and down icons by field
 * name. Each click flips Direction and swaps the content visibility, the frame height and the
 * button icon.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace DraroVio.UI.Form
{
    public partial class DashboardGrupo : ContentView
    {
        public string Titulo
        {
            get => lblTitulo.Text;
            set => lblTitulo.Text = value;
        }

        public IList<View> Campos
        {
            get => layMain.Children;
        }

        private double height;
        private ImageSource IconUp;
        private ImageSource IconDown;
        private string Direction = "Down";

        public DashboardGrupo()
        {
            InitializeComponent();

            // Read once here, this is the height the frame gets back on expanding. If the markup
            // sets none, it is Xamarin's default of -1.
            height = layMain.HeightRequest;

            object val1 = typeof(FontAwesome).GetField("SortUp").GetValue(null);
            object val2 = typeof(FontAwesome).GetField("SortDown").GetValue(null);

            // A null field value leaves that icon unset, so the button shows no image in that
            // state.
            if (val1 != null)
                IconUp = FontAwesome.Get(val1.ToString(), Color.Black, 20);

            if (val2 != null)
                IconDown = FontAwesome.Get(val2.ToString(), Color.Black, 20);
        }

        private void YsGroup_Clicked(object sender, System.EventArgs e)
        {
            if (Direction == "Down")
            {
                Direction = "Up";
                layMain.IsVisible = false;
                // While collapsed the frame is fixed at 40, and the button shows IconDown; while
                // expanded it shows IconUp.
                frame.HeightRequest = 40;
                btnCollapse.ImageSource = IconDown;
            }
            else
            {
                Direction = "Down";
                layMain.IsVisible = true;
                frame.HeightRequest = height;
                btnCollapse.ImageSource = IconUp;
            }
        }
    }
}
