/*
 * Exposes the app's current culture as one readable and settable property.
 */
using System.Globalization;

namespace BaseTools.Core.Services
{
    public interface ILocalize
    {
        CultureInfo CurrentCulture { get; set; }
    }
}
