/*
 * Returns the Value of the EnumValueAttribute on the enum member's field, found by the name from
 * ToString, or an empty string when the member has none.
 */
using System;
using System.Reflection;
using BaseTools.Core.Attributes;

namespace BaseTools.Core.Utility
{
    public static class EnumExtensions
    {
        public static string ToValueString(this Enum value)
        {
            var enumValueAttribute = value.GetType().GetRuntimeField(value.ToString()).GetCustomAttribute<EnumValueAttribute>();
            return enumValueAttribute != null ? enumValueAttribute.Value : string.Empty;
        }
    }
}
