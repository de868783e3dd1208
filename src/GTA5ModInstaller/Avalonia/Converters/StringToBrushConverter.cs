using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace GTA5ModInstaller.Avalonia.Converters
{
    /// <summary>
    /// A colour text such as "#RRGGBB" or "#AARRGGBB" (the view models keep colours as text) to a
    /// brush; anything else gives a transparent brush.
    /// </summary>
    public class StringToBrushConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            value is string text && Color.TryParse(text, out var color)
                ? new SolidColorBrush(color)
                : new SolidColorBrush(Colors.Transparent);

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
