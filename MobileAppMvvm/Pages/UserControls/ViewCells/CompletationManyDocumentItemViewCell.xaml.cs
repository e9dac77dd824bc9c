/*
 * A list cell whose expand button runs whatever command and parameter are set on the cell itself.
 * Command and CommandParameter are bindable properties, and the constructor binds the button's own
 * command properties to them, so a command set on the cell later still reaches the button.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.UserControls.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompletationManyDocumentItemViewCell : ViewCell
    {
        /// <summary>
        /// Defaults to null, in which case the button has no command to run.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(propertyName: "Command", returnType: typeof(ICommand), declaringType: typeof(CompletationManyDocumentItemViewCell), defaultValue: null);
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set
            {
                // object.Equals handles null on either side, so setting the same value again
                // returns before SetValue.
                if (object.Equals(Command, value))
                    return;
                SetValue(CommandProperty, value);
                OnPropertyChanged("Command");
            }
        }

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(propertyName: "CommandParameter", returnType: typeof(object), declaringType: typeof(CompletationManyDocumentItemViewCell), defaultValue: null);
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set
            {
                if (object.Equals(CommandParameter, value))
                    return;
                SetValue(CommandParameterProperty, value);
                OnPropertyChanged("CommandParameter");
            }
        }

        public static readonly BindableProperty IsExpandButtonVisibleProperty = BindableProperty.Create(propertyName: "IsExpandButtonVisible", returnType: typeof(bool), declaringType: typeof(CompletationManyDocumentItemViewCell), defaultValue: false);

        public CompletationManyDocumentItemViewCell()
        {
            InitializeComponent();
            
            // The source is the cell, not its BindingContext, so these bindings read the cell's
            // properties rather than the list item's. This must come after InitializeComponent,
            // which creates ExpandButton.
            ExpandButton.SetBinding(Button.CommandProperty, new Binding("Command", source: this));
            ExpandButton.SetBinding(Button.CommandParameterProperty, new Binding("CommandParameter", source: this));
        }
    }
}
