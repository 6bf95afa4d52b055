/*
 * Inverts BooleanToVisibilityConverter: true gives Collapsed, or Hidden when the parameter's text
 * is "Hidden", and false gives Visible.
 */
using System.Windows.Controls;
using System.Windows.Data;
using System;
using System.Windows;
using System.Globalization;

namespace MelteDex.Infrastructure
{
    public class ReverseBooleanToVisibilityConverter : IValueConverter
    {
        private BooleanToVisibilityConverter m_InnerConverter = new BooleanToVisibilityConverter();


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility newState = (Visibility)m_InnerConverter.Convert(value, targetType, parameter, culture);

            switch (newState)
            {
                case Visibility.Hidden:
                case Visibility.Collapsed:
                        return Visibility.Visible;
                case Visibility.Visible:
                default:
                    // The parameter matters only for the hiding case; any other value, or none,
                    // collapses the element.
                    if (parameter != null && parameter.ToString() == "Hidden")
                        return Visibility.Hidden;
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The inner converter reads only Visible as true, so Visible gives false and Hidden or
        /// Collapsed give true.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool) m_InnerConverter.ConvertBack(value, targetType, parameter, culture);
        }
    }

}
