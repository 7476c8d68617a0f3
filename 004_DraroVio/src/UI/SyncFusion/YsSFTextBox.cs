/*
 * Wraps a Syncfusion input layout around an Entry built in the constructor, so the layout draws
 * the hint and border while most properties here read or write that Entry. IsReadOnly is the
 * inverse of IsEnabled and grays the text. MaxLength takes effect only once it is set, when a
 * TextChanged handler starts cutting longer text back to it.
 */
using Syncfusion.XForms.TextInputLayout;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace DraroVio.UI.SyncFusion
{
    public class YsSFTextBox : SfTextInputLayout
    {
        /// <summary>
        /// Stays 0 until MaxLength is set, and since no handler is attached until then, the zero
        /// limit cuts nothing.
        /// </summary>
        public int length = 0;

        public Entry entry { get; set; }
        public string Nome { get; set; }
        public bool IsReadOnly
        {
            get
            {
                // Also reads true when IsEnabled was turned off directly.
                return !this.IsEnabled;
            }

            set
            {
                this.IsEnabled = !value;
                if (value)
                {
                    entry.TextColor = Color.LightGray;
                }
                else
                {
                    entry.TextColor = Color.Black;
                }
            }

        }
        public String Text
        {
            get
            {
                return entry.Text;
            }
            set
            {
                entry.Text = value;
            }
        }

        public Keyboard Keyboard { get => entry.Keyboard; set => entry.Keyboard = value; }
        /// <summary>
        /// Set-only: each assignment adds another handler to the Entry, and none can be removed
        /// through this property.
        /// </summary>
        public EventHandler<TextChangedEventArgs> TextChanged { set { entry.TextChanged += value; } }
        public string Rotulo
        {
            // The caption lives on the layout's Hint, not on the Entry placeholder.
            get { return Hint; }
            set { Hint = value; }
        }
        public ReturnType ReturnType
        {
            get
            {
                return entry.ReturnType;
            }
            set
            {
                entry.ReturnType = value;
            }
        }
        public ICommand ReturnCommand
        {
            get
            {
                return entry.ReturnCommand;
            }
            set
            {
                entry.ReturnCommand = value;
            }
        }
        public Color EntryPHBackgroundColor
        {
            get
            {
                return entry.PlaceholderColor;
            }
            set
            {
                entry.PlaceholderColor = value;
            }
        }
        /// <summary>
        /// EntryPH and Placeholder both map to the same Entry placeholder, so the last one set
        /// wins.
        /// </summary>
        public string EntryPH
        {
            get
            {
                return entry.Placeholder;
            }
            set
            {
                entry.Placeholder = value;
            }
        }
        public double FontSize
        {
            get
            {
                return entry.FontSize;
            }
            set
            {
                entry.FontSize = value;
            }
        }

        public TextAlignment HorizontalTextAlignment
        {

            get
            {
                return entry.HorizontalTextAlignment;
            }
            set
            {
                entry.HorizontalTextAlignment = value;
            }
        }
        public String Placeholder
        {
            get
            {
                return entry.Placeholder;
            }
            set
            {
                entry.Placeholder = value;
            }
        }
        public bool IsPassword
        {
            get
            {
                return entry.IsPassword;
            }
            set
            {
                entry.IsPassword = value;
            }
        }
        public bool VerPassword
        {
            get
            {
                // Controls the layout's show-password toggle, separate from IsPassword on the
                // Entry.
                return EnablePasswordVisibilityToggle;
            }
            set
            {
                EnablePasswordVisibilityToggle = value;
            }
        }
        /// <summary>
        /// Set-only like TextChanged: each assignment adds a handler.
        /// </summary>
        public EventHandler Completed { set { entry.Completed += value; } }
        public ContainerType TipoBorda
        {
            get { return ContainerType; }
            set { ContainerType = value; }
        }

        /// <summary>
        /// Seta campo como obrigatório
        /// </summary>
        public bool Obrigatorio { get; set; }
        public int MaxLength
        {
            get { return length; }
            set
            {
                length = value;
                // Each assignment subscribes the handler again; it reads MaxLength on every
                // change, so the latest value applies.
                AddMaxLenght(length);
            }
        }
        public YsSFTextBox()
        {
            entry = new Entry();
            InputView = entry;
            BackgroundColor = Color.Transparent;
            ContainerType = ContainerType.Filled;
            // Height depends on the platform: 25 on iOS, 50 elsewhere.
            entry.HeightRequest = (Device.RuntimePlatform == "iOS" ? 25 : 50);
        }
        public void AddMaxLenght(int lenght)
        {
            entry.TextChanged += Entry_TextChanged; 
        }

        /// <summary>
        /// Writing Text back fires TextChanged once more, and that pass finds nothing left to cut.
        /// </summary>
        private void Entry_TextChanged(object sender , TextChangedEventArgs e)
        {
            var Text = ((Entry)sender).Text;
            // Text is null when the entry is cleared to null, so it is skipped; MaxLength below
            // zero makes Remove throw.
            if (Text != null && Text.Length > MaxLength)
            {
                // E.g. MaxLength 5 turns abcdefg into abcde.
                Text = Text.Remove(MaxLength);
            }
            ((Entry)sender).Text = Text;
        }
      
    }
}
