/*
 * Shows the text of an enum member's Description attribute in a one-way WPF binding, read by
 * reflection from the member's field; a member without the attribute shows as an empty string, and
 * edits are never written back.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Data;

namespace SymeRex.Schuzky.Converters
{
    [ValueConversion(typeof(Enum), typeof(String))]
    public class EnumToDescriptionConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Debug.Assert(value is Enum, "value should be an Enum");
            Debug.Assert(targetType.IsAssignableFrom(typeof(string)), "targetType should assignable from a String");

            var field = value?.GetType().GetField(value.ToString());
            // null, a combined flags value or an undefined number has no field of its own
            if (field == null) return "";
            // Inherited attributes are not searched, and only the first Description attribute
            // found is used.
            var attributes = field.GetCustomAttributes(typeof(DescriptionAttribute), false);

            return attributes.Length == 0
                          ? ""
                          : (attributes[0] as DescriptionAttribute).Description;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
