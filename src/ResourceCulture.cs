/*
 * Reads and replaces the culture that the generated Resources class uses; setting it affects every
 * later lookup through that class.
 */
using System.Globalization;

using Startup.Properties;

namespace Startup
{
    /// <summary>
    /// Localized resource culture for the application.
    /// </summary>
    static public class ResourceCulture
    {
        static public CultureInfo GetCulture()
        {
            return Resources.Culture;
        }

        static public void SetCulture(CultureInfo cultureInfo)
        {
            Resources.Culture = cultureInfo;
        }
    }
}
