/*
 * Drives the Lightroom plug-in through a LightroomSession and checks, command by command, the
 * script strings (RequestsOf) or the printed host lines (OutputOf) that each "run" produces. A
 * session keeps its state between calls inside a test, so the order of the assertions matters:
 * toggles such as the rating mode, before-only view and masking tool change what later commands
 * send. Notify feeds the plug-in a message as Lightroom would, and WaitFor or WaitForRequest holds
 * the test until the effect of that message can be seen. Keyboard shortcuts are read back from the
 * "[host] keys:" lines that the host stub prints.
 */
namespace LightroomPlugin.Tests
{
    using System;
    using System.IO;
    using System.Linq;

    using Zalbevan.LightroomPlugin;

    using Xunit;

    public class CommandTests
    {
        /// <summary>
        /// Common start of the scripts that change metadata on the target photo; each assertion
        /// appends the call it expects.
        /// </summary>
        private const String Photo = "locSCRIPT local photo = catalog:getTargetPhoto() photo:";

        [Fact]
        public void RatingFlagsAndLabelsFollowTheRatingMode()
        {
            using var session = new LightroomSession();
            // The session starts in star mode, where the digit at the end of the command is the
            // star count: lr_setratingstar3 sets rating 3.
            Assert.Equal(new[] { Photo + "setRawMetadata('rating', 3)" }, session.RequestsOf("run lr_setratingstar3"));
            Assert.Equal(new[] { Photo + "setRawMetadata('colorNameForLabel', 'yellow')" }, session.RequestsOf("run lr_setratingcolor2"));
            Assert.Equal(new[] { Photo + "setRawMetadata('rating', 0)" }, session.RequestsOf("run lr_clearrating"));

            // Toggling shows a "Colors" bezel and changes later commands: lr_setrating4 now sets
            // the blue label, and lr_clearrating sets the label to nil instead of setting rating
            // 0.
            Assert.Equal(new[] { "locSCRIPT LrDialogs.showBezel(\"Colors\", 2)" }, session.RequestsOf("run lr_toggle_ratingmode"));
            Assert.Equal(new[] { Photo + "setRawMetadata('colorNameForLabel', 'blue')" }, session.RequestsOf("run lr_setrating4"));
            Assert.Equal(new[] { Photo + "setRawMetadata('colorNameForLabel', nil)" }, session.RequestsOf("run lr_clearrating"));

            // The Lua expression sets 0 when the flag already has that value and the value
            // otherwise, so each pick or reject command undoes itself when run twice.
            Assert.Contains("== 1) and 0 or 1)", session.RequestsOf("run lr_flag_togglepick").Single());
            Assert.Contains("== -1) and 0 or -1)", session.RequestsOf("run lr_flag_togglereject").Single());
            Assert.Equal(new[] { "locSCRIPT catalog:getTargetPhoto():setRawMetadata('pickStatus', 0)" }, session.RequestsOf("run lr_remove_flag"));
        }

        [Fact]
        public void FiltersSearchByFlagRatingAndColour()
        {
            using var session = new LightroomSession();
            // The filter parameter goes unquoted into the search value, and the digit that ends
            // the minrating and ratingfilter commands becomes the value for rating and labelColor.
            Assert.Contains("criteria ='pick', operation ='==',value=LrToolTipFilterFlagged_value}", session.RequestsOf("run lr_filmstrip_filter LrToolTipFilterFlagged_value").Single());
            Assert.Contains("criteria ='rating', operation ='==',value=2}", session.RequestsOf("run lr_filmstrip_minrating2").Single());
            Assert.Contains("criteria ='labelColor', operation ='==',value=3}", session.RequestsOf("run lr_filmstrip_ratingfilter3").Single());
            // Clearing the filter sends a findPhotos call with no criteria.
            Assert.Equal(new[] { "locSCRIPT catalog:getMultipleSelectedOrAllPhotos() local n = catalog:findPhotos()" }, session.RequestsOf("run lr_filterclear"));
        }

        [Fact]
        public void ResetsCutTheSettingNameAfterTheCommandPrefix()
        {
            using var session = new LightroomSession();
            // Shared tail of every reset: setting a in the develop settings is copied from the
            // first develop preset.
            const String reset = "catalog:getTargetPhoto():getDevelopSettings()[a]=catalog:getTargetPhoto():getDevelopPresetList()[1][a]";
            // The text after "lr_reset_adjustment_value_" is used as the setting name unchanged:
            // Exposure.
            Assert.Equal(new[] { "locSCRIPT local a='Exposure' " + reset }, session.RequestsOf("run lr_reset_adjustment_value_Exposure"));

            // A colour-grading reset without a parameter first shows the view of its wheel.
            Assert.Equal(
                new[] { "locSCRIPT d=catalog:getTargetPhoto():getDevelopSettings() d.ColorGradingView='midtones'", "locSCRIPT local a='ColorGradeMidtoneLum' " + reset },
                session.RequestsOf("run lr_reset_adjustment_value_ColorGradeMidtoneLum"));
            // With any parameter, here "now", the view switch is left out and only the reset is
            // sent.
            Assert.Equal(new[] { "locSCRIPT local a='ColorGradeMidtoneLum' " + reset }, session.RequestsOf("run lr_reset_adjustment_value_ColorGradeMidtoneLum now"));
            // The name sent need not match the command: ColorGradeShadowHue resets
            // SplitToningShadowHue after switching to the shadows view.
            Assert.Equal(
                new[] { "locSCRIPT d=catalog:getTargetPhoto():getDevelopSettings() d.ColorGradingView='shadows'", "locSCRIPT local a='SplitToningShadowHue' " + reset },
                session.RequestsOf("run lr_reset_adjustment_value_ColorGradeShadowHue"));

            // A panel reset sends one script per setting of the panel, in this order.
            Assert.Equal(
                new[] { "Exposure", "Contrast", "Highlights", "Shadows", "Whites", "Blacks" }.Select(name => $"locSCRIPT local a='{name}' " + reset),
                session.RequestsOf("run lr_reset_panel_tone"));
            // All panels together give 2 + 6 + 5 + 28 = 41 scripts; only the count is checked.
            Assert.Equal(2 + 6 + 5 + (14 * 2), session.RequestsOf("run lr_reset_all_panels").Count);
            // Unlike the panel resets, resetting all adjustments applies the whole first preset in
            // one script.
            Assert.Equal(new[] { "locSCRIPT p=catalog:getTargetPhoto();p:setDevelopSettings(p:getDevelopPresetList()[1])" }, session.RequestsOf("run lr_reset_all_adjustments"));
            // A mask adjustment resets the setting with an underscore put in front of its name.
            Assert.Equal(new[] { "locSCRIPT local a='_Exposure' " + reset }, session.RequestsOf("run lr_maskadj_Exposure"));
        }

        [Fact]
        public void CropResetsRotatesAndSetsTheAspectRatio()
        {
            using var session = new LightroomSession();
            // The crop reset halves width and height and places the left edge at 0.5 minus the
            // halved width.
            Assert.Contains("width=width/2 height=height/2 a.CropLeft=0.5-width", session.RequestsOf("run lr_tool_reset_crop").Single());
            Assert.EndsWith("d.HasCrop = false", session.RequestsOf("run lr_tool_reset_crop_area_size").Single());
            // Both rotations use rotateLeft, with -90 for left and 90 for right.
            Assert.EndsWith("photo:rotateLeft(-90)", session.RequestsOf("run lr_rotate_left").Single());
            Assert.EndsWith("photo:rotateLeft(90)", session.RequestsOf("run lr_rotate_right").Single());

            // The ratio is the larger side over the smaller one, whichever comes first.
            Assert.EndsWith("p:setCropAspectRatio(2)", session.RequestsOf("run lr_tool_aspect_custom 1:2").Single());
            // 3:2 gives 3 / 2 = 1.5.
            Assert.EndsWith("p:setCropAspectRatio(1.5)", session.RequestsOf("run lr_tool_aspect_custom 3:2").Single());
            // A separator other than ':' and a zero side both send nothing at all.
            Assert.Empty(session.RequestsOf("run lr_tool_aspect_custom 16x9"));
            Assert.Empty(session.RequestsOf("run lr_tool_aspect_custom 16:0"));
        }

        [Fact]
        public void DevelopTogglesSendOneLineScripts()
        {
            using var session = new LightroomSession();
            // Some develop toggles are a single word that the Lightroom side reads as a command.
            Assert.Equal(new[] { "locSCRIPT ToggleUpright" }, session.RequestsOf("run lr_auto_straighten"));
            var cycle = session.RequestsOf("run lr_cyclePerspective").Single();
            // In this literal "\\\\n" is two backslashes and an n, so the script carries the
            // escape as text, not a line break.
            Assert.StartsWith("locSCRIPT local upOption='auto'\\\\n", cycle);
            Assert.EndsWith("end;", cycle);
            Assert.EndsWith("d.LensProfileEnable = 1\\\\n                            end", session.RequestsOf("run lr_toggle_lens_corrections").Single());
            Assert.EndsWith("d.EnableSplitToning = 1\\\\n                            end", session.RequestsOf("run lr_toggle_splittoning").Single());
            // The parameter becomes the ColorGradingView value as it stands.
            Assert.EndsWith("ColorGradingView='3way'", session.RequestsOf("run lr_gradingViewMode_wheel 3way").Single());
            // Adding 0 to the named setting, here Clarity, writes the value back unchanged.
            Assert.Contains("local s='Clarity' d[s]=d[s]+0", session.RequestsOf("run lr_quickdevelop_adjustimage Clarity").Single());
            // Both white-balance commands end by setting WhiteBalance to 'asshotcustom'.
            Assert.EndsWith("WhiteBalance='asshotcustom'", session.RequestsOf("run lr_quickdevelop_whitebalance").Single());
            Assert.EndsWith("WhiteBalance='asshotcustom'", session.RequestsOf("run lr_set_white_balance").Single());
            Assert.Contains("'VirtualCopy'", session.RequestsOf("run lr_virtualcopy").Single());
            // Copying differs only in the final assignment: Selected for copydevsettings, All for
            // copysettingscrop.
            Assert.EndsWith(".Selected.Process = a", session.RequestsOf("run lr_copydevsettings").Single());
            Assert.EndsWith(".All.Process = a", session.RequestsOf("run lr_copysettingscrop").Single());
            Assert.Contains("developSettings=paste.getAffectedSettings", session.RequestsOf("run lr_pastedevsettings").Single());
            Assert.Contains("developSettings=catalog:getTargetPhoto():getDevelopSettings();", session.RequestsOf("run lr_pastesettingscrop").Single());
        }

        [Fact]
        public void ViewsModulesZoomAndColourModes()
        {
            using var session = new LightroomSession();
            // Prefix of scripts that set the active sources, the view name being appended.
            const String sources = "locSCRIPT LrApplication.activeCatalog():setActiveSources({'";
            // The same command alternates: before-only first, then back to LOC_Main.
            Assert.Equal(new[] { sources + "LOC_ViewBeforeOnly'})" }, session.RequestsOf("run lr_toggle_beforeonly"));
            Assert.Equal(new[] { sources + "LOC_Main'})" }, session.RequestsOf("run lr_toggle_beforeonly"));
            Assert.Equal(new[] { sources + "LOC_ViewBefore'})" }, session.RequestsOf("run lr_toggle_beforeafter"));
            // Before any module is reported, each module toggle goes to its non-develop module.
            Assert.Equal(new[] { "locSCRIPT switchtomodule=library" }, session.RequestsOf("run lr_toggle_develop_library_modules"));
            Assert.Equal(new[] { "locSCRIPT switchtomodule=print" }, session.RequestsOf("run lr_toggle_develop_print_modules"));

            // Outside develop, before/after switches to develop, and the next toggle only returns.
            session.Notify("loccurentmodule", "library");
            // The command runs only once the plug-in's current mode has become library, so the
            // assertion sees the state after the notification.
            session.WaitFor(() => session.Host.Plugin.CurrentMode?.Name == "library");
            // Before/after outside develop sends two scripts: the module switch, then the before
            // view.
            Assert.Equal(new[] { "locSCRIPT switchtomodule=develop", sources + "LOC_ViewBefore'})" }, session.RequestsOf("run lr_toggle_beforeafter"));

            Assert.Equal(new[] { "locSCRIPT toggleLoupeGridView" }, session.RequestsOf("run lr_toggle_loupe_grid"));
            Assert.Equal(new[] { "locSCRIPT zoomin" }, session.RequestsOf("run lr_zoomin"));
            Assert.Equal(new[] { "locSCRIPT zoominsome" }, session.RequestsOf("run lr_zoominsome"));
            Assert.Equal(new[] { "locSCRIPT zoomout" }, session.RequestsOf("run lr_zoomout"));
            Assert.Equal(new[] { "locSCRIPT zoomoutsome" }, session.RequestsOf("run lr_zoomoutsome"));
            Assert.Equal(new[] { "locSCRIPT undo" }, session.RequestsOf("run lr_undo"));
            Assert.Equal(new[] { "locSCRIPT redo" }, session.RequestsOf("run lr_redo_action"));

            Assert.Contains("SplitToningShadowColor = \"color\"", session.RequestsOf("run lr_colormode_color").Single());
            Assert.Contains("SplitToningShadowColor = \"blackwhite\"", session.RequestsOf("run lr_colormode_blackandwhite").Single());
            Assert.Contains("SplitToningShadowColor = \"auto\"", session.RequestsOf("run lr_colormode_auto").Single());
            // The colour-mode toggle is checked through the host output; the two spaces show an
            // empty action name with PickingModePanel as the parameter.
            Assert.Contains("action image changed:  PickingModePanel", session.OutputOf("run lr_colormode_toggle"));
        }

        [Fact]
        public void MasksAreCreatedSelectedAlteredAndDeleted()
        {
            using var session = new LightroomSession();
            // Module that the mask scripts load; each assertion wraps it in its own variable name
            // and call.
            const String functions = "require'LOC_ExtensionsFunctions'";
            // An empty subtype drops out of the quoted arguments.
            Assert.Equal(new[] { "locSCRIPT L=" + functions + " L:createMask(\"foreground_mask\")" }, session.RequestsOf("run createNewSelectSubjectMask"));
            Assert.Equal(new[] { "locSCRIPT L=" + functions + " L:createMask(\"sky_mask\")" }, session.RequestsOf("run createNewSelectSkyMask"));
            Assert.Equal(new[] { "locSCRIPT L=" + functions + " L:createMask(\"background_mask\")" }, session.RequestsOf("run createNewSelectBgMask"));
            // Without a reported masking tool, the gradient first selects the tool, then passes
            // type and subtype as two quoted arguments.
            Assert.Equal(
                new[] { "locSCRIPT selecttool=masking", "locSCRIPT L=" + functions + " L:createMask(\"gradient\" \"linear_gradient\")" },
                session.RequestsOf("run createNewGradientMask"));
            // Skip(1) drops the tool selection, which is still sent for each of these masks.
            Assert.Equal(new[] { "locSCRIPT L=" + functions + " L:createMask(\"gradient\" \"radial_gradient\")" }, session.RequestsOf("run createNewRadialGradientMask").Skip(1));
            Assert.Equal(new[] { "locSCRIPT L=" + functions + " L:createMask(\"people_mask\" \"hair\")" }, session.RequestsOf("run createNewPersonHair").Skip(1));

            // Once Lightroom reports the masking tool, it is not selected again.
            session.Notify("loctoolchanged", "masking");
            // The bezel is the sign that the tool change has been handled, so the next command
            // sees the masking tool as active.
            session.WaitForRequest("LrDialogs.showBezel(\"Masking mode - press to go back\", 2)");
            // Now the mask is created with no selecttool script before it.
            Assert.Equal(new[] { "locSCRIPT L=" + functions + " L:createMask(\"people_mask\" \"entire_person\")" }, session.RequestsOf("run createNewPersonSelectMask"));

            // Mask and tool identifiers from the parameter are passed single-quoted into the call.
            Assert.Equal(new[] { "locSCRIPT T=" + functions + " T:selectMask('m2')" }, session.RequestsOf("run lr_selectMask_any m2"));
            Assert.Equal(new[] { "locSCRIPT T=" + functions + " T:setCurrentTool('t1')" }, session.RequestsOf("run lr_maskToolSelect_any t1"));
            Assert.Equal(new[] { "locSCRIPT T=" + functions + " T:deleteMask('m1')" }, session.RequestsOf("run lr_delete_mask m1"));
            Assert.Equal(new[] { "locSCRIPT U = " + functions + " U:deleteActiveTool()" }, session.RequestsOf("run lr_delete_mask_tool"));
            Assert.Equal(new[] { "locSCRIPT G=" + functions + " G:invertActiveMask()" }, session.RequestsOf("run lr_invert_mask_tool"));
            Assert.Equal(new[] { "locSCRIPT " + functions + ":toggleHideActiveTool()" }, session.RequestsOf("run lr_hide_mask_tool"));
            Assert.Equal(new[] { "locSCRIPT " + functions + ":toggleHideActiveMask()" }, session.RequestsOf("run lr_hide_mask_overlay"));
            Assert.Equal(new[] { "locSCRIPT " + functions + ":jointMask('brush')" }, session.RequestsOf("run lr_addtocurrentmask brush"));
            Assert.Equal(new[] { "locSCRIPT " + functions + ":subtractMask('brush')" }, session.RequestsOf("run mask_altering_subtract brush"));
            Assert.Equal(new[] { "locSCRIPT J=" + functions + ":intersectMask('brush')" }, session.RequestsOf("run mask_altering_intersect brush"));
        }

        [Fact]
        public void DeletingTheActiveMaskSelectsTheOneBefore()
        {
            using var session = new LightroomSession();
            session.Run("folder LightroomSelectMaskCommandFolder");
            // Deletes the active mask and selects the mask whose identifier is appended.
            const String delete = "locSCRIPT W=require'LOC_ExtensionsFunctions' W:deleteActiveMask() W:selectMask('";

            // The notification's value names the active mask; the wait runs until the tool folder
            // reports "Brush 2" for m3.
            session.Notify("flagfilterchanged", "m3");
            session.WaitFor(() => session.Run("folder LightroomSelectMaskingToolByActiveMaskCommandFolder") == "Brush 2");
            // With m3 active, the mask selected after deletion is m2, the one before it.
            Assert.Equal(new[] { delete + "m2')" }, session.RequestsOf("run lr_delete_mask_and_next_mask"));

            // The first mask, or an unknown one, is followed by the second.
            session.Notify("flagfilterchanged", "m1");
            // Only the start of the folder's answer is compared here.
            session.WaitFor(() => session.Run("folder LightroomSelectMaskingToolByActiveMaskCommandFolder").StartsWith("Brush 1"));
            // For m1 there is no mask before it, so m2 is selected.
            Assert.Equal(new[] { delete + "m2')" }, session.RequestsOf("run lr_delete_mask_and_next_mask"));
        }

        [Fact]
        public void ShortcutCommandsSendTheirKeys()
        {
            using var session = new LightroomSession();
            // Runs a command, keeps the "[host] keys: " lines, cuts that 13-character prefix and
            // joins what remains with spaces, so each word is one shortcut printed as
            // modifiers+key; "None" means no modifier.
            String Keys(String command) => String.Join(" ", session.OutputOf("run " + command).Split('\n').Where(line => line.StartsWith("[host] keys: ")).Select(line => line.Substring(13).Trim()));

            Assert.Equal("Shift+F7", Keys("lr_cyclescreenmode"));
            Assert.Equal("None+Right", Keys("lr_previewnext"));
            Assert.Equal("None+Left", Keys("lr_previewprev"));
            Assert.Equal("None+Down", Keys("lr_preview_next_10"));
            Assert.Equal("None+Up", Keys("lr_preview_prev_10"));
            Assert.Equal("Shift+Right", Keys("lr_select_next_photo"));
            Assert.Equal("Shift+Left", Keys("lr_select_previous_photo"));
            Assert.Equal("Control+E", Keys("lr_export_create"));
            // Two modifiers print as a comma-separated flag list: "Shift, Control".
            Assert.Equal("Shift, Control+E", Keys("lr_cyclePivot"));
            Assert.Equal("Control+OemPeriod", Keys("lr_next_snapshot"));
            Assert.Equal("Control+Oemcomma", Keys("lr_prev_snapshot"));
            Assert.Equal("None+P", Keys("lr_hsl_previous"));
            Assert.Equal("None+N", Keys("lr_hsl_next"));
            Assert.Equal("Control+Z", Keys("undo"));
            Assert.Equal("Shift, Control+Z", Keys("redo"));
            Assert.Equal("None+Z", Keys("lr_undo_undo_action"));
            Assert.Equal("Shift+Z", Keys("lr_undo_redo_action"));
            Assert.Equal("Shift+C", Keys("lr_toggle_compare_view"));
            // Some commands send several shortcuts in a row; the grid overlay cycle sends three.
            Assert.Equal("None+D2 None+Q None+W", Keys("lr_cycle_grid_overlay"));
            Assert.Equal("Control+I Control+O", Keys("lr_cycle_info_overlay"));
            Assert.Equal("None+OemPlus", Keys("zoomin"));
            Assert.Equal("None+OemMinus", Keys("zoomout"));
            Assert.Equal("None+Space", Keys("space"));
            // This command sends a script instead of keys, and the zoom tool below sends no keys
            // at all.
            Assert.Equal(new[] { "locSCRIPT selecttool=masking" }, session.RequestsOf("run hiddenCommandTab"));
            Assert.Equal("", Keys("zalbevan.lightroom.zoomTool"));

            // Without a translation file, the localized shortcuts use their default keys.
            Assert.Equal("Shift, Control+r", Keys("lr_resetall"));
            Assert.Equal("Shift, Control+h", Keys("lr_sethome"));
            Assert.Equal("Control, Alt+r", Keys("lr_resettocamera"));
            Assert.Equal("Control+Right", Keys("lr_filmstrip_autoadvance"));
            Assert.Equal("None+d", Keys("lr_toggle_dev_module"));
            Assert.Equal("Control, Alt+g", Keys("lr_colorgrading_critical"));

            // Outside develop, set home sends its fixed keys.
            session.Notify("loccurentmodule", "library");
            session.WaitFor(() => session.Host.Plugin.CurrentMode?.Name == "library");
            // In library, set home sends two shortcuts: F7, then Shift+Control+H with a capital H.
            Assert.Equal("None+F7 Shift, Control+H", Keys("lr_sethome"));
        }

        [Fact]
        public void LocalizedShortcutsTakeTheKeyFromLightroomsTranslationFile()
        {
            // With no install folder found, Lightroom's resources folder is "13083" in the working
            // folder, which the session sets to its home.
            using var session = new LightroomSession(new() { { "getLocale", "de" } }, home =>
            {
                // The locale answer "de" makes the plug-in read the German file from the folder
                // named for that language.
                Directory.CreateDirectory(Path.Combine(home, "13083", "de"));
                File.WriteAllLines(Path.Combine(home, "13083", "de", "13133de13171"), new[]
                {
                    "\"$$$/AgDevelop/Menu/Settings/ResetAll/Key=Strg + Umschalt + X\"",
                    "\"$$$/AgLibrary/Menu/Photo/AutoAdvance/Key=Strg + Links\""
                });
            });

            // "Strg + Umschalt + X" from the file becomes Shift, Control and a lower-case x, in
            // place of the default r.
            Assert.Contains("[host] keys: Shift, Control+x", session.OutputOf("run lr_resetall"));
            // A key with no entry in the file keeps its default, here d.
            Assert.Contains("[host] keys: None+d", session.OutputOf("run lr_toggle_dev_module"));
            // AutoAdvance's entry "Strg + Links" makes the command throw instead of sending keys.
            Assert.Throws<Exception>(() => session.Run("run lr_filmstrip_autoadvance"));

            var localization = new LightroomLocalization();
            // A line with no '=' or with nothing before it throws; "key=value" gives the text
            // after '='.
            Assert.Throws<Exception>(() => localization.GetTranslation("no separator", false));
            Assert.Throws<Exception>(() => localization.GetTranslation("=value", false));
            Assert.Equal("value", localization.GetTranslation("key=value", false));
        }
    }
}
