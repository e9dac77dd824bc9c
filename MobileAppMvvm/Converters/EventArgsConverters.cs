using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppMvvm.Converters
{
    /// <summary>
    /// Turns an event's arguments into the parameter that EventToCommandBehavior hands to its
    /// command.
    /// </summary>
    public abstract class EventArgsConverter<TEventArgs> : IValueConverter where TEventArgs : EventArgs
    {
        protected abstract object Convert(TEventArgs eventArgs);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is TEventArgs eventArgs ? Convert(eventArgs) : value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary>The tapped row's item.</summary>
    public class ItemTappedEventArgsConverter : EventArgsConverter<ItemTappedEventArgs>
    {
        protected override object Convert(ItemTappedEventArgs eventArgs) => eventArgs.Item;
    }

    /// <summary>The appearing row's item.</summary>
    public class ItemAppearingEventArgsConverter : EventArgsConverter<ItemVisibilityEventArgs>
    {
        protected override object Convert(ItemVisibilityEventArgs eventArgs) => eventArgs.Item;
    }

    /// <summary>Completed carries nothing: the command gets no parameter.</summary>
    public class CompletedEventArgsConverter : EventArgsConverter<EventArgs>
    {
        protected override object Convert(EventArgs eventArgs) => null;
    }

    /// <summary>The switch's new state.</summary>
    public class ToggledEventArgsConverter : EventArgsConverter<ToggledEventArgs>
    {
        protected override object Convert(ToggledEventArgs eventArgs) => eventArgs.Value;
    }

    /// <summary>Whether the element got the focus.</summary>
    public class FocusedEventArgsConverter : EventArgsConverter<FocusEventArgs>
    {
        protected override object Convert(FocusEventArgs eventArgs) => eventArgs.IsFocused;
    }
}
