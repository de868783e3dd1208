using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace GTA5ModInstaller.Avalonia.Converters
{
    /// <summary>
    /// True when the bound tab name equals the converter parameter, so a page shows only while its
    /// tab is the current one.
    /// </summary>
    public class TabVisibilityConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            value is string tab && parameter is string page && string.Equals(tab, page, StringComparison.Ordinal);

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
