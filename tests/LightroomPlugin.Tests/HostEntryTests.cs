/*
 * Checks host commands that reach the plug-in's entry points: parameter lists, value sync,
 * adjustments, reactions to Lightroom's notifications, and install and uninstall. Each test drives
 * the plug-in through LightroomSession.Run. It then reads back the host's answer text, its console
 * output, or the requests the Lightroom process received.
 */
namespace LightroomPlugin.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using Zalbevan.LightroomPlugin;

    using Xunit;

    public class HostEntryTests
    {
        [Fact]
        public void ParameterListsAndNamedParameters()
        {
            using var session = new LightroomSession();
            // Action names match whatever their case: LR_Tools and lr_tools give the same list,
            // here eight lines of "name = label (group)"; an unknown action gives an empty string.
            Assert.StartsWith("global = ImproveImageParameterGlobal (LrMonitorParameterPresent)\nshadows = ", session.Run("params LR_Tools"));
            Assert.Equal(8, session.Run("params lr_tools").Split('\n').Length);
            Assert.StartsWith("original = original (LrMonitorImageProcessingCustomAspectRatio)\n", session.Run("params lr_crop_aspect_ratios"));
            Assert.Equal(10, session.Run("params lr_crop_aspect_ratios").Split('\n').Length);
            Assert.StartsWith("amountMidtoneMix = LrcLabelColorGradingAmount (LrModulePreferencesColorGrading)\n", session.Run("params lr_colorgradings"));
            Assert.Equal(3, session.Run("params lr_filmstrip_filter").Split('\n').Length);
            Assert.Equal(10, session.Run("params lr_quickdevelop_adjustimage").Split('\n').Length);
            Assert.Equal("Temperature = Temperature (LrcColorWhiteBalance)\nTint = Tint (LrcColorWhiteBalance)", session.Run("params lr_quickdevelop_whitebalance"));
            Assert.Equal("", session.Run("params lr_unknown"));

            // A value in the list is found there; a preset that is not is made from its name.
            Assert.Equal("shadows = ImproveImageParameterShadow (ImproveImageParameterShadow)", session.Run("param lr_tools shadows"));
            // Portrait/Warm is in the preset list the session's Lightroom returns, so its group
            // comes from there; Landscape/Dawn is not, and is built from the text with the part
            // before "/" as its group; without a folder part, or for an action that is not a
            // preset list, the answer is "none".
            Assert.Equal("Portrait/Warm = Warm (LrDevelopPresets-Portrait)", session.Run("param lr_photodevsettings Portrait/Warm"));
            Assert.Equal("Landscape/Dawn = Dawn (Landscape)", session.Run("param lr_photodevsettings Landscape/Dawn"));
            Assert.Equal("none", session.Run("param lr_photodevsettings /Dawn"));
            Assert.Equal("none", session.Run("param lr_photodevsettings Dawn"));
            Assert.Equal("none", session.Run("param lr_tools Landscape/Dawn"));
        }

        [Fact]
        public void ValueSyncKeepsTheSelectedPhotosSettings()
        {
            using var session = new LightroomSession();
            Assert.Equal(new[] { "locSCRIPT require'LOC_ExtensionsFunctions':setValueSync(true) LrDialogs.showBezel(\"Value sync on\")" }, session.RequestsOf("run lr_keyboardshortcuthelper"));

            // Values are read only while a photo is selected.
            session.Notify("developsettingschanged", "{\"Exposure\":0.5,\"Contrast\":10}");
            // The configuration window output follows the settings notification, so once it
            // appears the settings have been handled; Exposure still reads "none" because no photo
            // is selected yet.
            session.Notify("showpluginconfigwindow", "");
            session.WaitForOutput("open configuration window");
            Assert.Equal("none", session.Run("value Exposure"));
            session.Notify("loc_newphotoselected", "");
            session.WaitFor(() => session.Run("value Exposure") == "0.5");
            Assert.Equal("10", session.Run("value Contrast"));

            session.Notify("loc_photodeselected", "");
            // Deselecting drops the stored settings: after a new selection only Contrast is
            // reported again, and Exposure stays "none".
            session.WaitFor(() => session.Run("value Exposure") == "none");
            session.Notify("loc_newphotoselected", "");
            session.Notify("developsettingschanged", "{\"Contrast\":20}");
            session.WaitFor(() => session.Run("value Contrast") == "20");
            Assert.Equal("none", session.Run("value Exposure"));

            Assert.Equal(new[] { "locSCRIPT require'LOC_ExtensionsFunctions':setValueSync(false) LrDialogs.showBezel(\"Value sync off\")" }, session.RequestsOf("run lr_disableKeyboardShortcutHelper"));
            Assert.Equal("none", session.Run("value Contrast"));
        }

        [Fact]
        public void AdjustmentsSendScaledDeltasAndClosingZeroAfterAPause()
        {
            using var session = new LightroomSession();
            var start = session.AllRequests.Count;
            // Deltas are scaled per parameter: Exposure by 4 (2 gives 8, -1 gives -4) and Contrast
            // by 100 (3 gives 300); Temperature is sent as "mov" rather than "set".
            Assert.Contains("locSCRIPT set.Exposure to 8 before-only", session.RequestsOf("adjust Exposure 2"));
            Assert.Contains("locSCRIPT set.Exposure to -4 before-only", session.RequestsOf("adjust Exposure -1"));
            Assert.Contains("locSCRIPT set.Contrast to 300 before-only", session.RequestsOf("adjust Contrast 3"));
            // After a pause one closing zero is sent, for the last parameter adjusted; 500 ms more
            // show no second zero for Exposure or Contrast.
            session.WaitForRequest("locSCRIPT set.Contrast to 0 before-only", start);
            Thread.Sleep(500);
            Assert.Single(session.AllRequests.Skip(start), request => request.EndsWith(" to 0 before-only"));

            Assert.Contains("locSCRIPT mov.Temperature to -100 before-only", session.RequestsOf("adjust Temperature -1"));
        }

        [Fact]
        public void LightroomEventsOpenTheConfigurationRefreshActionsAndClearCaches()
        {
            using var session = new LightroomSession();
            session.Notify("showpluginconfigwindow", "");
            session.WaitForOutput("[host] open configuration window");
            // The EnableValueSync notification makes the plug-in report its actions changed again.
            var refreshes = session.ActionsChangedCount;
            session.Notify("EnableValueSync", "");
            session.WaitFor(() => session.ActionsChangedCount > refreshes);

            // The preset list comes from Lightroom while it runs; once Lightroom stops, the cache
            // is cleared and the list turns empty within 10 s.
            Assert.NotEqual("", session.Run("params lr_photodevsettings"));
            session.StopLightroom();
            session.WaitFor(() => session.Run("params lr_photodevsettings") == "", 10000);
        }

        [Fact]
        public void InstallCopiesTheLightroomPluginAndUninstallRemovesIt()
        {
            using var session = new LightroomSession();
            var user = Path.Combine(session.ConfigDirectory, "12488", "12494");
            var files = Path.Combine(user, "Documents", "Lightroom");
            var library = Path.Combine(user, "Library", "Application Support", "Adobe", "Lightroom");
            var controls = Path.Combine(user, "Documents", "LrClassicLogs");

            // Install copies the plug-in folder into Documents/Lightroom/Plugins under the user
            // folder and creates the Library and log folders.
            Assert.Equal("True", session.Run("install"));
            Assert.StartsWith("-- Placeholder", File.ReadAllText(Path.Combine(files, "Plugins", "Zalbevan.lrdevplugin", "Info.lua")));
            Assert.True(Directory.Exists(library));
            Assert.True(Directory.Exists(controls));

            // Uninstall removes the plug-in's files and leaves the user's own beside them.
            File.WriteAllText(Path.Combine(files, "Mine.lrtemplate"), "mine");
            // Uninstall also deletes both port files; UninstallAdmin, after a second install,
            // removes the plug-in folder in the same way.
            Assert.Equal("True", session.Run("uninstall"));
            Assert.False(Directory.Exists(Path.Combine(files, "Plugins", "Zalbevan.lrdevplugin")));
            Assert.Equal("mine", File.ReadAllText(Path.Combine(files, "Mine.lrtemplate")));
            Assert.False(File.Exists(LightroomHelpers.GetPortFilePath("LDSynchronizeServer")));
            Assert.False(File.Exists(LightroomHelpers.GetPortFilePath("Zalbevan")));

            session.Run("install");
            Assert.True(session.Host.Plugin.UninstallAdmin());
            Assert.False(Directory.Exists(Path.Combine(files, "Plugins", "Zalbevan.lrdevplugin")));
        }
    }
}
