/*
 * Maps a bound bool to a window state: true gives Maximized, and false, null or a non-bool gives
 * Normal.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

public sealed class BoolToWindowStateConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => (value as bool?).GetValueOrDefault() ? WindowState.Maximized : WindowState.Normal;

    /// <summary>
    /// Always returns null, so no window state is mapped back to a bool.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => null;
}
