using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppMvvm.Converters
{
    /// <summary>
    /// A one-way converter from one value and the binding's parameter.
    /// </summary>
    public abstract class OneWayConverter : IValueConverter
    {
        protected abstract object Convert(object value, string parameter);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => Convert(value, parameter as string);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    public class InverseBoolConverter : OneWayConverter
    {
        protected override object Convert(object value, string parameter) => !(value is bool b && b);

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => !(value is bool b && b);
    }

    /// <summary>Visible when the text is not empty.</summary>
    public class StringToVisibilityConverter : OneWayConverter
    {
        protected override object Convert(object value, string parameter) => !string.IsNullOrEmpty(value?.ToString());
    }

    /// <summary>Visible when there is an image.</summary>
    public class ImageToVisibilityConverter : OneWayConverter
    {
        protected override object Convert(object value, string parameter) => value != null;
    }

    /// <summary>True is the accent colour, false the default text colour.</summary>
    public class BoolToColorConverter : OneWayConverter
    {
        protected override object Convert(object value, string parameter)
            => value is bool b && b ? Color.FromHex(parameter ?? "4caf50") : Color.Default;
    }

    /// <summary>True paints the row in the colour given as the parameter (hex), false leaves it clear.</summary>
    public class BoolToBackgroundColorConverter : OneWayConverter
    {
        protected override object Convert(object value, string parameter)
            => value is bool b && b ? Color.FromHex(parameter) : Color.Transparent;
    }

    /// <summary>
    /// The margin of a row part beside the select checkbox and the menu button: "left" makes room
    /// while not selecting, "right" while selecting (the menu button is hidden then).
    /// </summary>
    public class BoolToMarginConverter : OneWayConverter
    {
        protected override object Convert(object value, string parameter)
        {
            var selecting = value is bool b && b;
            return parameter == "right"
                ? new Thickness(0, 0, selecting ? 16 : 0, 0)
                : new Thickness(selecting ? 0 : 16, 0, 0, 0);
        }
    }

    /// <summary>A date as text; "GeneralShort" is the short date and time of the culture.</summary>
    public class DateTimeToStringConverter : OneWayConverter
    {
        protected override object Convert(object value, string parameter)
            => value is DateTime date ? date.ToString(parameter == "GeneralShort" ? "g" : parameter) : value;
    }
}
