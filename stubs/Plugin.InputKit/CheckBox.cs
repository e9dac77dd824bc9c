// Stand-in for Plugin.InputKit's CheckBox: a bindable checked state with the look properties
// that the app's XAML sets.
using Xamarin.Forms;

namespace Plugin.InputKit.Shared.Controls
{
    public class CheckBox : ContentView
    {
        public enum CheckType { Box, Material }

        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay);

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public Color Color { get; set; }
        public Color BorderColor { get; set; }
        public CheckType Type { get; set; }
    }
}
