/*
 * Exposes the calling thread's culture through ILocalize, reading the UI culture and setting the
 * formatting and UI cultures together.
 */
using BaseTools.Core.Services;

using Xamarin.Forms;

using System.Globalization;
using System.Threading;

namespace BaseTools.XamarinForms.Platform.Services
{
    public class Localize : Core.Services.ILocalize
    {
        public CultureInfo CurrentCulture
        {
            get { return CultureInfo.CurrentUICulture; }
            set
            {
                // Setting both keeps number and date formatting in step with resource lookup, and
                // the change applies only to the current thread.
                Thread.CurrentThread.CurrentCulture = value;
                Thread.CurrentThread.CurrentUICulture = value;
            }
        }

        public Localize()
        {
        }
    }
}
