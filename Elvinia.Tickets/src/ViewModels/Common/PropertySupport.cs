using System;
using System.Linq.Expressions;

namespace Elvinia.Tickets.ViewModels.Common
{
    public static class PropertySupport
    {
        /// <summary>
        /// The name of the property an expression such as () => Title reads.
        /// </summary>
        public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (!(propertyExpression?.Body is MemberExpression member))
                throw new ArgumentException("The expression must read a property.", nameof(propertyExpression));

            return member.Member.Name;
        }
    }
}
