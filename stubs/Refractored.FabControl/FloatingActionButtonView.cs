// Stand-in for Refractored.FabControl: the floating action button, a view whose tap runs its
// Command.
using System.Windows.Input;
using Xamarin.Forms;

namespace Refractored.FabControl
{
    public class FloatingActionButtonView : View
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(FloatingActionButtonView));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public string ImageName { get; set; }
        public bool HasShadow { get; set; }
        public Color ColorNormal { get; set; }
        public Color ColorPressed { get; set; }
        public Color ColorRipple { get; set; }

        /// <summary>A tap on the button.</summary>
        public void SendClicked()
        {
            if (Command?.CanExecute(null) == true)
                Command.Execute(null);
        }
    }
}
