using System.Globalization;
using System.Threading;

namespace IAStorUtil
{
    public static class L10NUtil
    {
        /// <summary>
        /// Gives the calling thread the user's UI culture, for formatting and for resources.
        /// </summary>
        public static void SetCulture()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InstalledUICulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InstalledUICulture;
        }
    }
}
