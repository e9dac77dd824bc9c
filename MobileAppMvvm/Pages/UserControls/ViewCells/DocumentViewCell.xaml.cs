/*
 * Renders one document row in a list and lets the hosting list drive it through bindable
 * properties: a command with its parameter, and five boolean flags. The constructor binds these to
 * elements declared in the cell's XAML. Each binding uses the cell itself as source, so the row's
 * BindingContext stays free for the document item. IsSelectMode drives several elements at once:
 * it shows the checkbox, hides the expand button, and feeds margin converters for the names block
 * and date label. The two extra-field flags are not bound in the constructor.
 */
namespace MobileAppMvvm.Pages.UserControls.ViewCells
{
    using System.Windows.Input;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentViewCell : ViewCell
    {
        /// <summary>
        /// Defaults to null, so the expand button has no command to run until the host supplies
        /// one.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(propertyName: nameof(Command), returnType: typeof(ICommand), declaringType: typeof(DocumentViewCell), defaultValue: default(ICommand));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set
            {
                // Skips the write and the extra notification when the same instance is assigned;
                // Equals compares references unless the command type overrides it.
                if (Equals(Command, value))
                {
                    return;
                }

                SetValue(CommandProperty, value);
                // With no argument, the caller-name parameter fills in "Command". Bindings and
                // XAML setters write through SetValue directly, so this setter, its guard and this
                // call run only when code assigns the CLR property.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds any object, null by default; it is forwarded unchanged to the expand button's
        /// CommandParameter.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(propertyName: nameof(CommandParameter), returnType: typeof(object), declaringType: typeof(DocumentViewCell), defaultValue: default(object));

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set
            {
                if (Equals(CommandParameter, value))
                {
                    return;
                }

                SetValue(CommandParameterProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Defaults to false, so the contractor name stays hidden unless the host turns it on.
        /// </summary>
        public static readonly BindableProperty IsContractorNameVisibleProperty = BindableProperty.Create(propertyName: nameof(IsContractorNameVisible), returnType: typeof(bool), declaringType: typeof(DocumentViewCell), defaultValue: default(bool));

        public bool IsContractorNameVisible
        {
            get { return (bool)GetValue(IsContractorNameVisibleProperty); }
            set
            {
                if (IsContractorNameVisible == value)
                {
                    return;
                }

                SetValue(IsContractorNameVisibleProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// At the default false, the expand button is visible and the checkbox is hidden; true
        /// swaps them and changes both bound margins.
        /// </summary>
        public static readonly BindableProperty IsSelectModeProperty = BindableProperty.Create(propertyName: nameof(IsSelectMode), returnType: typeof(bool), declaringType: typeof(DocumentViewCell), defaultValue: default(bool));

        public bool IsSelectMode
        {
            get { return (bool)GetValue(IsSelectModeProperty); }
            set
            {
                if (IsSelectMode == value)
                {
                    return;
                }

                SetValue(IsSelectModeProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty IsOriginalNumberVisibleProperty = BindableProperty.Create(propertyName: nameof(IsOriginalNumberVisible), returnType: typeof(bool), declaringType: typeof(DocumentViewCell), defaultValue: default(bool));

        public bool IsOriginalNumberVisible
        {
            get { return (bool)GetValue(IsOriginalNumberVisibleProperty); }
            set
            {
                if (IsOriginalNumberVisible == value)
                {
                    return;
                }

                SetValue(IsOriginalNumberVisibleProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Like the other flags, defaults to false.
        /// </summary>
        public static readonly BindableProperty IsExtraField1VisibleProperty = BindableProperty.Create(propertyName: nameof(IsExtraField1Visible), returnType: typeof(bool), declaringType: typeof(DocumentViewCell), defaultValue: default(bool));

        public bool IsExtraField1Visible
        {
            get { return (bool)GetValue(IsExtraField1VisibleProperty); }
            set
            {
                if (IsExtraField1Visible == value)
                {
                    return;
                }

                SetValue(IsExtraField1VisibleProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty IsExtraField2VisibleProperty = BindableProperty.Create(propertyName: nameof(IsExtraField2Visible), returnType: typeof(bool), declaringType: typeof(DocumentViewCell), defaultValue: default(bool));

        public bool IsExtraField2Visible
        {
            get { return (bool)GetValue(IsExtraField2VisibleProperty); }
            set
            {
                if (IsExtraField2Visible == value)
                {
                    return;
                }

                SetValue(IsExtraField2VisibleProperty, value);
                OnPropertyChanged();
            }
        }

        public DocumentViewCell()
        {
            // Must run first because it creates the named elements used below; binding before it
            // would dereference null fields.
            InitializeComponent();

            // Setting source to this makes the button read the cell's own Command rather than a
            // property of the row item in BindingContext.
            ExpandButton.SetBinding(Button.CommandProperty, new Binding(nameof(Command), source: this));
            ExpandButton.SetBinding(Button.CommandParameterProperty, new Binding(nameof(CommandParameter), source: this));
            // One-way through InverseBoolConverter: with IsSelectMode true the button is hidden,
            // and with false it is shown, the opposite of the checkbox.
            ExpandButton.SetBinding(
                Button.IsVisibleProperty,
                new Binding(nameof(IsSelectMode), BindingMode.OneWay, new Converters.InverseBoolConverter(), source: this));

            ContractorName.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(IsContractorNameVisible), source: this));

            OriginalNumber.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(IsOriginalNumberVisible), source: this));

            SelectableCheckbox.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(IsSelectMode), source: this));
            // The same converter type is used here with parameter "left" and for the date label
            // with "right", so the output depends on both IsSelectMode and that string.
            Names.SetBinding(View.MarginProperty, new Binding(nameof(IsSelectMode), BindingMode.Default, new Converters.BoolToMarginConverter(), "left", source: this));
            DateLabel.SetBinding(View.MarginProperty, new Binding(nameof(IsSelectMode), BindingMode.Default, new Converters.BoolToMarginConverter(), "right", source: this));
        }
    }
}
