using System.Globalization;

namespace Startup.Properties
{
    /// <summary>
    /// The project's resource class over Properties/Resources.resx.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// The culture that lookups through this class use; null means the current UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }
    }
}
