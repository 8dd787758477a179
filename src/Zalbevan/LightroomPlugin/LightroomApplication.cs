namespace Zalbevan.LightroomPlugin
{
    using System;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Passes the fixed application name to the base class, which supplies the installed-version
    /// data used below.
    /// </summary>
    public class LightroomApplication : AdobeClientApplication
    {
        public LightroomApplication()
                                              : base(@"Adobe Lightroom Classic")
        {
        }

        /// <summary>
        /// Decides whether a process name counts as a supported copy of the application. On Windows
        /// it is lenient and answers true whenever the check cannot be finished.
        /// </summary>
        protected override Boolean IsProcessNameSupported(String processName)
        {
            if (Helpers.IsWindows())
            {
                    // Rejects any other name before the process list is read, so the cost of
                    // enumerating processes is paid only for a candidate name.
                    if (!processName.EqualsNoCase(@"Lightroom"))
                    {
                        return false;
                    }

                    try
                    {
                        var processes = Process.GetProcessesByName(processName);
                        // The executable path is checked only when exactly one process has this
                        // name. With zero or several matches the code falls through to the final
                        // true.
                        if (1 == processes.Length)
                        {
                            var processFileName = processes[0].MainModule?.FileName;
                            // A process whose module path cannot be read is accepted rather than
                            // rejected.
                            if (String.IsNullOrEmpty(processFileName))
                            {
                                return true;
                            }

                            foreach (var installedVersion in AllInstalledVersions)
                            {
                                // An installed version with no recorded executable path matches
                                // any process, so one incomplete record is enough to return true.
                                if (String.IsNullOrEmpty(installedVersion.ExecutableFilePath)
                                    || processFileName.EqualsNoCase(installedVersion.ExecutableFilePath))
                                {
                                    return true;
                                }
                            }

                            return false;
                        }
                    }
                    catch (Exception exc)
                    {
                        // Reading MainModule can throw, for example for a process with higher
                        // rights; this is logged and the process is accepted.
                        Tracer.Warning(exc, @"Cannot determine whether the Lightroom process has correct executable ");
                    }

                    return true;
            }

            // On other platforms only this exact name, compared case-insensitively, is supported.
            return processName.EqualsNoCase("Lightroom.Bin.x86_64");
        }

        /// <summary>
        /// This function attempts to get the version of the Adobe Lightroom Application
        /// installed on the system, by reading the version info of the Lightroom For.exe
        /// file in the application root directory. If this file is not found or this approach
        /// fails, it will default to using the LatestInstalledVersion property.
        /// </summary>
        public String GetInstalledApplicationVersion()
        {
            // runningFvinfo and runningVersion are only set in the Windows branch; the fallback
            // path does not use them.
            FileVersionInfo runningFvinfo = null;
            String runningVersion = @"";
            if (Helpers.IsWindows())
            {

                // Adobe Lightroom For (Parent App)
                try
                {
                    // Both version methods read the same file in the application directory, so on
                    // Windows they return the same value whenever it exists.
                    var combinedPath = Path.Combine(LightroomHelpers.GetApplicationDirectory(), @"Lightroom For.exe");
                    if (File.Exists(combinedPath))
                    {
                        runningFvinfo   = FileVersionInfo.GetVersionInfo(combinedPath);
                        // ProductVersion is returned as it is, so it may be null if the file has
                        // no version resource.
                        runningVersion  = runningFvinfo.ProductVersion;
                        Tracer.Trace(@"Running Version: " + runningFvinfo.ProductVersion + @" (final, from Lightroom For)");
                        return runningVersion;
                    }
                    else
                    {
                        //File doesn't exist, so fall back to plugin default of using version info.
                        //This can occur if the user installs a beta version of Lightroom Classic, for example.
                        Tracer.Trace(@"Lightroom For.exe not found. Falling back to LatestInstalledVersion property to get version.");
                    }
                }
                catch (Exception exc)
                {
                    Tracer.Warning(@"Cannot determine version through FVInfo, falling back to LatestInstalledVersion property to get version: ", exc);
                }
            }

            //Fall back to original way of determining version.
            //Returns the latest version when multiple versions of Lightroom are installed
            var version = LatestInstalledVersion?.BuildVersion;
            Tracer.Trace(@"Running Version: " + version + @" (Fallback)");
            return version;
        }

        /// <summary>
        /// The active Adobe Lightroom Application may be different to the latest
        /// installed application. This function reads the version info of the
        /// Lightroom For.exe file in the application root directory. If this file
        /// can not be found, this will fallback to more a general version.
        /// </summary>
        public String GetActiveApplicationVersion()
        {
            // This uses the same steps as GetInstalledApplicationVersion; only the trace text
            // differs, so changes to one should also be made to the other.
            FileVersionInfo runningFvinfo = null;
            String runningVersion = @"";

            if (Helpers.IsWindows())
            {

                // Adobe Lightroom For (Parent App)
                try
                {
                    var combinedPath = Path.Combine(LightroomHelpers.GetApplicationDirectory(), @"Lightroom For.exe");
                    if (File.Exists(combinedPath))
                    {
                        runningFvinfo   = FileVersionInfo.GetVersionInfo(combinedPath);
                        runningVersion  = runningFvinfo.ProductVersion;
                        Tracer.Trace(@"Running Version: " + runningFvinfo.ProductVersion + @" (final)");
                        return runningVersion;
                    }
                    else
                    {
                        //File doesn't exist, so fall back to plugin default of using version info.
                        //This can occur if the user installs a beta version of Lightroom Classic, for example.
                        Tracer.Trace(@"Lightroom For.exe not found. Falling back to LatestInstalledVersion property to get version.");
                    }
                }
                catch (Exception exc)
                {
                    Tracer.Warning(@"Cannot determine version through FVInfo. Falling back to LatestInstalledVersion property to get version.: ", exc);
                }

            }
                
            //Fall back to original way of determining version.
            //Returns the latest version when multiple versions of Lightroom are installed
            var version = LatestInstalledVersion?.BuildVersion;
            Tracer.Trace(@"Installed Version: " + version + @" (Fallback)");
            return version;
        }
    }
}
