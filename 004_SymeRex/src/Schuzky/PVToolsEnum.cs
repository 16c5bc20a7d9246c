/*
 * Pairs every value of an enum type with display text, taking the Description attribute where one
 * is set and the member name otherwise, for lists such as combo box items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Linq;

namespace SymeRex.Schuzky
{
    public static class PVToolsEnum
    {
        public static IEnumerable<KeyValuePair<Enum, string>> GetValuesAndDescriptions(Type enumType)
        {
            // The sequence is lazy, so descriptions are read again by reflection each time it is
            // enumerated.
            return Enum.GetValues(enumType)
                .Cast<Enum>()
                .Select(e => new KeyValuePair<Enum, string>(e, GetDescription(e)));
        }

        /// <summary>
        /// Gets the description of an enum.
        /// </summary>
        /// <param name="value">The enum value</param>
        private static string GetDescription(Enum value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());
            var da = fi.GetCustomAttributes(typeof(DescriptionAttribute), false)
                                .Cast<DescriptionAttribute>().FirstOrDefault();
            return da?.Description ?? value.ToString();
        }
    }
}
