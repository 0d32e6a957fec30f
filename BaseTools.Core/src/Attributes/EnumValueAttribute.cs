using System;

namespace BaseTools.Core.Attributes
{
    /// <summary>
    /// The wire string of an enum field, read by EnumExtensions.ToValueString.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumValueAttribute : Attribute
    {
        public EnumValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
