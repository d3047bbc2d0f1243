/*
 * Lowercases the string form of any bound value for display, using invariant-culture casing so the
 * result is the same under every UI culture, and passes null through as null. ConvertBack throws,
 * so bindings must be one-way.
 */
using System;
using System.Windows.Data;
using System.Diagnostics.CodeAnalysis;

namespace IxtaVan.NextGen.Converters
{
    public class ToLowerConverter : IValueConverter
    {
        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        public object Convert(object value, Type targetType,object parameter , System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                string sValue = value.ToString();
                return sValue.ToLowerInvariant();
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
