/*
 * A list cell whose expand button runs a command and parameter supplied from outside the cell. The
 * constructor binds the button's Command and CommandParameter to the cell's own bindable
 * properties of the same names. Whatever is bound or assigned to the cell therefore flows through
 * to the button.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.UserControls.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentItemViewCell : ViewCell
    {
        /// <summary>
        /// The registered name "Command" is the path the constructor's binding reads. The null
        /// default leaves the button with no command until one is set.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand),
            typeof(DocumentItemViewCell), null);

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter",
            typeof(object), typeof(DocumentItemViewCell), null);

        /// <summary>
        /// Defaults to false when nothing sets it.
        /// </summary>
        public static readonly BindableProperty IsExpandButtonVisibleProperty = BindableProperty.Create(
            "IsExpandButtonVisible", typeof(bool), typeof(DocumentItemViewCell), default(bool));

        public DocumentItemViewCell()
        {
            InitializeComponent();

            // The source is the cell itself, not its BindingContext. In a list, the BindingContext
            // would be the item rather than the cell.
            ExpandButton.SetBinding(Button.CommandProperty,
                new Binding("Command", source: this));
            ExpandButton.SetBinding(Button.CommandParameterProperty,
                new Binding("CommandParameter", source: this));
        }

        public ICommand Command
        {
            get => (ICommand) GetValue(CommandProperty);
            set
            {
                // An equal value returns early, so no SetValue call and no change notification
                // follow.
                if (Equals(Command, value)) return;
                SetValue(CommandProperty, value);
                OnPropertyChanged(nameof(Command));
            }
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set
            {
                if (Equals(CommandParameter, value)) return;
                SetValue(CommandParameterProperty, value);
                OnPropertyChanged(nameof(CommandParameter));
            }
        }
    }
}
