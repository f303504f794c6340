using System.Globalization;
using System.Resources;


namespace MS.Internal.Mita.MitaSpy
{
    ////////////////////////////////////////////////////////////////////////
    /// <summary>
    ///     Wrapper to isolate side effects of resourceman on resx. These
    /// functions are generally used to pull out string resources, but
    /// are implemented for whatever needs localization.
    /// </summary>
    internal static class SR {
        /// <summary>
        ///     This calls GetString on the underlying resource manager.
        /// If args is non-null, it will further Format the string.
        /// </summary>
        internal static string Get(string id, params object[] args) {
            // A missing id gives null here; it is returned as is, without formatting.
            string resourceString = SR.ResourceManager.GetString(id);

            if (!string.IsNullOrEmpty(resourceString)) {
                // Only format when arguments are given, so a resource containing literal braces is
                // returned untouched when there is nothing to substitute.
                if (args != null && args.Length > 0) {
                    // Formatting uses the installed UI culture, not the current thread culture, so
                    // numbers and dates follow the machine's setting.
                    resourceString = string.Format(CultureInfo.InstalledUICulture, resourceString, args);
                }
            }

            return resourceString;
        }

        /// <summary>
        ///     The resource manager for the string resources.
        /// </summary>
        internal static ResourceManager ResourceManager {
            get {
                return _resourceManager;
            }
        }


        /// <summary>
        /// The base name must match the embedded resource name in this assembly, or every lookup
        /// throws MissingManifestResourceException.
        /// </summary>
        private static ResourceManager _resourceManager = new ResourceManager("MS.Internal.Mita.MitaSpy.StringResource", typeof(SR).Assembly);
    }
}
