/*
 * Maps a bound value to a WPF Visibility: null, or a UserWarnings whose NumOfAlerts is zero, gives
 * Hidden, and any other value gives Visible.
 */
using System;
using System.Windows.Data;
using SelvaZo;
using System.Windows;
using MelteDex.SettingsGUI;

namespace MelteDex.Infrastructure
{
    class NullToHiddenConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // Hidden rather than Collapsed keeps the element's layout space while no alerts
                // exist.
                if(value is UserWarnings && ((UserWarnings)value).NumOfAlerts == 0)
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings can use this converter.
            throw new NotSupportedException();
        }
    }
}
