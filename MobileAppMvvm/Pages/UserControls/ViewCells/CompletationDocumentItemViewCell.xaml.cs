/*
 * A list cell that lets its ExpandButton run a command supplied from outside. Command and
 * CommandParameter are bindable properties on the cell. The constructor binds the button's own
 * command and parameter to them, so whatever the parent binds onto the cell reaches the button.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.UserControls.ViewCells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CompletationDocumentItemViewCell : ViewCell
	{
	    /// <summary>
	    /// Both properties default to null, so the button has no command until one is bound.
	    /// </summary>
	    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CompletationDocumentItemViewCell), null, BindingMode.OneWay);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(CompletationDocumentItemViewCell), null, BindingMode.OneWay);
	    public static readonly BindableProperty IsExpandButtonVisibleProperty = BindableProperty.Create("IsExpandButtonVisible", typeof(bool), typeof(CompletationDocumentItemViewCell), false, BindingMode.OneWay);

	    public ICommand Command
	    {
	        get { return (ICommand)GetValue(CommandProperty); }
	        set
	        {
	            // Returning early on an equal value avoids setting the property again and raising
	            // a repeat change notification.
	            if (Equals(Command, value)) return;
	            SetValue(CommandProperty, value);
	            OnPropertyChanged(nameof(Command));
	        }
	    }

	    public object CommandParameter
	    {
	        get { return GetValue(CommandParameterProperty); }
	        set
	        {
	            if (Equals(CommandParameter, value)) return;
	            SetValue(CommandParameterProperty, value);
	            OnPropertyChanged(nameof(CommandParameter));
	        }
	    }
	    
        public CompletationDocumentItemViewCell()
        {
            InitializeComponent();

            // This must follow InitializeComponent, which creates ExpandButton. The source is the
            // cell, not its BindingContext, so the button tracks the cell's properties.
            ExpandButton.SetBinding(Button.CommandProperty, new Binding(nameof(Command), source: this));
            ExpandButton.SetBinding(Button.CommandParameterProperty, new Binding(nameof(CommandParameter), source: this));
        }
    }
}
