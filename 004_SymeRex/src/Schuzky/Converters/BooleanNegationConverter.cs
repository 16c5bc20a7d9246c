/*
 * Inverts a bool in both directions of a WPF binding; a non-bool value, null included, returns
 * Binding.DoNothing so the binding leaves its target unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SymeRex.Schuzky.Converters
{
    public class BooleanNegationConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            if (value is bool b)
                return !b;

            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b)
                return !b;

            return Binding.DoNothing;
        }
    }
}
