/*
 * Maps a bound bool? to Bold when true and to Normal for false, null or non-bool values; the
 * parameter string "inverse" swaps the two weights. ConvertBack throws, so only one-way bindings
 * can use it.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace IxtaVan.NextGen.Converters
{
    public class BooleanToFontWeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool bInverse = (parameter as string) == "inverse";
            // "as bool?" gives null for anything that isn't a bool, which lands in the else
            // branch.
            bool? state = value as bool?;
            if ((state != null) && (state.Value))
            {
                return (bInverse) ? FontWeights.Normal : FontWeights.Bold;
            }
            else
            {
                return (bInverse) ? FontWeights.Bold : FontWeights.Normal;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
