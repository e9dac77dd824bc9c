/*
 * Wraps a XAML layout as a tappable menu button. Text, IconImage and BtnBackgroundColor pass
 * straight through to the named child views. Command and CommandParameter are bindable properties,
 * and they are read only at the moment of a tap. The tap recognizer added in the constructor
 * checks CanExecute with the current parameter before it runs the command.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.UserControls.BigButton
{
    /// <summary>
    /// A large menu button with an icon and a text; a tap runs Command with CommandParameter.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationButton : ContentView
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(NavigationButton));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(NavigationButton));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// This is not a bindable property, because the value lives only in the BtnText label, so
        /// it can be assigned but not bound.
        /// </summary>
        public string Text
        {
            get => BtnText.Text;
            set => BtnText.Text = value;
        }

        public string IconImage
        {
            // Returns the ImageSource's ToString, which need not equal the string that was
            // assigned, and returns null while no source is set.
            get => BtnIcon.Source?.ToString();
            set => BtnIcon.Source = value;
        }

        public Color BtnBackgroundColor
        {
            get => BtnContent.BackgroundColor;
            set => BtnContent.BackgroundColor = value;
        }

        public NavigationButton()
        {
            InitializeComponent();
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // A null command, or one whose CanExecute returns false for the current
                    // parameter, makes the tap do nothing.
                    if (Command?.CanExecute(CommandParameter) == true)
                        Command.Execute(CommandParameter);
                })
            });
        }
    }
}
