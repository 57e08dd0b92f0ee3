/*
 * A tappable menu entry, built in XAML from a label (lText) and an image (iImage), that runs a
 * bound ICommand when tapped. It dims its label while the command cannot execute. Replacing
 * Command moves the CanExecuteChanged subscription from the old command to the new one and
 * recolours the label at once. Each later CanExecuteChanged event recolours it again. Text and
 * Image are plain properties that pass straight through to the child views.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.valtatia.ProofOfDelivery.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuButton : ContentView
    {
        #region *** Properties ***
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(MenuButton), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: CommandPropertyChanged);

        private static void CommandPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var cmd = oldvalue as ICommand;
            // Unsubscribing from the old command stops it from recolouring this button after the
            // command has been replaced.
            if (cmd != null) cmd.CanExecuteChanged -= ((MenuButton)bindable).CommandOnCanExecuteChanged;
            cmd = newvalue as ICommand;
            // The colour is refreshed straight away because the new command may already be
            // disabled.
            if (cmd != null) cmd.CanExecuteChanged += ((MenuButton)bindable).CommandOnCanExecuteChanged;
            ((MenuButton)bindable).CommandOnCanExecuteChanged(cmd, EventArgs.Empty);
        }

        private void CommandOnCanExecuteChanged(object sender, EventArgs eventArgs)
        {
            var command = (ICommand)GetValue(CommandProperty);
            // A null command counts as enabled and gets white text; a command whose
            // CanExecute(null) is false gets near-black RGB 25,25,25.
            if (command == null || command.CanExecute(null))
                lText.TextColor = Color.White;
            else
                lText.TextColor = Color.FromRgb(25, 25, 25);
        }

        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        public string Text
        {
            get
            {
                return lText.Text;
            }
            set
            {
                lText.Text = value;
            }
        }

        public ImageSource Image
        {
            get
            {
                return iImage.Source;
            }
            set
            {
                iImage.Source = value;
            }
        }
        #endregion

        #region *** Constructor ***
        public MenuButton()
        {
            InitializeComponent();
        }
        #endregion

        #region *** Event Methods ***
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // CanExecute is checked again at tap time, so a disabled command is not executed even
            // though the view still receives taps. Null is passed as the parameter, matching the
            // CanExecute(null) check.
            if (Command != null && Command.CanExecute(null))
            {
                Command.Execute(null);
            }
        }
        #endregion
    }
}
