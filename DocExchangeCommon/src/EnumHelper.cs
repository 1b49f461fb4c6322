/*
 * Turns enum values into display text: GetDescription reads a member's DescriptionAttribute by
 * reflection, and GetDescriptionList comma-joins the descriptions of members the value contains
 * bitwise.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using DocExchange.Common.DataTypes;

namespace DocExchange.Common
{
    public class EnumHelper
    {
        public static string GetDescription(Enum value)
        {
            var enumField = value.GetType().GetField(value.ToString());

            var descriptionAttribute =
                (DescriptionAttribute[]) enumField.GetCustomAttributes(typeof (DescriptionAttribute), false);

            // Without a Description attribute the member name itself is returned.
            return descriptionAttribute.Length > 0 ? descriptionAttribute[0].Description : value.ToString();
        }

        public static string GetDescriptionList(Enum value)
        {
            var enums = Enum.GetValues(value.GetType()).Cast<Enum>();

            return string.Join(",",
                enums.Where(value.HasFlag).Select(GetDescription));
        }
    }
}
