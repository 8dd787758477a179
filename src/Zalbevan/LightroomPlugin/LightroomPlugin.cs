/*
 * Connects the plugin host to Lightroom. Host commands and dial turns become calls on a
 * LightroomController or keyboard shortcuts sent to Lightroom. Controller events flow back as mode
 * changes, localization and cached adjustment values. The constructor subscribes to every
 * controller event before Load calls Connect, so events raised while connecting already have
 * handlers. On connect, the UI language, the mode and the debounce timer are set up; on release,
 * the timer is torn down before the controller disconnects. Install and uninstall copy and remove
 * embedded Lightroom plugin files under the user directory.
 */
namespace Zalbevan.LightroomPlugin
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Timers;

    public partial class LightroomPlugin : Plugin
    {
        #region Private Members

        /// <summary>
        /// Maps the UI language name the controller reports to a localization code. The default
        /// Dictionary comparer is ordinal and case-sensitive, so each capitalized and lower-case
        /// spelling, and each variant with an extra trailing character, needs its own key. For
        /// example, both Spanish spellings give "es". A name missing here makes OnConnected fall
        /// back to the default language.
        /// </summary>
        private static readonly Dictionary<String, String> availableLanguageCodes = new Dictionary<String, String>()
        {
            { "Deutsch", "de" },
            { "English", "en" },

            { "Español", "es" },
            { "español", "es" },

            { "Français", "fr" },
            { "français", "fr" },

            { "Italiano", "it" },

            { "日本語", "ja" },

            { "한국어", "ko" },

            { "Русский", "ru" },

            { "简体中文", "zh_Hans" },
            { "简体中文版", "zh_Hans" },

            { "繁體中文", "zh_Hant" },
            { "繁體中文版", "zh_Hant" }
        };

        /// <summary>
        /// Owns the Lightroom connection; every handler and command here reaches Lightroom through
        /// it. It is created once in the constructor and never replaced.
        /// </summary>
        private readonly LightroomController lightroomController;
        /// <summary>
        /// Translates shortcut descriptions into Lightroom's UI language. Its language is set from
        /// the raw UI language name on each connect, and SendLocalizedShortcut takes the key from
        /// its translations.
        /// </summary>
        private readonly LightroomLocalization lightroomLocalization;

        /// <summary>
        /// One-shot timer that fires after a quiet period following the last dial turn. It is null
        /// until OnConnected reads a valid interval, stays null when the config file holds no
        /// integer, and is null again after ReleaseConnection.
        /// </summary>
        private System.Timers.Timer debounceTimer;
        /// <summary>
        /// Action name of the most recent ApplyAdjustment turn. OnDebounceCompleted reads it when
        /// the timer fires, so a newer turn before the tick replaces the target.
        /// </summary>
        private String debounceAdjustmentName;

        /// <summary>
        /// Disposed and cleared on release by DeleteRepeatPressSpeedTimer.
        /// </summary>
        private System.Timers.Timer repeatPressSpeedTimer;

        /// <summary>
        /// Set by NewPhotoSelected and cleared by PhotoDeselected. It is also cleared on disconnect
        /// while value sync is on. TryGetAdjustmentValue serves cached values only while it is
        /// true.
        /// </summary>
        private Boolean photoSelected;
        /// <summary>
        /// Latest develop setting values keyed by setting name, as deserialized from JSON. Written
        /// by the develop-settings handler and read by TryGetAdjustmentValue; the concurrent type
        /// lets these run on different threads.
        /// </summary>
        private ConcurrentDictionary<String, Object> activePhotoAdjustmentsValues;

        /// <summary>
        /// While false, a disconnect leaves the photo flag and the cached values as they are.
        /// </summary>
        private Boolean valueSyncEnabled;

        #endregion

        /// <summary>
        /// Subscribes to all controller events up front. Connect is called later from Load, so the
        /// handlers are in place before any connection event can arrive.
        /// </summary>
        public LightroomPlugin()
        {
            this.lightroomController = new LightroomController();
            this.lightroomLocalization = new LightroomLocalization();

            this.activePhotoAdjustmentsValues = new ConcurrentDictionary<String, Object>();

            this.lightroomController.Connected += this.OnConnected;
            this.lightroomController.Disconnected += this.OnDisconnected;

            this.lightroomController.NewPhotoSelected += this.OnNewPhotoSelected;
            this.lightroomController.PhotoDeselected += this.OnPhotoDeselected;
            this.lightroomController.MaskSettingChanged += this.OnMaskSettingChanged;

            this.lightroomController.DevelopSettingsChanged += this.OnDevelopSettingsChanged;
            this.lightroomController.MaskToolSettingChanged += this.OnMaskToolSettingChanged;
            this.lightroomController.MaskToolSelected += this.OnMaskToolSelected;

            this.lightroomController.ModuleChanged += this.OnModuleChanged;
            this.lightroomController.DevelopToolChanged += this.OnDevelopToolChanged;
            this.lightroomController.ActionBitmapChanged += this.OnActionBitmapChanged;
            this.lightroomController.EventRaised += this.OnEventRaised;
        }

        #region Lifecycle

        /// <summary>
        /// Resets the status to normal first. For a LightroomApplication client, the installed
        /// version is looked up. Then the connection is attempted, the stop handler is attached and
        /// the export preset watcher starts.
        /// </summary>
        public override void Load()
        {
            this.OnPluginStatusChanged(PluginStatus.Normal, String.Empty);

            if (this.ClientApplication is LightroomApplication lightroomApp)
            {
                lightroomApp.GetInstalledApplicationVersion();
            }

            this.InitializeConnection();

            // When Lightroom stops, the controller cache is cleared so data from the closed
            // session is not reused.
            this.ClientApplication.ApplicationStopped += this.OnApplicationStopped;
            this.lightroomController.StartExportPresetsWatcher();
        }

        /// <summary>
        /// Stops the watcher, then runs ReleaseConnection, which also stops it after disconnecting.
        /// </summary>
        public override void Unload()
        {
            this.lightroomController.StopExportPresetsWatcher();
            this.ReleaseConnection();
        }

        #endregion

        #region Connection handling

        /// <summary>
        /// The as cast yields null when the client application is not a LightroomApplication.
        /// </summary>
        private void InitializeConnection()
        {
            // Try to connect with the Lightroom plugin
            this.lightroomController.Connect(this.ClientApplication as LightroomApplication);
        }

        /// <summary>
        /// Runs on each completed connection. It syncs the mode with Lightroom's current module and
        /// tool, picks the host language, sets the Lightroom localization and reports normal
        /// status. It then refreshes mask tool names in the new language, rebuilds the debounce
        /// timer from its config file and announces changed actions. The language is set before
        /// UpdateLocalizedMaskToolNames so those names use it.
        /// </summary>
        private void OnConnected(Object sender, EventArgs e)
        {
            this.SetCurrentMode();

            // The UI language name must be a key in availableLanguageCodes and must also be
            // accepted by SetCurrentLanguage; either failure selects
            // LocalizationEngine.DefaultLanguage. For example, "Deutsch" gives "de", while an
            // unlisted name goes to the default.
            if (availableLanguageCodes.TryGetValue(this.lightroomController.UiLanguage, out String languageCode) == false ||
                this.Localization.SetCurrentLanguage(languageCode) == false)
            {
                // Fallback to the default language
                this.Localization.SetCurrentLanguage(LocalizationEngine.DefaultLanguage);
            }

            // Unlike the host localization, this receives the raw UI language name, not the mapped
            // code.
            this.lightroomLocalization.SetLanguage(this.lightroomController.UiLanguage);

            Tracer.Trace("OnConnected: Lightroom application plugin connected");
            this.OnPluginStatusChanged(PluginStatus.Normal, String.Empty);

            this.UpdateLocalizedMaskToolNames(this.Localization);
            this.SetupExportPresetsDebounceTimer();

            this.PluginActionsChanged(true, false);
        }

        /// <summary>
        /// With value sync off, a disconnect changes nothing here. With it on, the photo counts as
        /// deselected, and every cached value is reported changed and then dropped.
        /// </summary>
        private void OnDisconnected(Object sender, EventArgs e)
        {
            if (!this.ValueSyncEnabled)
            {
                return;
            }

            this.PhotoSelected = false;
            this.ClearActivePhotoAdjustmentsValues();
        }

        /// <summary>
        /// Forwards to the controller through the Controller property, which returns the same
        /// object as lightroomController.
        /// </summary>
        private void UpdateLocalizedMaskToolNames(LocalizationEngine localization)
        {
            this.Controller.UpdateLocalizedMaskToolNames(localization);
        }

        /// <summary>
        /// The debounce timer is disposed first so no delayed zero-delta adjustment goes to a
        /// closing connection. Then the controller disconnects and the export preset watcher stops.
        /// The Lightroom-side log file is moved only when the tracer writes a log file.
        /// </summary>
        private void ReleaseConnection()
        {
            this.TearDownDebounceTimer();
            this.lightroomController.Disconnect();
            this.lightroomController.StopExportPresetsWatcher();
            Tracer.Trace("LightroomPlugin: Disconnecting from Lightroom, logFileEnabled: " + Tracer.IsLogFileEnabled());

            if (Tracer.IsLogFileEnabled())
            {
                this.AddLoggingFooter();
            }

            this.DeleteRepeatPressSpeedTimer();
        }

        /// <summary>
        /// Replaces the controller's mask list with the one deserialized from the event JSON; it is
        /// not merged with the previous list.
        /// </summary>
        private void OnMaskSettingChanged(Object sender, String json)
        {
            this.lightroomController.Masks = this.lightroomController.DeserializeMasks(json);
        }

        /// <summary>
        /// Only caches the id the event carries on the controller; nothing else reacts here.
        /// </summary>
        private void OnMaskToolSettingChanged(Object sender, String maskId)
        {
            this.lightroomController.CachedMaskId = maskId;
        }

        private void OnMaskToolSelected(Object sender, String maskToolId)
        {
            this.lightroomController.CachedMaskToolId = maskToolId;
        }

        /// <summary>
        /// Module changes and develop tool changes both go through the same SetCurrentMode, which
        /// decides for itself which of the two changed.
        /// </summary>
        private void OnModuleChanged(Object sender, LightroomModuleChangedEventArgs e)
        {
            this.SetCurrentMode();
        }

        private void OnDevelopToolChanged(Object sender, LightroomDevelopToolChangedEventArgs e)
        {
            this.SetCurrentMode();
        }

        /// <summary>
        /// Derives the host mode from Lightroom's module and develop tool names, reading null as
        /// empty. An ignored tool name returns without touching the mode. If neither name differs
        /// from the current mode and sub mode, nothing happens; otherwise OnModeChanged receives
        /// both.
        /// </summary>
        private void SetCurrentMode()
        {
            var activeModule = this.lightroomController.ModuleName ?? "";
            var activeSubMode = this.lightroomController.DevelopToolName ?? "";

            if (this.IsIgnoredSubmode(activeSubMode))
            {
                return;
            }

            var mainModeChanged = activeModule != this.CurrentMode?.Name;
            var subModeChanged = activeSubMode != this.CurrentSubMode?.Name;

            if (!mainModeChanged && !subModeChanged)
            {
                return;
            }

            var newMode = this.GetMode(activeModule);
            PluginMode newSubMode = this.GetSubMode(activeModule, activeSubMode);
            this.OnModeChanged(newMode, newSubMode);

            // The bezel is shown only when the tool changed within the same module. For example,
            // an unchanged module with a new tool gives mainModeChanged false and subModeChanged
            // true, so execution continues. A module change returns here.
            if (mainModeChanged || !subModeChanged)
            {
                return;
            }

            var subModeName = this.CurrentSubMode?.DisplayName;
            if (!String.IsNullOrEmpty(subModeName))
            {
                // Uses the display name of the sub mode that is current after OnModeChanged, shown
                // for 2 units of the controller's bezel timeout; an empty name shows nothing.
                this.lightroomController.ShowBezel(subModeName + " mode - press to go back", 2);
            }
        }

        /// <summary>
        /// Compares the name against the first four entries of modesToIgnore with ordinal equality.
        /// </summary>
        private Boolean IsIgnoredSubmode(String modeName)
        {
            // Ignore these, they don't contain settings we care about
            return modeName == modesToIgnore[0]
                || modeName == modesToIgnore[1]
                || modeName == modesToIgnore[2]
                || modeName == modesToIgnore[3];
        }

        /// <summary>
        /// With checkIfModeAlreadySet, a case-insensitive match against the current mode or sub
        /// mode name returns true without sending anything to Lightroom. Otherwise it defers to the
        /// single-argument overload. The create-mask commands use this so masking is not selected
        /// again.
        /// </summary>
        public Boolean SetCurrentMode(String modeName, Boolean checkIfModeAlreadySet)
        {
            if (checkIfModeAlreadySet)
            {
                // if mode is already set, return true;
                if (this.CurrentModeOrSubmode.Name.EqualsNoCase(modeName))
                {
                    return true;
                }
            }

            return this.SetCurrentMode(modeName);
        }

        /// <summary>
        /// Resolves a mode name in order: the develop module name first, then any main mode, then a
        /// sub mode of the develop mode. The name is lower-cased once, so every later lookup and
        /// the controller calls receive the lower-case form. Returns false and traces a warning
        /// when nothing matches.
        /// </summary>
        public override Boolean SetCurrentMode(String modeName)
        {
            modeName = modeName.ToLower();

            // For the develop module name, this returns false when the current mode or sub mode is
            // named "library", and otherwise selects the "library" tool.
            if (modeName.EqualsNoCase(developModuleName))
            {
                if (this.CurrentModeOrSubmode.HasName("library"))
                {
                    return false;
                }

                this.lightroomController.SelectTool("library");
                return true;
            }

            // The first main mode whose name matches wins, and the controller receives the
            // lower-cased name.
            foreach (var mode in this.Modes)
            {
                if (mode.HasName(modeName))
                {
                    // MAIN mode has been choosen
                    this.lightroomController.SwitchToModule(modeName);
                    return true;
                }
            }

            // Is the command a sub mode ?
            if (this.Modes.ByName(developModuleName).GetSubMode(modeName) != null)
            {
                this.lightroomController.SelectTool(modeName);
                return true;
            }

            Tracer.Warning("can't switch to mode: " + modeName + ", maybe unknow mode ?");
            return false;
        }

        #endregion

        #region ReceivedEvents

        /// <summary>
        /// Event names are lower-cased before matching, so the sender's casing does not matter.
        /// Names not listed are ignored.
        /// </summary>
        private void OnEventRaised(Object sender, LightroomEventEventArgs e)
        {
            var eventName = e.EventName.ToLower();

            switch (eventName)
            {
                case "showpluginconfigwindow":
                    this.NativeGui.OpenConfigurationWindow();
                    break;

                // Clears the controller's develop preset list, then announces that the actions
                // changed.
                case "promptdevelopsettingsreset":
                    this.lightroomController.ClearDevelopPresets();
                    this.PluginActionsChanged(true, false);

                    break;

                case "enablevaluesync":
                    this.PluginActionsChanged(true, false);

                    break;
            }
        }

        private void OnActionBitmapChanged(Object sender, ActionStateChangedEventArgs e)
        {
            this.OnActionImageChanged(e.ActionName, e.ActionParameter);
        }

        private void OnApplicationStopped(Object sender, ClientApplicationChangedEventArgs e)
        {
            this.lightroomController.ClearCache();
        }

        #endregion

        /// <summary>
        /// Dispatches a command name to a controller call or to a keyboard shortcut sent to
        /// Lightroom. Cases are tried in textual order, so a guarded prefix case matches before any
        /// later case that fits. After any case, including unknown names, Lightroom is brought to
        /// the front. Only the invalid crop aspect path returns before that.
        /// </summary>
        public override void RunCommand(String commandName, String parameter)
        {
            switch (commandName)
            {
                #region Adobe Lightroom

                case "lr_cyclescreenmode":
                    if (Helpers.IsWindows())
                    {
                        this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.F7, ModifierKey.Shift);
                        break;
                    }

                    this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.F7, ModifierKey.Shift);

                    break;

                // The shortcut helper commands only toggle value sync; no keys are sent.
                case "lr_keyboardshortcuthelper":
                    this.EnableValueSync();
                    break;

                case "lr_disableKeyboardShortcutHelper":
                    this.DisableValueSync();
                    break;

                #endregion

                #region Adobe Develop

                case "lr_tool_develop":
                    this.lightroomController.SelectTool(parameter);
                    break;

                case "lr_tool_crop":
                    this.lightroomController.SelectTool(developToolCropMode);
                    break;

                case "lr_tool_upright":
                    this.lightroomController.SelectTool(developToolUprightMode);
                    break;

                case "lr_selectalllocalmask":
                    this.lightroomController.DeselectOtherPhotos();
                    break;

                case "lr_photodevsettings":
                    this.lightroomController.ApplyDevelopPreset(parameter);
                    break;

                case "lr_resetall":
                    this.SendLocalizedShortcut(BezelMessages.ResetAll);
                    break;

                case "lr_filterclear":
                    this.lightroomController.ResetFiltering();
                    break;

                case "lr_clearrating":
                    this.lightroomController.ClearRating();
                    break;

                case "lr_copydevsettings":
                    this.lightroomController.CopyDevelopSettings(false);
                    break;

                case "lr_pastedevsettings":
                    this.lightroomController.PasteDevelopSettings(false);
                    break;

                case "lr_copysettingscrop":
                    this.lightroomController.CopyDevelopSettings(copyAll: true);
                    break;

                case "lr_pastesettingscrop":
                    this.lightroomController.PasteDevelopSettings(pasteAll: true);
                    break;

                case "lr_virtualcopy":
                    this.lightroomController.CreateVirtualCopies();
                    break;

                // In the develop module, the localized shortcut is sent. Elsewhere, F7 is sent
                // first and Ctrl+Shift+H second.
                case "lr_sethome":
                    if (this.lightroomController.IsDevelopModule())
                    {
                        this.SendLocalizedShortcut(BezelMessages.SetHome);
                    }
                    else
                    {
                        this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.F7, ModifierKey.None);
                        this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.H, ModifierKey.Shift | ModifierKey.Control);
                    }

                    break;

                case "lr_resettocamera":
                    this.SendLocalizedShortcut(BezelMessages.ResetToCamera);
                    break;

                case "lr_export":
                    this.lightroomController.ApplyExportPreset(parameter);
                    break;

                case "lr_export_create":
                    this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.E, ModifierKey.Control);
                    break;

                case "lr_filmstrip_filter":
                    this.lightroomController.FlagFilter(parameter);
                    break;

                case "lr_filmstrip_autoadvance":
                    this.SendLocalizedShortcut(BezelMessages.AdvanceFilmstripAutomatically);
                    break;

                case "lr_previewnext":
                    this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.Right, ModifierKey.None);
                    break;

                case "lr_previewprev":
                    this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.Left, ModifierKey.None);
                    break;

                case "lr_preview_next_10":
                    this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.Down, ModifierKey.None);
                    break;

                case "lr_preview_prev_10":
                    this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.Up, ModifierKey.None);
                    break;

                case "lr_show_plugin_settings":
                    this.NativeGui.OpenConfigurationWindow();
                    break;

                case "lr_cyclePivot":
                    this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.E, ModifierKey.Shift | ModifierKey.Control);
                    break;

                case cycleInfoOverlayCommand:
                    this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.I, ModifierKey.Control);
                    this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.O, ModifierKey.Control);
                    break;

                #endregion

                #region Adobe Rating

                // The value is the last character of the command name, passed as a char:
                // "lr_setratingstar3" passes '3'. The star and color cases must stay above
                // "lr_setrating", whose prefix also matches them. Only one trailing character is
                // read, so a two-digit suffix passes just its last digit.
                case var ratingStar when ratingStar.StartsWith("lr_setratingstar"):
                    this.lightroomController.SetRatingStar(commandName[commandName.Length - 1]);

                    break;

                case var ratingColor when ratingColor.StartsWith("lr_setratingcolor"):
                    this.lightroomController.SetRatingColor(commandName[commandName.Length - 1]);

                    break;

                case var rating when rating.StartsWith("lr_setrating"):
                    this.lightroomController.SetRating(commandName[commandName.Length - 1]);

                    break;

                // The two filter commands differ only in the Boolean passed: false for the minimum
                // rating filter, true for the rating filter.
                case var minRating when minRating.StartsWith("lr_filmstrip_minrating"):
                    this.lightroomController.RatingFilter(commandName[commandName.Length - 1], false);

                    break;

                case var ratingFilter when ratingFilter.StartsWith("lr_filmstrip_ratingfilter"):
                    this.lightroomController.RatingFilter(commandName[commandName.Length - 1], true);

                    break;

                #endregion

                #region Adobe Flag

                case "lr_redo_action":
                    this.lightroomController.Redo();
                    break;

                case "lr_remove_flag":
                    this.lightroomController.RemoveFlag();
                    break;

                // Both reset commands share one controller call.
                case resetAllAdjustmentsCommand:
                case resetAllSettingsCommand:
                    this.lightroomController.ResetAllAdjustments();
                    break;

                case whiteBalanceAutoCommand:
                    this.lightroomController.QuickDevelopSetWhiteBalance("Auto");
                    break;

                case whiteBalanceAsShotCommand:
                    this.lightroomController.QuickDevelopSetWhiteBalance("As Shot");
                    break;

                case "lr_set_white_balance":
                    this.lightroomController.QuickDevelopSetWhiteBalance("asshotcustom");
                    break;

                #endregion

                #region Reset adjustments

                // This case sits ahead of the color grading lists, so a command listed in both is
                // handled as a plain reset.
                case var adjustment when resetAdjustmentCommands.Contains(adjustment):
                    // The adjustment name is whatever follows the reset command prefix, which
                    // every entry in resetAdjustmentCommands shares.
                    this.lightroomController.ResetAdjustmentValue(commandName.Substring(resetCommandPrefix.Length));
                    break;

                // Resets the adjustment named after the prefix. With a null parameter, which is
                // what the panel reset loop passes, the matching grading view is selected first.
                case var gradingAdjustment when colorGradingAdjustmentCommands.Contains(gradingAdjustment):
                    if (parameter == null)
                    {
                        this.SelectColorGradingViewForAdjustment(commandName.Substring(resetCommandPrefix.Length));
                    }

                    this.lightroomController.ResetAdjustmentValue(commandName.Substring(resetCommandPrefix.Length));
                    break;

                // The reset target comes from the dictionary value. The view lookup still uses the
                // command name after the prefix, and if that name is in no grading list, no view is
                // selected.
                case var gradingCommand when colorGradingResetCommands.TryGetValue(gradingCommand, out var gradingAdjustmentName):
                    if (parameter == null)
                    {
                        this.SelectColorGradingViewForAdjustment(commandName.Substring(resetCommandPrefix.Length));
                    }

                    this.lightroomController.ResetAdjustmentValue(gradingAdjustmentName);
                    break;

                // Runs each command in the panel's list through RunCommand with a null parameter,
                // and each nested call also runs ActivateClientApplication. An entry that names
                // another panel expands further.
                case var panel when resetPanelCommands.TryGetValue(panel, out var panelCommands):
                    foreach (var panelCommand in panelCommands)
                    {
                        this.RunCommand(panelCommand, null);
                    }

                    break;

                // Runs every panel key in the dictionary's enumeration order. Each key reaches the
                // panel case above and expands to its own list.
                case resetAllPanelsCommand:
                    foreach (var panelResetCommand in resetPanelCommands.Keys)
                    {
                        this.RunCommand(panelResetCommand, null);
                    }

                    break;

                #endregion

                #region Quick develop

                case quickDevelopAdjustImageCommand:
                    this.lightroomController.QuickDevelopAdjustImage(parameter, 0);
                    break;

                case quickDevelopWhiteBalanceCommand:
                    this.lightroomController.QuickDevelopSetWhiteBalance("asshotcustom");
                    break;

                #endregion

                #region SharedViews

                case selectNextPhotoCommand:
                    this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.Right, ModifierKey.Shift);
                    break;

                case selectPreviousPhotoCommand:
                    this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.Left, ModifierKey.Shift);
                    break;

                case "lr_next_snapshot":
                    this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.OemPeriod, ModifierKey.Control);
                    break;

                case "lr_prev_snapshot":
                    this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.Oemcomma, ModifierKey.Control);
                    break;

                case setColorModeColorCommand:
                    this.lightroomController.SetColorMode(LightroomColorMode.Color, true);
                    break;

                case setColorModeBlackAndWhiteCommand:
                    this.lightroomController.SetColorMode(LightroomColorMode.BlackAndWhite, true);
                    break;

                case setColorModeAutoCommand:
                    this.lightroomController.SetColorMode(LightroomColorMode.Auto, true);
                    break;

                #endregion

                #region Adobe ToggleModule

                case "lr_toggle_dev_module":
                    this.SendLocalizedShortcut(BezelMessages.ToggleDevelopModule);
                    break;

                #endregion

                #region Adobe BeforeAfter

                case "lr_toggle_beforeafter":
                    this.lightroomController.ToggleBeforeAfter();
                    break;

                case "lr_toggle_beforeonly":
                    this.lightroomController.ToggleBeforeOnly();
                    break;

                case toggleColorModeCommand:
                    this.lightroomController.ToggleColorMode();
                    break;

                #endregion

                #region Adobe ToggleModule

                case "lr_toggle_develop_library_modules":
                    this.lightroomController.ToggleDevelopLibraryModules();
                    break;

                case "lr_toggle_develop_print_modules":
                    this.lightroomController.ToggleDevelopPrintModules();
                    break;

                #endregion

                #region Adobe Browse Layout

                case "lr_toggle_loupe_grid":
                    this.lightroomController.ToggleLoupeGridView();
                    break;

                case "lr_toggle_compare_view":
                    this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.C, ModifierKey.Shift);
                    break;

                // Sends three unmodified keys in sequence: the digit 2, then Q, then W.
                case "lr_cycle_grid_overlay":
                    this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.D2, ModifierKey.None);
                    this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.Q, ModifierKey.None);
                    this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.W, ModifierKey.None);
                    break;

                #endregion

                #region Adobe Transform

                case "lr_auto_straighten":
                    this.lightroomController.TogglePerspectiveUpright();
                    break;

                case "lr_cyclePerspective":
                    this.lightroomController.CyclePerspectiveUpright();
                    break;

                case "lr_toggle_lens_corrections":
                    this.lightroomController.ToggleLensProfileCorrections();
                    break;

                #endregion

                #region Adobe Flag

                case "lr_flag_togglepick":
                    this.lightroomController.TogglePickFlag();
                    break;

                case "lr_toggle_ratingmode":
                    this.lightroomController.ToggleRatingMode();
                    break;

                case "lr_flag_togglereject":
                    this.lightroomController.ToggleRejectFlag();
                    break;

                #endregion

                #region Adobe Undo

                case "undo":
                    this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.Z, ModifierKey.Control);
                    break;

                case "redo":
                    this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.Z, ModifierKey.Control | ModifierKey.Shift);
                    break;

                case "lr_undo":
                    this.lightroomController.Undo();
                    break;

                #endregion

                #region Zoom

                case "lr_zoom11":
                    this.lightroomController.ZoomToOneToOne();
                    break;

                case "lr_zoomin":
                    this.lightroomController.ZoomIn();
                    break;

                case "lr_zoominsome":
                    this.lightroomController.ZoomInSome();
                    break;

                case "lr_zoomout":
                    this.lightroomController.ZoomOut();
                    break;

                case "lr_zoomoutsome":
                    this.lightroomController.ZoomOutSome();
                    break;

                #endregion

                #region Adobe Undo

                // These send the letter Z as a char, unlike "undo", which uses VirtualKeyCode.Z
                // with Control.
                case "lr_undo_undo_action":
                    this.ClientApplication.SendKeyboardShortcut('Z', ModifierKey.None);
                    break;

                case "lr_undo_redo_action":
                    this.ClientApplication.SendKeyboardShortcut('Z', ModifierKey.Shift);
                    break;

                #endregion

                #region Rotate

                case "lr_tool_reset_crop":
                    this.lightroomController.ResetCrop();
                    break;

                case "lr_tool_reset_crop_area_size":
                    this.lightroomController.ResetCropAreaSize();
                    break;

                case "lr_rotate_left":
                    this.lightroomController.RotateLeftOrRight(true);
                    break;

                case "lr_rotate_right":
                    this.lightroomController.RotateLeftOrRight(false);
                    break;

                #endregion

                #region Crop

                // Parses the parameter as "x:y" with two numbers and a nonzero y, and passes the
                // larger over the smaller, so "3:2" and "2:3" both give 1.5. A malformed value is
                // traced and returns, which skips ActivateClientApplication.
                case var aspect when aspect.StartsWith("lr_tool_aspect_"):
                    // StringSplitOptions.None keeps empty parts, so "3:" yields two parts and then
                    // fails in parsing.
                    var valueParts = parameter.Split(':', StringSplitOptions.None);
                    if (valueParts.Length != 2 || !double.TryParse(valueParts[0], out var x) || !double.TryParse(valueParts[1], out var y) || y == 0)
                    {
                        Tracer.Trace($"Wrong crop aspect value '{parameter}'");
                        return;
                    }

                    this.lightroomController.SetCropAspectRatio(x > y ? x / y : y / x);

                    break;

                #endregion

                #region HSL

                case "lr_hsl_previous":
                    this.ClientApplication.SendKeyboardShortcut('P', ModifierKey.None);
                    break;

                case "lr_hsl_next":
                    this.ClientApplication.SendKeyboardShortcut('N', ModifierKey.None);
                    break;

                #endregion

                #region Masking

                case "lr_ResetMask":
                    this.lightroomController.ResetLocalizedAdjustments();
                    break;

                case var maskingAdjustment when maskingAdjustment.StartsWith("lr_maskadj_"):
                    // Substring(11) drops the 11-character "lr_maskadj_" prefix, so
                    // "lr_maskadj_Exposure" resets "Exposure".
                    this.lightroomController.ResetLocalizedAdjustmentValue(commandName.Substring(11));
                    break;

                #endregion

                #region Color Grading

                case "lr_colorgrading_critical":
                    this.SendLocalizedShortcut(BezelMessages.ColorgradingWheelIsInAdvanced);
                    break;

                case "lr_toggle_splittoning":
                    this.lightroomController.ToggleSplitToning();
                    break;

                #endregion

                #region Masking

                // For these prefixed commands the suffix is ignored; only the parameter chooses
                // the view, mask or tool.
                case var colorGradingView when colorGradingView.StartsWith("lr_gradingViewMode_"):
                    this.lightroomController.SetColorGradingView(parameter);
                    break;

                case var mask when mask.StartsWith("lr_selectMask_"):
                    this.lightroomController.SelectMask(parameter);
                    break;

                case var maskTool when maskTool.StartsWith("lr_maskToolSelect_"):
                    this.lightroomController.SelectMaskingTool(parameter);
                    break;

                case "lr_invert_mask_tool":
                    this.lightroomController.ToggleInvertActiveMaskTool();
                    break;

                case "lr_hide_mask_tool":
                    this.lightroomController.ToggleHideActiveMaskTool();
                    break;

                case "lr_hide_mask_overlay":
                    this.lightroomController.ToggleHideActiveMask();
                    break;

                case "lr_delete_mask_tool":
                    this.lightroomController.DeleteActiveMaskTool();
                    break;

                case "lr_delete_mask_and_next_mask":
                    this.lightroomController.DeleteActiveMaskAndSelectNext();
                    break;

                case "lr_addtocurrentmask":
                    this.Controller.AddToCurrentMask(parameter);
                    break;

                #endregion

                #region Create new masks

                // Each label is nameof a field, so the command name equals the field's identifier
                // while the controller receives the field's value. Renaming a field changes which
                // command it answers.
                case nameof(createNewSelectSubjectMask):
                    this.lightroomController.CreateNewMask(createNewSelectSubjectMask, "");
                    break;

                case nameof(createNewSelectSkyMask):
                    this.lightroomController.CreateNewMask(createNewSelectSkyMask, "");
                    break;

                case nameof(createNewSelectBgMask):
                    this.lightroomController.CreateNewMask(createNewSelectBgMask, "");
                    break;

                // The gradient and person masks first ensure masking mode is active, skipping the
                // switch when it already is. Subject, sky and background masks are created without
                // that step.
                case nameof(createNewGradientMask):
                    this.SetCurrentMode(modeMasking, checkIfModeAlreadySet: true);
                    this.lightroomController.CreateNewMask(createNewGradientMask, createNewSubMenuLinearGradient);
                    break;

                // The radial gradient reuses createNewGradientMask and differs only in the sub
                // menu argument. The person variants likewise share createNewPersonSelectMask.
                case nameof(createNewRadialGradientMask):
                    this.SetCurrentMode(modeMasking, checkIfModeAlreadySet: true);
                    this.lightroomController.CreateNewMask(createNewGradientMask, createNewSubMenuRadialGradient);
                    break;

                case nameof(createNewPersonSelectMask):
                    this.SetCurrentMode(modeMasking, checkIfModeAlreadySet: true);
                    this.lightroomController.CreateNewMask(createNewPersonSelectMask, createNewSubMenuMask);
                    break;

                case nameof(createNewPersonHead):
                    this.SetCurrentMode(modeMasking, checkIfModeAlreadySet: true);
                    this.lightroomController.CreateNewMask(createNewPersonSelectMask, createNewSubMenuHead);
                    break;

                case nameof(createNewPersonSkin):
                    this.SetCurrentMode(modeMasking, checkIfModeAlreadySet: true);
                    this.lightroomController.CreateNewMask(createNewPersonSelectMask, createNewSubMenuSkin);
                    break;

                case nameof(createNewPersonClothesAccessories):
                    this.SetCurrentMode(modeMasking, checkIfModeAlreadySet: true);
                    this.lightroomController.CreateNewMask(createNewPersonSelectMask, createNewSubMenuClothes);
                    break;

                case nameof(createNewPersonHair):
                    this.SetCurrentMode(modeMasking, checkIfModeAlreadySet: true);
                    this.lightroomController.CreateNewMask(createNewPersonSelectMask, createNewSubMenuHair);
                    break;

                case "lr_delete_mask":
                    this.lightroomController.DeleteMask(parameter);
                    break;

                #endregion

                #region Altering Masks

                case "mask_altering_subtract":
                    this.lightroomController.SubtractFromCurrentMask(parameter);
                    break;

                case "mask_altering_intersect":
                    this.lightroomController.IntersectWithCurrentMask(parameter);
                    break;

                #endregion

                #region Hidden commands

                // Follows the same nameof pattern: the command is the field's identifier, and it
                // selects the masking tool.
                case nameof(hiddenCommandTab):
                    this.lightroomController.SelectTool(modeMasking);
                    break;

                case "zoomin":
                    this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.OemPlus, ModifierKey.None);
                    break;

                case "zoomout":
                    this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.OemMinus, ModifierKey.None);
                    break;

                case hiddenCommandSpace:
                    this.ClientApplication.SendKeyboardShortcut(VirtualKeyCode.Space, ModifierKey.None);
                    break;

                // Ignored commands end the switch without work, but they still reach
                // ActivateClientApplication.
                case var ignoredCommand when ignoredCommands.Contains(ignoredCommand):
                    break;

                #endregion

                // Unknown commands are only traced.
                default:
                    Tracer.Trace($"The command {commandName} is not known");
                    break;
            }

            this.ActivateClientApplication();
        }

        /// <summary>
        /// Builds a shortcut from a BezelMessages entry. The text after the first
        /// shortcutKeySeparator is split into parts, and every part but the last is lower-cased and
        /// checked against the control, shift and alt names. For example, three default parts check
        /// indices 0 and 1 as modifiers. Unrecognized parts are skipped. The modifiers come from
        /// the default description, while the key comes from the translated text.
        /// </summary>
        private void SendLocalizedShortcut(String shortcutKey)
        {
            // With no separator, IndexOf returns -1, so the whole entry is parsed.
            var defaultParts = shortcutKey.Substring(shortcutKey.IndexOf(shortcutKeySeparator) + 1).Split(shortcutPartSeparator, StringSplitOptions.None);
            var localizedParts = this.lightroomLocalization.GetTranslation(shortcutKey, true).Split(shortcutPartSeparator, StringSplitOptions.None);

            var modifiers = ModifierKey.None;
            for (var index = 0; index <= defaultParts.Length - 2; index++)
            {
                var part = defaultParts[index].Trim().ToLower();
                if (part == shortcutControlName)
                {
                    modifiers |= ModifierKey.Control;
                }
                else if (part == shortcutShiftName)
                {
                    modifiers |= ModifierKey.Shift;
                }
                else if (part == shortcutAltName)
                {
                    modifiers |= ModifierKey.Alt;
                }
            }

            // A one-character key is sent lower-cased as a char. A longer key must equal one of
            // the four arrow names; any other name throws, and the exception propagates out of
            // RunCommand.
            var key = localizedParts[localizedParts.Length - 1].Trim();
            if (key.Length == 1)
            {
                this.ClientApplication.SendKeyboardShortcut(Char.ToLower(key[0]), modifiers);
                return;
            }

            VirtualKeyCode keyCode;
            if (key == shortcutRightKeyName)
            {
                keyCode = VirtualKeyCode.Right;
            }
            else if (key == shortcutLeftKeyName)
            {
                keyCode = VirtualKeyCode.Left;
            }
            else if (key == shortcutDownKeyName)
            {
                keyCode = VirtualKeyCode.Down;
            }
            else if (key == shortcutUpKeyName)
            {
                keyCode = VirtualKeyCode.Up;
            }
            else
            {
                throw new Exception("Unsupported shortcut key '" + key + "'");
            }

            this.ClientApplication.SendKeyboardShortcut(keyCode, modifiers);
        }

        /// <summary>
        /// Activates Lightroom only when it is running and not already active.
        /// </summary>
        private void ActivateClientApplication()
        {
            if (this.ClientApplication.IsRunning())
            {
                if (!this.ClientApplication.IsActive())
                {
                    this.ClientApplication.Activate();
                }
            }
        }

        /// <summary>
        /// Zoom and spot lookup act at once and return without starting the debounce. For
        /// FIT_TO_WIDTH, a diff of zero counts as zoom out. Every other action changes the named
        /// adjustment by diff. For example, three quick +1 turns send three +1 changes, then a
        /// single 0 delta one interval after the last. With no timer, the null-conditional calls
        /// skip the debounce.
        /// </summary>
        public override void ApplyAdjustment(String actionName, String parameter, Int32 diff)
        {
            switch (actionName)
            {
                case ActionNames.FIT_TO_WIDTH:
                    if (diff > 0)
                    {
                        this.lightroomController.ZoomIn();
                    }
                    else
                    {
                        this.lightroomController.ZoomOut();
                    }

                    return;

                case ActionNames.START_SPOT_LOOKUP:
                    this.lightroomController.ZoomToOneToOne();
                    return;
            }

            this.lightroomController.ChangeAdjustmentValue(actionName, diff);

            // Each turn restarts the pause, after which OnDebounceCompleted sends its 0 delta.
            this.debounceAdjustmentName = actionName;
            this.debounceTimer?.Stop();
            this.debounceTimer?.Start();
        }

        /// <summary>
        /// Action names are lower-cased before matching, so each constant matches only if it is
        /// written in lower case. Unlisted names go to the base class.
        /// </summary>
        public override PluginActionParameter[] GetActionParameterValues(String actionName)
        {
            switch (actionName.ToLower())
            {
                case toolsActionName:
                    return this.lightroomController.GetTools(this.Localization);

                case developPresetsActionName:
                    return this.lightroomController.GetDevelopPresets();

                case exportPresetsActionName:
                    return this.lightroomController.GetExportPresets();

                case cropAspectRatiosActionName:
                    return this.lightroomController.GetCropAspectRatios();

                case colorGradingsActionName:
                    return this.lightroomController.GetColorGradings(this.Localization);

                case flagFiltersActionName:
                    return this.lightroomController.GetFlagFilters();

                case quickDevelopAdjustImageActionName:
                    return this.lightroomController.GetQuickDevelopAdjustImageParameters();

                case quickDevelopWhiteBalanceActionName:
                    return this.lightroomController.GetQuickDevelopAdjustWhiteBalance();
            }

            return base.GetActionParameterValues(actionName);
        }

        /// <summary>
        /// Returns the base result when it has one, or when the action is not the named-parameter
        /// action. Otherwise the value is split at its first parameterNameSeparator into the whole
        /// value, the text after and the text before. For example, "a&lt;sep&gt;b" gives "b" and
        /// "a". A separator at index 0, or none at all, returns the null base result.
        /// </summary>
        public override PluginActionParameter GetActionParameterValue(String actionName, String parameterValue)
        {
            var actionParameter = base.GetActionParameterValue(actionName, parameterValue);
            if (actionParameter != null || !actionName.EqualsNoCase(namedParameterActionName))
            {
                return actionParameter;
            }

            var separatorIndex = parameterValue.IndexOf(parameterNameSeparator);
            if (separatorIndex <= 0)
            {
                return actionParameter;
            }

            return new PluginActionParameter(parameterValue, parameterValue.Substring(separatorIndex + 1), parameterValue.Substring(0, separatorIndex));
        }

        /// <summary>
        /// Checks the grading sets in order: shadows, midtone, highlight, global, blending. The
        /// first set containing the name picks the view; a name in none leaves the view unchanged.
        /// </summary>
        private void SelectColorGradingViewForAdjustment(String adjustmentName)
        {
            if (adjustmentName == null)
            {
                return;
            }

            if (colorGradingShadowsAdjustments.Contains(adjustmentName))
            {
                this.lightroomController.SetColorGradingViewOnAdjustment(colorGradingShadows);
            }
            else if (colorGradingMidToneAdjustments.Contains(adjustmentName))
            {
                this.lightroomController.SetColorGradingViewOnAdjustment(colorGradingMidTone);
            }
            else if (colorGradingHighlightAdjustments.Contains(adjustmentName))
            {
                this.lightroomController.SetColorGradingViewOnAdjustment(colorGradingHighlight);
            }
            else if (colorGradingGlobalAdjustments.Contains(adjustmentName))
            {
                this.lightroomController.SetColorGradingViewOnAdjustment(colorGradingGlobal);
            }
            else if (colorGradingBlendingAdjustments.Contains(adjustmentName))
            {
                this.lightroomController.SetColorGradingViewOnAdjustment(colorGradingBlending);
            }
        }

        /// <summary>
        /// Sets the flag before sending the tracking script with an infinite bezel timeout.
        /// </summary>
        private void EnableValueSync()
        {
            this.ValueSyncEnabled = true;
            this.lightroomController.SendScript(BezelMessages.EnableValueTracking, false, bezelTimeoutInfinite);
        }

        /// <summary>
        /// Disabling also reports every cached value changed and empties the cache.
        /// </summary>
        private void DisableValueSync()
        {
            this.ValueSyncEnabled = false;
            this.lightroomController.SendScript(BezelMessages.DisableValueTracking, false, bezelTimeoutInfinite);
            this.ClearActivePhotoAdjustmentsValues();
        }

        #region Subroutines

        /// <summary>
        /// Reads the debounce interval in milliseconds from a text file in the plugin data
        /// directory, writing the default first when no file exists. Any existing timer is disposed
        /// before parsing. A file without an integer therefore leaves no timer, and adjustments go
        /// out without the trailing 0 delta. This runs on each connect, so edits to the file apply
        /// at the next connection.
        /// </summary>
        private void SetupExportPresetsDebounceTimer()
        {
            var configFile = Path.Combine(this.GetPluginDataDirectory(), BezelMessages.NameDebounceConfigFile);
            // The default is written only when the directory could be ensured and no file exists;
            // an existing file is never overwritten.
            if (IoHelpers.EnsureFileDirectoryExists(configFile) && !File.Exists(configFile))
            {
                IoHelpers.WriteTextFile(configFile, BezelMessages.DefaultDebounceInMs.ToString());
            }

            if (this.debounceTimer != null)
            {
                this.TearDownDebounceTimer();
            }

            if (!int.TryParse(IoHelpers.ReadTextFile(configFile), out var debounceTimeInMs))
            {
                return;
            }

            this.SetupDebounceTimer(debounceTimeInMs);
        }

        /// <summary>
        /// AutoReset false makes the timer fire once per Start. The interval must be positive,
        /// since System.Timers.Timer rejects zero or negative values.
        /// </summary>
        private void SetupDebounceTimer(Int32 debounceTimeInMs)
        {
            this.debounceTimer = new System.Timers.Timer(debounceTimeInMs);
            this.debounceTimer.AutoReset = false;
            this.debounceTimer.Elapsed += this.OnDebounceCompleted;
        }

        /// <summary>
        /// Unsubscribes before disposing, then nulls the field so ApplyAdjustment's
        /// null-conditional calls skip the debounce afterwards.
        /// </summary>
        private void TearDownDebounceTimer()
        {
            if (this.debounceTimer == null)
            {
                return;
            }

            this.debounceTimer.Elapsed -= this.OnDebounceCompleted;
            this.debounceTimer?.Dispose();
            this.debounceTimer = null;
        }

        private void OnDebounceCompleted(Object sender, EventArgs e)
        {
            // Runs on a thread-pool thread. It sends a 0 delta for the last debounced adjustment
            // with clipping off.
            this.lightroomController.ChangeAdjustmentValue(this.debounceAdjustmentName, 0, clippingOn: false);
        }

        /// <summary>
        /// Moves the Lightroom-side log file into the tracer's log directory under a name carrying
        /// the tracer's date-time, then deletes the folder that held it. On macOS, "Roaming" is
        /// appended to the application data path. Directory.Delete without recursion throws if the
        /// folder still has entries. Any failure is caught and traced, so the release continues.
        /// </summary>
        private void AddLoggingFooter()
        {
            try
            {
                Tracer.Trace("AddLoggingFooter: Writing logging information ...");

                var logParentDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + (Helpers.IsMacintosh() ? Path.DirectorySeparatorChar.ToString() + "Roaming" : String.Empty);
                var lrPluginLogFilePath = Path.Combine(logParentDirectory, BezelMessages.FolderName, "Lightroompluginlogging.txt");
                Tracer.Trace($"AddLoggingFooter: {lrPluginLogFilePath} -> {Tracer.GetLogFileDirectory()}");

                if (File.Exists(lrPluginLogFilePath))
                {
                    File.Move(lrPluginLogFilePath, Path.Combine(Tracer.GetLogFileDirectory(), "Lightroom Logging " + Tracer.GetDateTime() + ".txt"));
                    Directory.Delete(Path.Combine(logParentDirectory, BezelMessages.FolderName));

                    Tracer.Trace("AddLoggingFooter: ... Plugin logging file moved");
                }
            }
            catch (Exception exception)
            {
                Tracer.Trace(exception, "AddLoggingFooter: Fail to move Lightroompluginlogging.txt file into zalbevan log directory");
            }
        }

        /// <summary>
        /// Keys are folder names inside the plugin assembly; values are target directories under
        /// the user directory. Install and uninstall both walk these three pairs.
        /// </summary>
        private Dictionary<String, String> GetPluginInstallDirectoryNames()
        {
            var userDirectory = LightroomHelpers.GetUserDirectory();
            return new Dictionary<String, String>
            {
                { this.GetLrPluginLibraryDirectory(), Path.Combine(userDirectory, "Library", "Application Support", "Adobe", "Lightroom") },
                { this.GetLrPluginFilesDirectory(), Path.Combine(userDirectory, "Documents", "Lightroom") },
                { this.GetLrPluginControlsDirectory(), Path.Combine(userDirectory, "Documents", "LrClassicLogs") },
            };
        }

        /// <summary>
        /// Removes the legacy file first. Then, for each pair, it creates the target directory when
        /// missing and extracts every embedded file under the source folder, keeping its relative
        /// path. The first exception stops the copy, leaves already extracted files in place and
        /// returns false.
        /// </summary>
        public override Boolean Install()
        {
            Tracer.Trace("Install: Installing plugin");

            // The legacy file is deleted where it exists.
            this.RemoveLegacyMaskingTextFile();

            try
            {
                foreach (var pair in this.GetPluginInstallDirectoryNames())
                {
                    var sourceDirectoryName = pair.Key; // eg:     PluginRoot/plugin/files

                    // the full target path
                    var fullPath = pair.Value;

                    Tracer.Trace("Install: Copying plugin source files from \"" + sourceDirectoryName + "\"");

                    // ensure the directory exists
                    if (!Directory.Exists(fullPath))
                    {
                        Tracer.Trace("Install: Creating directory \"" + fullPath + "\"");
                        Directory.CreateDirectory(fullPath);
                    }

                    // strip the source directory name from the file names
                    var root = sourceDirectoryName.Length + 1;

                    var files = this.Assembly.GetFilesInFolder(sourceDirectoryName);
                    foreach (var file in files)
                    {
                        // root is the source length plus one separator: for source "files" and
                        // entry "files/a/b.lua", root is 6, giving "a/b.lua".
                        var fileName = file.Substring(root);
                        var targetFile = Path.Combine(fullPath, fileName);
                        // On macOS, the file is not extracted when a "._" prefixed companion of
                        // its name already exists in the target directory.
                        if (Helpers.IsMacintosh() && File.Exists(Path.Combine(fullPath, $"._{fileName}")))
                        {
                            continue; // dotfiles
                        }

                        this.Assembly.ExtractFile(file, targetFile);
                    }

                    Tracer.Trace("Install: OK");
                }

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Trace("Install: Failed to install plugin source files", ex);
                return false;
            }
        }

        /// <summary>
        /// Uninstall and UninstallAdmin share Uninstall_Internal; only the trace text differs.
        /// </summary>
        public override Boolean Uninstall()
        {
            Tracer.Trace("Uninstall: Uninstalling Plugin");

            return this.Uninstall_Internal();
        }

        public override Boolean UninstallAdmin()
        {
            Tracer.Trace("UninstallAdmin: Uninstalling Plugin");

            return this.Uninstall_Internal();
        }

        /// <summary>
        /// Deletes the port files first, then the installed files. Any exception returns false and
        /// stops removal of the remaining pairs.
        /// </summary>
        private Boolean Uninstall_Internal()
        {
            Tracer.Trace("Uninstall_Internal: Let's try to clean up our files!");

            try
            {
                // Make sure we remove the port file if we're uninstalling
                LightroomConnection.DeletePortFiles();

                var availablePaths = this.GetPluginInstallDirectoryNames();
                this.RemoveFilesFromPluginFolder(availablePaths);
            }
            catch (Exception ex)
            {
                Tracer.Trace("Uninstall_Internal: Failed to uninstall files: ", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each value may be a file or a directory. A file is deleted outright, and a missing path
        /// is traced and skipped. For a directory, only the paths the assembly lists under the key
        /// are deleted.
        /// </summary>
        private void RemoveFilesFromPluginFolder(Dictionary<String, String> availablePaths)
        {
            foreach (var (sourceDirectoryName, extractedDirectoryName) in availablePaths)
            {
                Tracer.Trace($"Uninstall_Internal: Removing plugin source files example: {sourceDirectoryName}");
                if (File.Exists(extractedDirectoryName))
                {
                    File.Delete(extractedDirectoryName);
                    continue;
                }

                if (!Directory.Exists(extractedDirectoryName))
                {
                    Tracer.Trace($"Uninstall_Internal: \"{extractedDirectoryName}\" does not exist");
                    continue;
                }

                Tracer.Trace($"Uninstall_Internal: Trying to remove \"{extractedDirectoryName}\" ...");
                // Only the files that Install copies there are deleted, and each folder of theirs
                // that this leaves empty, so the user's own files stay.
                foreach (var file in this.Assembly.GetFilesInFolder(sourceDirectoryName))
                {
                    // Uses the same relative-path derivation as Install: the source folder name
                    // plus one separator is cut off.
                    var targetFile = Path.Combine(extractedDirectoryName, file.Substring(sourceDirectoryName.Length + 1));
                    if (File.Exists(targetFile))
                    {
                        File.Delete(targetFile);
                        var directory = Path.GetDirectoryName(targetFile);
                        // Only the direct parent of each deleted file is checked. The string
                        // comparison keeps the target directory itself even when it ends up empty.
                        if (directory != extractedDirectoryName && !Directory.EnumerateFileSystemEntries(directory).Any())
                        {
                            Directory.Delete(directory);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Points the generic removal at a single file path. RemoveFilesFromPluginFolder deletes
        /// the file if present and otherwise traces that it does not exist; the key appears only in
        /// the trace.
        /// </summary>
        private void RemoveLegacyMaskingTextFile()
        {
            var userDirectory = LightroomHelpers.GetUserDirectory();

            Dictionary<String, String> availablePaths = new Dictionary<String, String>()
            {
                 { this.GetLrPluginFilesDirectory(), Path.Combine(userDirectory, "Documents", "Lightroom", "Plugins", "Zalbevan.lrdevplugin", "Info.lua") },
            };

            this.RemoveFilesFromPluginFolder(availablePaths);
        }

        #endregion

        /// <summary>
        /// A second call does nothing, because of the null check and reset.
        /// </summary>
        private void DeleteRepeatPressSpeedTimer()
        {
            if (this.repeatPressSpeedTimer != null)
            {
                this.repeatPressSpeedTimer.Dispose();
                this.repeatPressSpeedTimer = null;
            }
        }

        #region PluginDynamicCommands

        public Boolean PhotoSelected { get => this.photoSelected; set => this.photoSelected = value; }

        public ConcurrentDictionary<String, Object> ActivePhotoAdjustmentsValues { get => this.activePhotoAdjustmentsValues; private set => this.activePhotoAdjustmentsValues = value; }

        /// <summary>
        /// Merges a JSON object of develop settings into the cache: existing keys are updated when
        /// the value differs, and new keys are added. TryUpdate succeeds only while the stored
        /// value still equals oldValue, so a concurrent write is kept over this one. Every key in
        /// the payload is reported through OnAdjustmentValueChanged, changed or not. A null
        /// deserialization result reports nothing.
        /// </summary>
        public void OnDevelopSettingsChanged(Object sender, String json)
        {
            var deserialized = JsonHelpers.DeserializeAnyObject<Dictionary<String, Object>>(json);
            if (deserialized == null)
            {
                return;
            }

            foreach (var setting in deserialized)
            {
                if (this.ActivePhotoAdjustmentsValues.TryGetValue(setting.Key, out var oldValue))
                {
                    if (!oldValue.Equals(setting.Value))
                    {
                        this.ActivePhotoAdjustmentsValues.TryUpdate(setting.Key, setting.Value, oldValue);
                    }
                }
                else
                {
                    this.ActivePhotoAdjustmentsValues.TryAdd(setting.Key, setting.Value);
                }

                this.OnAdjustmentValueChanged(setting.Key, null);
            }
        }

        /// <summary>
        /// Clears the cached values regardless of value sync, unlike OnDisconnected.
        /// </summary>
        public void OnPhotoDeselected(Object sender, EventArgs args)
        {
            this.PhotoSelected = false;
            this.ClearActivePhotoAdjustmentsValues();
        }

        /// <summary>
        /// Reports each key before emptying, so every key that had a value gets a change notice.
        /// </summary>
        private void ClearActivePhotoAdjustmentsValues()
        {
            foreach (var adjustment in this.ActivePhotoAdjustmentsValues)
            {
                this.OnAdjustmentValueChanged(adjustment.Key, null);
            }

            this.ActivePhotoAdjustmentsValues.Clear();
        }

        /// <summary>
        /// Only sets the flag; values arrive separately through OnDevelopSettingsChanged.
        /// </summary>
        public void OnNewPhotoSelected(Object sender, EventArgs args)
        {
            this.PhotoSelected = true;
        }

        protected override Boolean TryGetAdjustmentValue(String actionName, String actionParameter, out Double adjustmentValue, out String adjustmentValueString)
        {
            if (this.PhotoSelected
                && this.ActivePhotoAdjustmentsValues.TryGetValue(actionName, out var value))
            {
                adjustmentValue = Convert.ToDouble(value);
                adjustmentValueString = value.ToString();
                return true;
            }

            return base.TryGetAdjustmentValue(actionName, actionParameter, out adjustmentValue, out adjustmentValueString);
        }

        /// <summary>
        /// Toggled by EnableValueSync and DisableValueSync, and read by OnDisconnected.
        /// </summary>
        private Boolean ValueSyncEnabled { get => this.valueSyncEnabled; set => this.valueSyncEnabled = value; }

        #endregion

        #region Actions

        /// <summary>
        /// Exposes the controller inside the assembly. UpdateLocalizedMaskToolNames and the
        /// add-to-mask command also reach it through this property.
        /// </summary>
        internal LightroomController Controller
        {
            get { return this.lightroomController; }
        }

        #endregion
    }
}
