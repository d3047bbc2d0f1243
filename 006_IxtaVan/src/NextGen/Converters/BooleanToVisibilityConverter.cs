/*
 * Maps a bool or bool? binding value to Visible when true and to Collapsed otherwise, flipped by
 * the parameter "inverse". Collapsed also gives up the element's layout space. ConvertBack throws,
 * so it works one-way only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace IxtaVan.NextGen.Converters
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or any non-bool value leaves this false, so without "inverse" it yields
            // Collapsed.
            bool bValue = false;
            if (value is bool)
            {
                bValue = (bool)value;
            }
            else if (value is bool?)
            {
                bool? bGivenValue = (bool?)value;
                if (bGivenValue != null)			
                    bValue = bGivenValue.Value;			
            }
			
            bool bInverse = (parameter as string) == "inverse";
            if (bInverse)
            {
                return (bValue) ? Visibility.Collapsed : Visibility.Visible;			
            }
            else
            {
                return (bValue) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
