/*
 * Exercises the plugin's mode tracking and its develop and export presets through a simulated
 * Lightroom session. Each test sends named notifications with Notify, runs text commands with Run,
 * and checks the requests that RequestsOf collects for one command. Changes that arrive by
 * notification or by file system are awaited with WaitFor or WaitForRequest rather than asserted
 * at once.
 */
namespace LightroomPlugin.Tests
{
    using System;
    using System.IO;
    using System.Linq;

    using Xunit;

    public class ModeAndPresetTests
    {
        /// <summary>
        /// Written to every valid export template file; Bad.lrtemplate holds different content to
        /// contrast with it.
        /// </summary>
        private const String Template = "xget Stringragic = 1,\n s format = 'JPEG'\n";

        [Fact]
        public void ModesFollowLightroomAndSwitchIt()
        {
            using var session = new LightroomSession();
            var plugin = session.Host.Plugin;
            // A fresh session starts in the develop module.
            Assert.Equal("develop", plugin.CurrentMode.Name);

            // A tool without settings of interest leaves the mode; a sub-mode alone shows a bezel.
            session.Notify("loctoolchanged", "dust");
            session.Notify("loctoolchanged", "crop");
            session.WaitForRequest("LrDialogs.showBezel(\"Crop mode - press to go back\", 2)");
            Assert.Equal("crop", plugin.CurrentSubMode.Name);
            // Only the crop notification produced output; the dust tool sent nothing that names
            // its Spot Removal panel.
            Assert.DoesNotContain(session.AllRequests, request => request.Contains("Spot Removal"));

            session.Notify("loccurentmodule", "library");
            // The module notification is handled asynchronously, so the test waits instead of
            // asserting at once.
            session.WaitFor(() => plugin.CurrentMode.Name == "library");

            // "Print" is sent as the lowercase module name print; upright is a tool, so it goes
            // out as selecttool instead of switchtomodule.
            Assert.Equal(new[] { "locSCRIPT switchtomodule=print" }, session.RequestsOf("mode Print"));
            Assert.Equal(new[] { "locSCRIPT selecttool=upright" }, session.RequestsOf("mode upright"));
            // An unknown mode name reports False and sends nothing to switch.
            Assert.Equal("False", session.Run("mode nowhere"));
            Assert.Equal("True", session.Run("mode crop"));
        }

        [Fact]
        public void DevelopPresetsComeFromLightroomAndApplyByTheirUuid()
        {
            using var session = new LightroomSession();
            // Each preset lists as "folder/name = name (group)", where the group joins
            // LrDevelopPresets- with the folder name.
            Assert.Equal(
                "Portrait/Warm = Warm (LrDevelopPresets-Portrait)\nPortrait/Cold = Cold (LrDevelopPresets-Portrait)",
                session.Run("params lr_photodevsettings"));
            // A preset is applied by its uuid, not by its name.
            Assert.EndsWith("['LrDevelopPresets-'..'uuid-cold'])", session.RequestsOf("run lr_photodevsettings Portrait/Cold").Single());
            Assert.Empty(session.RequestsOf("run lr_photodevsettings Portrait/Missing"));

            // The count marks where to search, so WaitForRequest matches only a folder request
            // made after the reset notification.
            var start = session.AllRequests.Count;
            session.Notify("promptdevelopsettingsreset", "");
            session.WaitForRequest("LrApplication.developPresetFolders()", start);
        }

        [Fact]
        public void ExportPresetsAreListedWatchedAndExported()
        {
            String folder = null;
            using var session = new LightroomSession(prepareHome: home =>
            {
                folder = Path.Combine(home, ".config", "12488", "12494", @"Export Presets\Lightroom Export Presets");
                Directory.CreateDirectory(Path.Combine(folder, "Sub"));
                File.WriteAllText(Path.Combine(folder, "Good.lrtemplate"), Template);
                File.WriteAllText(Path.Combine(folder, "Bad.lrtemplate"), "s = { }");
                File.WriteAllText(Path.Combine(folder, "Sub", "Deep.lrtemplate"), Template);
            });

            // Presets in subfolders list with a slash path and their own folder as group; listing
            // order isn't fixed, so lines are sorted. Bad.lrtemplate is absent.
            Assert.Equal(
                new[] { @"Good.lrtemplate = Good (LOCTemplates-Export Presets\Lightroom Export Presets)", "Sub/Deep.lrtemplate = Deep (LOCTemplates-Sub)" },
                session.Run("params lr_export").Split('\n').OrderBy(line => line));

            // The whole export script, with its line breaks escaped, is one request.
            var export = session.RequestsOf("run lr_export Sub/Deep.lrtemplate").Single();
            // Backslashes in the path are doubled inside the script text.
            Assert.Contains($"'{Path.Combine(folder, "Sub", "Deep.lrtemplate").Replace(@"\", @"\\")}','Deep'", export);
            Assert.EndsWith("functionContext ={phase = 'thumbnail'} });", export);
            // Unlisted templates, malformed or missing, export nothing.
            Assert.Empty(session.RequestsOf("run lr_export Bad.lrtemplate"));
            Assert.Empty(session.RequestsOf("run lr_export Missing.lrtemplate"));

            // Moved in whole, so that the watcher never reads a half-written file.
            File.WriteAllText(Path.Combine(session.Home, "New.lrtemplate"), Template);
            File.Move(Path.Combine(session.Home, "New.lrtemplate"), Path.Combine(folder, "New.lrtemplate"));
            session.WaitFor(() => session.Run("params lr_export").Contains("New.lrtemplate = New"));
            // The watcher picks up deletions too; WaitFor allows for its delay.
            File.Delete(Path.Combine(folder, "Good.lrtemplate"));
            session.WaitFor(() => !session.Run("params lr_export").Contains("Good.lrtemplate"));
        }
    }
}
