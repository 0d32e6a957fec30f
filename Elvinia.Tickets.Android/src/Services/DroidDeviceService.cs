/*
 * Reports device facts from the current resource configuration and from Build, reading them on
 * each access.
 */
using System;
using System.Globalization;
using Android.OS;
using Elvinia.Tickets.Models;

namespace Elvinia.Tickets.Services
{
    public class DroidDeviceService : IDeviceService
    {
        private static Android.Content.Res.Configuration Configuration => Android.App.Application.Context.Resources.Configuration;

        /// <summary>
        /// Any orientation other than landscape, including undefined, counts as portrait.
        /// </summary>
        public Orientation CurrentOrientation => Configuration.Orientation == Android.Content.Res.Orientation.Landscape ? Orientation.Landscape : Orientation.Portrait;

        // A 7-inch tablet: its smallest width is at least 600 dp and below 720 dp.
        public bool IsSmallTablet => Configuration.SmallestScreenWidthDp >= 600 && Configuration.SmallestScreenWidthDp < 720;

        public string SystemCulture => CultureInfo.CurrentCulture.Name;

        public string SystemVersion => Build.VERSION.Release;

        /// <summary>
        /// Version.Parse needs at least two parts, so a release such as "11" becomes "11.0", while
        /// "8.1.0" parses unchanged.
        /// </summary>
        public Version SystemVersionNumber => Version.Parse(SystemVersion.Contains('.') ? SystemVersion : SystemVersion + ".0");
    }
}
