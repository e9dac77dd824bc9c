/*
 * A Xamarin.Forms list cell whose ExpandButton is wired in code to the cell's own bindable
 * properties. The constructor builds the XAML tree and then binds the button's command, parameter
 * and visibility to Command, CommandParameter and IsSelectMode. A page can therefore set these on
 * the cell, and the button follows. Visibility comes from IsSelectMode through
 * InverseBoolConverter.
 */
using Plugin.InputKit.Shared.Controls;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.UserControls.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticleViewCell : ViewCell
    {
        public ArticleViewCell()
        {
            // This must run first, because ExpandButton is only assigned here and the SetBinding
            // calls below need it.
            InitializeComponent();
            // Passing source: this binds to the cell itself rather than to its BindingContext,
            // which holds the row's item.
            ExpandButton.SetBinding(Button.CommandProperty, new Binding("Command", source:this));
            ExpandButton.SetBinding(Button.CommandParameterProperty, new Binding("CommandParameter", source: this));
            ExpandButton.SetBinding(Button.IsVisibleProperty, new Binding("IsSelectMode", converter: new Converters.InverseBoolConverter(), source: this));
        }
        public static readonly BindableProperty CommandProperty =
           BindableProperty.Create("Command", typeof(ICommand), typeof(ArticleViewCell), null, BindingMode.TwoWay);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            // Bindings write through SetValue directly and skip this setter. The equality check
            // only applies when code assigns the property.
            set
            {
                if (Equals(Command, value))
                    return;

                SetValue(CommandProperty, value);
                OnPropertyChanged();
            }
        }
        public static readonly BindableProperty CommandParameterProperty =
         BindableProperty.Create("CommandParameter", typeof(object), typeof(ArticleViewCell), null, BindingMode.TwoWay);

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set
            {
                if (Equals(CommandParameter, value))
                    return;

                SetValue(CommandParameterProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty IsSelectModeProperty =
            BindableProperty.Create("IsSelectMode", typeof(bool), typeof(ArticleViewCell), false, BindingMode.TwoWay);
        public bool IsSelectMode
        {
            get { return (bool)GetValue(IsSelectModeProperty); }
            set
            {
                if (IsSelectMode == value)
                    return;

                SetValue(IsSelectModeProperty, value);
                OnPropertyChanged();
            }
        }
    }

}
