/*
 * Builds filesystem paths for the host photo application and this plugin: a per-application port
 * file under the plugin's data directory, user and camera-raw settings folders under a special
 * folder, and the application's install directory. The resources, presets and classic presets
 * directories are all derived from GetApplicationDirectory, so its per-platform lookup runs behind
 * each of them. On Macintosh the install directory comes from a product list read once per
 * process. Elsewhere it comes from a registry value, or a fixed fallback path, and the result is
 * kept in a static field.
 */
namespace Zalbevan.LightroomPlugin
{
    using System;
    using System.IO;

    public static class LightroomHelpers
    {
        /// <summary>
        /// Cache for the non-Macintosh lookup; an empty value is not treated as cached, so when no
        /// install file was found the registry read repeats on every call.
        /// </summary>
        static string applicationInstallLocation = null;
        static AdobeProducts adobeProducts = new AdobeProducts();
        /// <summary>
        /// Guards adobeProducts so Read runs at most once; later calls reuse the products it
        /// loaded.
        /// </summary>
        private static bool productsRead = false;

        public static string GetPortFilePath(string appName)
        {
            // appName is concatenated onto the last segment rather than added as its own path
            // segment, so each application gets a distinct file name in the same folder.
            String portFilePath = Path.Combine(Helpers.GetZalbevanDataDirectory(), global::StringTable.Lookup(12446), global::StringTable.Lookup(12427), global::StringTable.Lookup(12421) + appName);
            Tracer.Trace(global::StringTable.Lookup(12455) + portFilePath);
            return portFilePath;
        }

        public static string GetUserDirectory()
        {
            return Path.Combine(Environment.GetFolderPath((Environment.SpecialFolder)global::EmbeddedData.GetInt(39)), global::StringTable.Lookup(12488), global::StringTable.Lookup(12494));
        }

        public static string GetCameraRawSettingsDirectory()
        {
            return Path.Combine(Environment.GetFolderPath((Environment.SpecialFolder)global::EmbeddedData.GetInt(39)), 
                                global::StringTable.Lookup(12536),
                                global::StringTable.Lookup(12542),
                                global::StringTable.Lookup(12520));
        }

        public static string GetApplicationDirectory()
        {
            if (Helpers.IsMacintosh())
            {
                // retrieve first the Lightroom application path from the Creative Cloud install directory
                if (!LightroomHelpers.productsRead)
                {
                    LightroomHelpers.adobeProducts.Read();
                    LightroomHelpers.productsRead = true;
                }
                string installLocation = LightroomHelpers.adobeProducts.GetProduct(global::StringTable.Lookup(12515))?.InstallationDirectory;
                // the installation directory points to a package place where we need to get the
                // actual path
                int pos = installLocation?.IndexOf(global::StringTable.Lookup(12518)) ?? -1;
                // A missing product gives a null location and pos -1, and a marker at index 0
                // gives pos 0; both fall through to the fixed default. If the marker is found at
                // index 20, the first 20 characters are returned.
                if (pos > 0)
                {
                    return installLocation.Substring(0, pos);
                }

                return global::StringTable.Lookup(12304);
            }
            
            if (!String.IsNullOrEmpty(applicationInstallLocation))
            {
                return applicationInstallLocation;
            }
            Tracer.Trace(global::StringTable.Lookup(12322));
            // load from the registry
            string installPath = Registry64.ReadValue((Registry64Hive)global::EmbeddedData.GetInt(42), global::StringTable.Lookup(13225), null) as string;
            if(!String.IsNullOrEmpty(installPath))
            {
                // Removes two configured substrings and surrounding whitespace so the value can be
                // checked as a plain file path.
                installPath = installPath.Replace(global::StringTable.Lookup(13248), "").Replace(global::StringTable.Lookup(13250), "").Trim();
            }
            else
            {
                Tracer.Warning(global::StringTable.Lookup(13198));
                // Fallback when the registry has no value: a conventional install path under
                // another special folder.
                installPath = Path.Combine(Environment.GetFolderPath((Environment.SpecialFolder)global::EmbeddedData.GetInt(43)), global::StringTable.Lookup(12402), global::StringTable.Lookup(12392), global::StringTable.Lookup(13200));
            }
            // The path names the executable file, so its parent directory is cached; if the file
            // does not exist the result is an empty string.
            applicationInstallLocation = File.Exists(installPath) ? Path.GetDirectoryName(installPath) : String.Empty;
            Tracer.Trace(global::StringTable.Lookup(13255) + applicationInstallLocation + global::StringTable.Lookup(13294));
            return applicationInstallLocation;
        }

        public static string GetResourcesDirectory()
        {
            if (Helpers.IsMacintosh())
            {
                // Macintosh inserts an extra segment between the application directory and the
                // resources folder.
                return Path.Combine(LightroomHelpers.GetApplicationDirectory(), global::StringTable.Lookup(13280), global::StringTable.Lookup(13083));
            }
            return Path.Combine(LightroomHelpers.GetApplicationDirectory(), global::StringTable.Lookup(13083));
        }

        public static string GetPresetsDirectory()
        {
            return Path.Combine(LightroomHelpers.GetResourcesDirectory(), global::StringTable.Lookup(13077), global::StringTable.Lookup(13068), global::StringTable.Lookup(13058));
        }

        public static string GetClassicPresetsDirectory()
        {
            return Path.Combine(LightroomHelpers.GetResourcesDirectory(), global::StringTable.Lookup(13114), global::StringTable.Lookup(13109));
        }
    }
}
