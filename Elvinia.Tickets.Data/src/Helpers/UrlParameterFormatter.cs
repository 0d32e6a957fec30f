/*
 * Refit writes DateTime and DateTime? parameters in the round-trip "O" form, e.g.
 * 2020-05-01T18:30:00.0000000; other values use Refit's default formatting.
 */
using Refit;
using System;
using System.Reflection;

namespace Elvinia.Tickets.Data.Helpers
{
    public class UrlParameterFormatter : DefaultUrlParameterFormatter
    {
        public override string Format(object parameterValue, ICustomAttributeProvider attributeProvider, Type type)
        {
            if(typeof(DateTime?).IsAssignableFrom(type) && parameterValue != null)
            {
                return ((DateTime)parameterValue).ToString("O");
            }

            return base.Format(parameterValue, attributeProvider, type);
        }
    }
}
