/*
 * Drives the connected host by turning each plugin action into a Lua script or keyword. Each is
 * sent through SendScript, SendCommand and SendAndExtractOutput to the base connection, either
 * without waiting or waiting for a trimmed text reply. Incoming messages enter through
 * OnMessageReceived, which updates ModuleName or DevelopToolName and raises the matching event.
 * Parameter lists, develop and export presets, the major version and the mask list are built or
 * fetched on first use and kept in fields until a clear or refresh call replaces them. OnConnected
 * seeds this shared state in a fixed order, and StartExportPresetsWatcher can reload the export
 * list when preset files change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Zalbevan.LightroomPlugin
{
    public partial class LightroomController : LightroomConnection
    {
        #region [Events]

        /// <summary>
        /// Raised after ModuleName has been replaced by a loccurentmodule message, so handlers that
        /// read ModuleName already see the new module.
        /// </summary>
        public event EventHandler<LightroomModuleChangedEventArgs> ModuleChanged;

        /// <summary>
        /// Raised after DevelopToolName has been replaced by a loctoolchanged message.
        /// </summary>
        public event EventHandler<LightroomDevelopToolChangedEventArgs> DevelopToolChanged;

        /// <summary>
        /// Raised for every incoming message whose lowercased name matches no case in
        /// OnMessageReceived, with the original name and parameter. It is also raised with the name
        /// EXPORTPRESETS after the export preset list has been reloaded from disk.
        /// </summary>
        public event EventHandler<LightroomEventEventArgs> EventRaised;

        /// <summary>
        /// Raised only by RefreshBitmap, which passes the action parameter and name with a null
        /// state, a zero value and a null last argument.
        /// </summary>
        public event EventHandler<ActionStateChangedEventArgs> ActionBitmapChanged;

        /// <summary>
        /// Carries the raw parameter text of a developsettingschanged message; nothing is parsed
        /// here.
        /// </summary>
        public event EventHandler<String> DevelopSettingsChanged;

        /// <summary>
        /// Raised with null event data for a loc_photodeselected message; NewPhotoSelected does the
        /// same for loc_newphotoselected.
        /// </summary>
        public event EventHandler PhotoDeselected;

        public event EventHandler NewPhotoSelected;

        /// <summary>
        /// Raised for exportpresetschanged messages. MaskToolSettingChanged is raised for
        /// flagfilterchanged and MaskToolSelected for colorgradingviewchanged, each passing the
        /// message parameter unchanged.
        /// </summary>
        internal event EventHandler<String> MaskSettingChanged;

        internal event EventHandler<String> MaskToolSettingChanged;

        internal event EventHandler<String> MaskToolSelected;

        #endregion

        #region [Fields]

        /// <summary>
        /// A writable copy of the invariant culture with a dot decimal separator, used for numbers
        /// written into and read from scripts so they don't follow the machine's regional settings.
        /// </summary>
        private CultureInfo cultureInvariant;

        /// <summary>
        /// Filled by the first GetTools call and returned from then on, so the localization engine
        /// given to any later call is not consulted.
        /// </summary>
        private PluginActionParameter[] toolNames;

        /// <summary>
        /// Same caching rule as toolNames, filled by GetColorGradings.
        /// </summary>
        private PluginActionParameter[] cachedColorGradings;

        private Double prefAdjustmentValueIncrement;

        /// <summary>
        /// Built once by GetCropAspectRatios and reused on later calls.
        /// </summary>
        private PluginActionParameter[] cropAspectRatios;

        /// <summary>
        /// Null means not loaded yet, which makes GetDevelopPresets load synchronously. An empty
        /// array marks a reply that couldn't be parsed and stays until ClearCache or
        /// ClearDevelopPresets.
        /// </summary>
        private PluginActionParameter[] loadedPresets;

        /// <summary>
        /// Maps a folder/name key to the preset UUID. ClearCache and ClearDevelopPresets set it to
        /// null, and ApplyDevelopPreset does nothing until PopulateDevelopPresetsCache assigns a
        /// new map.
        /// </summary>
        private Dictionary<String, String> developPresetsByUniqueName;

        /// <summary>
        /// Null until GetExportPresets loads it; replaced wholesale from the watcher's thread
        /// whenever a watched file event arrives.
        /// </summary>
        private PluginActionParameter[] loadedExportPresets;

        /// <summary>
        /// Created by StartExportPresetsWatcher only when the export preset folder exists, and null
        /// otherwise.
        /// </summary>
        private FileSystemWatcher watcher;

        /// <summary>
        /// Built once by GetFlagFilters and reused.
        /// </summary>
        private PluginActionParameter[] flagFilters;

        /// <summary>
        /// Zero means unknown. GetMajorVersion also returns zero on failure, so a failed lookup is
        /// not cached and MajorVersion asks again on the next read.
        /// </summary>
        private Int32 cachedMajorVersion;

        /// <summary>
        /// The last concrete colour mode chosen in SetColorMode. NONE never overwrites it, so
        /// ToggleColorMode can bring it back.
        /// </summary>
        private LightroomColorMode lrColorMode;

        /// <summary>
        /// Whether a colour mode is active: SetColorMode leaves it true for concrete modes and
        /// false for NONE.
        /// </summary>
        private Boolean useColorMode;

        /// <summary>
        /// The before/after view last requested inside develop; starts as Off.
        /// </summary>
        private BeforeAfterMode activeView;

        /// <summary>
        /// Set when a before/after toggle first had to switch into develop. The next toggle made
        /// while in develop only switches to develop again and clears it.
        /// </summary>
        private Boolean usingAltView;

        /// <summary>
        /// Maps a tool display name to the tool id string used by mask scripts. The constructor
        /// keys it by enum names, and UpdateLocalizedMaskToolNames rebuilds it with localized keys.
        /// </summary>
        private Dictionary<String, String> localizedMaskToolNames;

        /// <summary>
        /// Filled by GetQuickDevelopAdjustImageParameters on its first call; the next field is
        /// filled the same way by GetQuickDevelopAdjustWhiteBalance.
        /// </summary>
        private PluginActionParameter[] quickDevelopAdjustImageParameters;

        private PluginActionParameter[] quickDevelopAdjustWhiteBalance;

        /// <summary>
        /// Starts as Stars, the enum's zero value, and is changed only by ToggleRatingMode.
        /// </summary>
        private RatingMode ratingMode;

        #endregion

        #region [Public properties]

        /// <summary>
        /// Set in OnConnected from the reply text of GetVersion; empty if that send failed.
        /// </summary>
        public String Version { get; private set; }

        /// <summary>
        /// Set in OnConnected from the locale reply.
        /// </summary>
        public String UiLanguage { get; private set; }

        /// <summary>
        /// Set in OnConnected and on each loccurentmodule message. SwitchToModule does not change
        /// it, so it holds what the host last reported.
        /// </summary>
        public String ModuleName { get; private set; }

        /// <summary>
        /// Set in OnConnected through GetSelectedTool, which gives empty text outside develop, and
        /// on each loctoolchanged message.
        /// </summary>
        public String DevelopToolName { get; private set; }

        #endregion

        #region [Internal properties]

        /// <summary>
        /// Null until GetMasks(false) fetches the list; GetMasks(true) and the lookup helpers read
        /// whatever was stored last.
        /// </summary>
        internal List<Mask> Masks { get; set; }

        /// <summary>
        /// The id that GetCachedMask() and ActiveMaskPredicate compare against.
        /// </summary>
        internal String CachedMaskId { get; set; }

        /// <summary>
        /// The id that GetCachedMaskTool() looks up.
        /// </summary>
        internal String CachedMaskToolId { get; set; }

        internal MaskingMode CurrentMaskingMode { get; set; }

        #endregion

        #region [Constructor]

        public LightroomController()
        {
            this.prefAdjustmentValueIncrement = Double.NaN;
            this.developPresetsByUniqueName = new Dictionary<String, String>();

            this.lrColorMode = LightroomColorMode.GLOBAL;
            this.useColorMode = true;
            this.activeView = BeforeAfterMode.Off;

            // Keys here are the enum names, except RadialGradient, which uses its display name.
            // UpdateLocalizedMaskToolNames later replaces the whole map with localized keys.
            this.localizedMaskToolNames = new Dictionary<String, String>()
            {
                { MaskType.Gradient.ToString(), "linear_gradient" },
                { MaskType.Brush.ToString(), "brush" },
                { MaskType.RadialGradient.GetDisplayName(), "radial_gradient" },
                { MaskSubType.Luminance.ToString(), "luminance_range_mask" },
                { MaskSubType.Color.ToString(), "color_range_mask" },
                { MaskSubType.Subject.ToString(), "foreground_mask" },
                { MaskSubType.Sky.ToString(), "sky_mask" },
                { MaskSubType.Background.ToString(), "background_mask" },
                { MaskSubType.People.ToString(), "people_mask" },
                { MaskSubType.Objects.ToString(), "object_mask" }
            };

            // InvariantCulture itself is read-only and would throw if its number format were
            // changed, so a clone is edited instead.
            this.cultureInvariant = CultureInfo.InvariantCulture.Clone() as CultureInfo;
            this.cultureInvariant.NumberFormat.NumberDecimalSeparator = ".";
        }

        #endregion

        #region [Private methods]

        /// <summary>
        /// Signals that an action's image should be redrawn, e.g. RefreshBitmap("PickingModePanel",
        /// null) after a colour mode change.
        /// </summary>
        private void RefreshBitmap(String actionParameter, String actionName) =>
            this.ActionBitmapChanged?.Invoke(this, new ActionStateChangedEventArgs(null, actionParameter, actionName, 0, null));

        /// <summary>
        /// Formats with the dot culture, so 2.5 is written as 2.5 and not as 2,5 inside a script.
        /// </summary>
        private String DoubleToString(Double number) => number.ToString(this.cultureInvariant);

        private Double StringToDouble(String text)
        {
            // Signs, a decimal point and thousands separators are accepted, with the dot-separator
            // culture.
            if (!Double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, this.cultureInvariant, out var result))
            {
                return double.NaN;
            }

            return result;
        }

        /// <summary>
        /// Maps the clipping flag used by ChangeAdjustmentValue: false gives before-only and true
        /// gives before-after.
        /// </summary>
        private String BeforeAfterToString(Boolean value) => value == false ? "before-only" : "before-after";

        /// <summary>
        /// Called by the base connection once connected, and it waits on several replies in turn.
        /// ModuleName must be fetched before GetSelectedTool runs, because that method returns
        /// empty text unless ModuleName is develop. The develop preset cache is filled last, on
        /// this same thread.
        /// </summary>
        protected override void OnConnected()
        {
            // Logging on the host follows whether the local trace log file is enabled.
            this.SetLoggingMode(Tracer.IsLogFileEnabled() == true ? "on" : "off");
            this.Version = this.GetVersion();
            this.ShowBezel("Connected with Zalbevan", 2);
            this.UiLanguage = this.GetUiLanguage();
            this.ModuleName = this.GetCurrentModuleName();
            this.DevelopToolName = this.GetSelectedTool();
            // Resets the colour mode to GLOBAL without switching panels, which also sets
            // useColorMode and refreshes the PickingModePanel image.
            this.SetColorMode(LightroomColorMode.GLOBAL, false);
            this.PopulateDevelopPresetsCache();
        }

        /// <summary>
        /// The message name is lowercased before matching, so LOCcurentModule and loccurentmodule
        /// are handled alike, and the parameter is passed on unchanged. Each matched case returns,
        /// so EventRaised only sees names that match no case.
        /// </summary>
        protected override void OnMessageReceived(String name, String parameter)
        {
            switch (name.ToLower())
            {
                case "loccurentmodule":
                    // The property is updated before the event fires, so handlers read the new
                    // value.
                    this.ModuleName = parameter;
                    Tracer.Trace($"ModuleChanged to: {this.ModuleName}.");
                    this.ModuleChanged?.Invoke(this, new LightroomModuleChangedEventArgs(parameter));
                    return;

                case "loctoolchanged":
                    this.DevelopToolName = parameter;
                    Tracer.Trace($"DevelopToolChanged to: {this.DevelopToolName}.");
                    this.DevelopToolChanged?.Invoke(this, new LightroomDevelopToolChangedEventArgs(parameter));
                    return;

                case "developsettingschanged":
                    this.DevelopSettingsChanged?.Invoke(this, parameter);
                    return;

                case "exportpresetschanged":
                    this.MaskSettingChanged?.Invoke(this, parameter);
                    return;

                case "flagfilterchanged":
                    this.MaskToolSettingChanged?.Invoke(this, parameter);
                    return;

                case "colorgradingviewchanged":
                    this.MaskToolSelected?.Invoke(this, parameter);
                    return;

                case "loc_photodeselected":
                    this.PhotoDeselected?.Invoke(this, null);
                    return;

                case "loc_newphotoselected":
                    this.NewPhotoSelected?.Invoke(this, null);
                    return;
            }

            this.EventRaised?.Invoke(this, new LightroomEventEventArgs(name, parameter));
        }

        /// <summary>
        /// When waitForResult is true this returns the trimmed reply; otherwise it sends and
        /// returns empty text at once. Any exception is traced and turned into empty text, so
        /// callers see a failure the same way as an empty reply. The elapsed milliseconds are
        /// traced on success.
        /// </summary>
        private String SendAndExtractOutput(String command, Boolean waitForResult, Int32 millisecondsTimeout = 5000)
        {
            var start = DateTime.Now;
            try
            {
                string result = "";
                if (waitForResult)
                {
                    result = this.SendAndReceive(command, millisecondsTimeout).Trim();
                }
                else
                {
                    this.Send(command);
                }

                Tracer.Trace($"{(DateTime.Now - start).TotalMilliseconds}msec");
                return result;
            }
            catch (Exception ex)
            {
                Tracer.Trace("Something wrong happened!", ex);
                return "";
            }
        }

        /// <summary>
        /// Joins name and body with one space, e.g. locSCRIPT and return 1 give locSCRIPT return 1;
        /// nothing is escaped here.
        /// </summary>
        private String SendCommand(String name, String command, Boolean waitForResult, Int32 millisecondsTimeout = 5000)
        {
            var commandData = name + " " + command;
            return this.SendAndExtractOutput(commandData, waitForResult, millisecondsTimeout);
        }

        #endregion

        #region [Public methods]
        /// <summary>
        /// Sends without waiting by default and then returns empty text; pass waitForResult to get
        /// the trimmed reply. Trim also strips leading and trailing line breaks from multi-line
        /// verbatim scripts.
        /// </summary>
        public String SendScript(String script, Boolean waitForResult = false, Int32 millisecondsTimeout = 5000)
        {
            // Real line breaks become the two characters \n, since each line on the link is one
            // message.
            script = script.Trim().Replace("\n", @"\n");
            // Doubles the backslash-n sequences, so the two characters \n in the script become \\n
            // on the wire.
            script = script.Replace(@"\r\n", @"\\n").Replace(@"\n", @"\\n");
            // Traced example: a script made of a, a line break and b goes out as locSCRIPT a\\nb.
            return this.SendCommand("locSCRIPT", script, waitForResult, millisecondsTimeout);
        }

        /// <summary>
        /// Drops only the develop and export preset caches, leaving the tool, colour grading, crop,
        /// flag, quick develop and mask lists in place. Until develop presets are loaded again,
        /// ApplyDevelopPreset ignores every call.
        /// </summary>
        public void ClearCache()
        {
            this.loadedPresets = null;
            this.developPresetsByUniqueName?.Clear();
            this.developPresetsByUniqueName = null;
            this.loadedExportPresets = null;
        }

        /// <summary>
        /// Asks for the Process value of the target photo's develop settings and returns it as the
        /// tool name. Outside develop it returns empty text without contacting the host.
        /// </summary>
        public String GetSelectedTool()
        {
            var script = "return catalog.getTargetPhoto():getDevelopSettings().Process";
            if (this.ModuleName != "develop")
            {
                return "";
            }
            return this.SendScript(script, true);
        }

        #region [Colors grading support]

        /// <summary>
        /// Builds eight parameters whose display names and groups come from the localization
        /// engine, then caches them, so a later language change does not reach this list.
        /// </summary>
        public PluginActionParameter[] GetTools(LocalizationEngine localizationEngine)
        {
            if (this.toolNames != null)
            {
                return this.toolNames;
            }

            var localeTones = new List<PluginActionParameter>()
            {
                new PluginActionParameter("global", localizationEngine.GetString("ImproveImageParameterGlobal"), localizationEngine.GetString("LrMonitorParameterPresent")),
                new PluginActionParameter("shadows", localizationEngine.GetString("ImproveImageParameterShadow"), localizationEngine.GetString("ImproveImageParameterShadow")),
                new PluginActionParameter("midtones", localizationEngine.GetString("ImproveImageParameterMidtone"), localizationEngine.GetString("ImproveImageParameterMidtone")),
                new PluginActionParameter("highlights", localizationEngine.GetString("ImproveImageParameterHighlight"), localizationEngine.GetString("ImproveImageParameterHighlight")),
                new PluginActionParameter("blend", localizationEngine.GetString("lrc_ParameterBlend"), localizationEngine.GetString("lrc_ParameterBlend")),
                new PluginActionParameter("balance", localizationEngine.GetString("lrc_ParameterBalance"), localizationEngine.GetString("lrc_ParameterBlend")),
                new PluginActionParameter("InvertSelectedColors", localizationEngine.GetString("PickerWhiteBalanceParameterInvert"), localizationEngine.GetString("lrc_ParameterBlend")),
                new PluginActionParameter("resetMode", localizationEngine.GetString("LrcResetColorModeLabel"), localizationEngine.GetString("lrc_ParameterBlend"))
            };

            return this.toolNames = localeTones.ToArray();
        }

        /// <summary>
        /// Five colour grading parameters in one localized group, cached after the first call as in
        /// GetTools.
        /// </summary>
        public PluginActionParameter[] GetColorGradings(LocalizationEngine localizationEngine)
        {
            if (this.cachedColorGradings != null)
            {
                return this.cachedColorGradings;
            }

            var colorGradings = new List<PluginActionParameter>();

            void AddColorGradingParameter(String name, String label) =>
                colorGradings.Add(new PluginActionParameter(name, localizationEngine.GetString(label), localizationEngine.GetString("LrModulePreferencesColorGrading")));

            AddColorGradingParameter("amountMidtoneMix", "LrcLabelColorGradingAmount");
            AddColorGradingParameter("balance", "lrc_ParameterBalance");
            AddColorGradingParameter("blend", "lrc_ParameterBlend");
            AddColorGradingParameter("hue", "LrcModuleColorGradingAdjustColorHueLabel");
            AddColorGradingParameter("saturation", "LrcModuleColorGradingAdjustColorSaturationLabel");

            return this.cachedColorGradings = colorGradings.ToArray();
        }

        #endregion

        #region [Copy-Paste support]

        /// <summary>
        /// copyAll picks the .All or the .Selected member in the script.
        /// </summary>
        public void CopyDevelopSettings(Boolean copyAll = false)
           => this.SendScript(
                "catalog:getTargetPhoto():getDevelopSettings()" + (copyAll == true ? ".All" : ".Selected") + ".Process = a");

        /// <summary>
        /// pasteAll chooses which expression is assigned to the target photo's developSettings.
        /// Both forms then call setToCurrentProcessVersion on the target photo's settings.
        /// </summary>
        public void PasteDevelopSettings(Boolean pasteAll = false)
           => this.SendScript(
                "catalog:getTargetPhoto().developSettings="
                + (pasteAll == true ? "catalog:getTargetPhoto():getDevelopSettings()" : "paste.getAffectedSettings(a,\"Process\")")
                + ";catalog:getTargetPhoto():getDevelopSettings():setToCurrentProcessVersion()");

        /// <summary>
        /// The bare keyword passes through SendScript unchanged apart from trimming.
        /// </summary>
        public void TogglePerspectiveUpright()
        {
            var script = "ToggleUpright";
            this.SendScript(script);
        }

        /// <summary>
        /// SendScript turns the line breaks of the script text into escaped ones.
        /// </summary>
        public void CyclePerspectiveUpright()
        {
            var script = @"local upOption='auto'
                          if cu.isCatalogPhoto(p) then
                              p:setRawMetadata('PerspectiveUpright',upOption)
                              ca:setPropertyForPlugin(_PLUGIN,'DevUpOption',upOption)
                          else
                              local d=p:getDevelopSettings()
                              if type(d)~='nil' and d.PerspectiveUpright~='off' then
                                  upOption=upOption str.to(d.PerspectiveUpright==upOption and 'none' or upOption)
                                  ca:setPropertyForPlugin(_PLUGIN,'DevUpOption',upOption)
                              end
                          end;";
            this.SendScript(script);
        }

        public void ToggleLensProfileCorrections()
        {
            // Any nonzero LensProfileEnable is treated as on and set to 0; only 0 becomes 1.
            var script = @"local d = catalog:getTargetPhoto():getDevelopSettings()
                            if  d.LensProfileEnable ~= 0 then
                                d.LensProfileEnable = 0
                            else
                                d.LensProfileEnable = 1
                            end";
            this.SendScript(script);
        }

        public void ToggleSplitToning()
        {
            // The same toggle as ToggleLensProfileCorrections, applied to EnableSplitToning.
            var script = @"local d = catalog:getTargetPhoto():getDevelopSettings()
                            if  d.EnableSplitToning ~= 0 then
                                d.EnableSplitToning = 0
                            else
                                d.EnableSplitToning = 1
                            end";
            this.SendScript(script);
        }

        /// <summary>
        /// The view name is placed in single quotes, so 3way becomes ColorGradingView='3way'.
        /// </summary>
        public void SetColorGradingView(String colorGradingView)
        {
            var script = "catalog:getTargetPhoto():getDevelopSettings().ColorGradingView='" + colorGradingView + "'";
            this.SendScript(script);
        }

        /// <summary>
        /// The same assignment as SetColorGradingView, but the settings object is first stored in
        /// d.
        /// </summary>
        public void SetColorGradingViewOnAdjustment(String colorGradingView)
        {
            var script = "d=catalog:getTargetPhoto():getDevelopSettings() d.ColorGradingView='" + colorGradingView + "'";
            this.SendScript(script);
        }

        private Double RetrieveChangeIncrement(String adjustment)
        {
            if (Double.IsNaN(this.prefAdjustmentValueIncrement))
            {
                var script =
                    " local a='" + adjustment + "' local preset=catalog:getTargetPhoto():getDevelopPresetList()[1][a] catalog:getTargetPhoto():getDevelopSettings()[a]='preset'";

                var values = this.SendScript(script, waitForResult: true).Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (values.Length != 2)
                {
                    throw new Exception("Error in RetrieveChangeIncrement()");
                }
                this.prefAdjustmentValueIncrement = (Math.Log(this.StringToDouble(values[1])) - Math.Log(this.StringToDouble(values[0]))) / Math.Log(2);
            }
            return this.prefAdjustmentValueIncrement;
        }

        /// <summary>
        /// Gives the size of one step: the three Exposure variants get 4, ExposureLegacy 25 and
        /// every other name 100. Matching is exact and case-sensitive, so _Exposure from
        /// ChangeLocalizedAdjustmentValue falls through to 100.
        /// </summary>
        private Double GetMaximumDeltaBlock(String adjustment)
        {
            if (adjustment == "Exposure")
            {
                return 4;
            }
            if (adjustment == "ExposurePC")
            {
                return 4;
            }
            if (adjustment == "ExposurePS")
            {
                return 4;
            }
            if (adjustment == "ExposureLegacy")
            {
                return 25;
            }
            return 100;
        }

        /// <summary>
        /// Waits for the reply and returns it as text, or empty text if the send fails.
        /// </summary>
        public String GetValue(String adjustmentName)
        => this.SendScript("a = catalog:getTargetPhoto():getDevelopSettings()." + adjustmentName
                                , waitForResult: true);

        /// <summary>
        /// Writes the step block times delta into a keyword command. Traced: Exposure with delta 1
        /// and clipping off gives diff 4 and sends set.Exposure to 4 before-only, while Contrast
        /// with delta -2 gives -200. Only Temperature uses the mov prefix instead of set.
        /// </summary>
        public void ChangeAdjustmentValue(String adjustment, Int32 delta, Boolean clippingOn = false)
        {
            var diff = this.GetMaximumDeltaBlock(adjustment) * delta;
            var moveHandle = "set";

            if (adjustment == "Temperature")
            {
                moveHandle = "mov";
            }

            var script = $"{moveHandle}.{adjustment} to {this.DoubleToString(diff)} {this.BeforeAfterToString(clippingOn)} ";

            this.SendScript(script);
        }

        /// <summary>
        /// Switches the colour grading view to 2way first, then assigns block times delta to
        /// d.adjustment. A name such as hue is not in GetMaximumDeltaBlock's list, so delta 3
        /// writes 300.
        /// </summary>
        public void ChangeColorGradingHueAdjustmentValue(String adjustment, Int32 delta)
        {
            var diff = this.GetMaximumDeltaBlock(adjustment) * delta;

            var script = $" catalog:getTargetPhoto():getDevelopSettings().ColorGradingView='2way';"
                        + $" d.{adjustment}={this.DoubleToString(diff)}; ";

            this.SendScript(script);
        }

        /// <summary>
        /// Writes block times delta straight into the named member of the target photo's settings,
        /// formatted by DoubleToString.
        /// </summary>
        public void ChangeColorGradingAdjustmentValue(String adjustment, Int32 delta)
        {
            var diff = this.GetMaximumDeltaBlock(adjustment) * delta;
            var script = $" catalog:getTargetPhoto():getDevelopSettings().{adjustment}={this.DoubleToString(diff)}; ";

            this.SendScript(script);
        }

        /// <summary>
        /// EnableSplitToning is set to 0 before block times delta is written into d.adjustment.
        /// </summary>
        public void ChangeSplitToningLegacyAdjustmentValue(String adjustment, Int32 delta)
        {
            var diff = this.GetMaximumDeltaBlock(adjustment) * delta;

            // When making changes with Split Toning use legacy
            var script = $"catalog:getTargetPhoto():getDevelopSettings().EnableSplitToning=0" +
                         $" d.{adjustment}={this.DoubleToString(diff)} ";

            this.SendScript(script);
        }

        /// <summary>
        /// Copies the named value from the first entry of the photo's develop preset list back into
        /// its settings; the name goes in single quotes.
        /// </summary>
        public void ResetAdjustmentValue(String adjustment)
        {
            var script = "local a='" + adjustment + "' catalog:getTargetPhoto():getDevelopSettings()[a]=catalog:getTargetPhoto():getDevelopPresetList()[1][a]";

            this.SendScript(script);
        }

        /// <summary>
        /// Applies the first entry of the develop preset list as a whole.
        /// </summary>
        public void ResetAllAdjustments()
        {
            var script = "p=catalog:getTargetPhoto();p:setDevelopSettings(p:getDevelopPresetList()[1])";
            this.SendScript(script);
        }
        #endregion

        #region [Crop-Stamp support]

        /// <summary>
        /// An entry's display name is its own name with dots turned into underscores, unless a
        /// display name is given. No name here contains a dot, so only the FivePafra entry differs.
        /// The list is cached after the first call.
        /// </summary>
        public PluginActionParameter[] GetCropAspectRatios()
        {
            if (this.cropAspectRatios != null)
            {
                return this.cropAspectRatios;
            }

            var aspectRatios = new List<PluginActionParameter>();

            void AddNameParameter(String name, String prettyName = null)
            {
                prettyName = String.IsNullOrEmpty(prettyName) ? name.Replace(".", "_") : prettyName;
                aspectRatios.Add(new PluginActionParameter(name, prettyName ?? "", "LrMonitorImageProcessingCustomAspectRatio"));
            }

            AddNameParameter("original");
            AddNameParameter("lrcBtnGridRatioOneByOne");
            AddNameParameter("lrcBtnGridRatioFourBySix");
            AddNameParameter("lrcBtnGridRatioFiveBySeven");
            AddNameParameter("lrcBtnGridRatioEightByTen");
            AddNameParameter("lrcBtnGridRatioSixteenByNine");
            AddNameParameter("lrcBtnGridRatioSevenBySix");
            AddNameParameter("lrcBtnGridRatioFive_FourPafra", "LrBtnGridRatioFive_Four");
            AddNameParameter("lrcBtnGridRatioFiveByFour");
            AddNameParameter("lrcBtnGridCustomAspectRatio");

            return this.cropAspectRatios = aspectRatios.ToArray();
        }

        /// <summary>
        /// Worked example: left 0.1, right 0.5, top 0.2 and bottom 0.8 give half sizes 0.2 and 0.3,
        /// so the crop becomes 0.3 to 0.7 across and 0.2 to 0.8 down.
        /// </summary>
        public void ResetCrop()
        {
            // The crop keeps its measured size and is centred on the frame.
            var script = "a =catalog:getTargetPhoto():getDevelopSettings()" +
                           "local width=a.CropRight-a.CropLeft local height=a.CropBottom-a.CropTop " +
                           "width=width/2 height=height/2 " +
                           "a.CropLeft=0.5-width a.CropRight=0.5+width " +
                           "a.CropTop=0.5-height a.CropBottom=0.5+height";
            this.SendScript(script);
        }

        /// <summary>
        /// diff scales step before it is added to the angle: diff -2 with step 0.5 sends
        /// a.CropAngle = a.CropAngle + -1.
        /// </summary>
        public void RotateCropArea(Int32 diff, Double step)
        {
            step = step * diff;

            var script = "a=catalog:getTargetPhoto():getDevelopSettings() a.CropAngle = a.CropAngle + " + this.DoubleToString(step);
            this.SendScript(script);
        }

        /// <summary>
        /// Resizes by diff times the shorter side (hzo): width 0.4 and height 0.5 with diff 1 give
        /// hzo 0.4. A positive hzo pushes the edges outward, clamping each at 0 or 1 and folding
        /// the clipped amount into shift terms. A negative one shrinks by its absolute value,
        /// taking from the horizontal edges first and passing any remaining distance to the
        /// vertical ones.
        /// </summary>
        public void ChangeCropAreaSize(Int32 diff)
        {
            var script =
                $"local d=catalog:getTargetPhoto():getDevelopSettings() local width=d.CropRight-d.CropLeft local height=d.CropBottom-d.CropTop local hzo={diff} local ofx=0.5-d.CropLeft" +
                $" if width < height then by='w' hzo=hzo*width" +
                $" else by='h' hzo=hzo*height;" +
                $" end" +
                $" if (hzo > 0) then argleft = d.CropLeft-hzo local argum = argleft if argleft < 0 then argum = 0 end" +
                $" local xcol = d.CropRight + hzo if xcol > 1 then f = (xcol - 1)  xcol = 1 else f = 0 end" +
                $" local moveRight = argum+f-d.CropLeft local argdown = d.CropTop-hzo if argdown < 0 then argdown = 0 end d.CropLeft = argleft - moveRight xcol = xcol - moveRight" +
                $" local ycol = d.CropBottom + hzo if ycol > 1 then xfer = (ycol - 1)  ycol = 1 else xfer = 0 end d.CropRight = xcol" +
                $" local moveDown = argdown+xfer-d.CropTop d.CropTop = argdown - moveDown ycol = ycol - moveDown d.CropBottom = ycol" +
                $" else local dist = math.abs(hzo)" +
                $" local moveleft = ofx-d.CropLeft local moving = math.abs(moveleft)" +
                $" if moving < dist then d.CropLeft = -moveleft d.CropRight = d.CropRight + moveleft dist = dist - moving else d.CropLeft = d.CropLeft - dist d.CropRight = d.CropRight + dist dist = 0 end" +
                $" moveleft = d.CropRight-(1-ofx) moving = moveleft" +
                $"  local o = 1-d.CropRight if dist >= o then" +
                $"  d.CropRight = 1 + moveleft dist = dist - o else d.CropLeft = d.CropLeft - dist d.CropRight = d.CropRight - dist dist = 0" +
                $"  end  end" +
                $"  if dist > 0 then local ofy = d.CropBottom - 0.5" +
                $"  local movetop = d.CropTop-(1 - ofy)" +
                $"  local moving = movetop" +
                $"  if moving < dist then" +
                $"  d.CropTop = 1 - movetop" +
                $"  d.CropBottom = d.CropBottom + movetop" +
                $"  dist = dist - moving" +
                $"  else" +
                $"  d.CropTop = d.CropTop - dist" +
                $"  d.CropBottom = d.CropBottom + dist" +
                $"  dist = 0" +
                $"  end" +
                $"  local movedown = d.CropBottom - ofy" +
                $"  moving = movedown" +
                $"  if moving < dist then" +
                $"  d.CropBottom = 1 + movedown" +
                $"  else" +
                $"  d.CropTop = d.CropTop - dist" +
                $"  d.CropBottom = d.CropBottom - dist" +
                $"  end end";

            this.SendScript(script);
        }

        /// <summary>
        /// Turns cropping off by setting HasCrop to false; the crop edges themselves are left as
        /// they are.
        /// </summary>
        public void ResetCropAreaSize()
        {
            var script = "local d = catalog:getTargetPhoto():getDevelopSettings() d.HasCrop = false";
            this.SendScript(script);
        }

        /// <summary>
        /// Enables cropping and resets the edges to the full frame, 0 to 1, before the ratio is
        /// set. The ratio is formatted with a dot, so 1.5 stays 1.5.
        /// </summary>
        public void SetCropAspectRatio(Double cropAspectRatio)
        {
            var script = "d = catalog:getTargetPhoto():getDevelopSettings() d.HasCrop = true " +
                    "d.CropLeft = 0 d.CropRight = 1 d.CropTop = 0 d.CropBottom = 1 " +
                    "p:setCropAspectRatio(" + this.DoubleToString(cropAspectRatio) + ")";
            this.SendScript(script);
        }

        #endregion

        #region [Develop presets]

        /// <summary>
        /// The map is only cleared when presets had been loaded, yet a reload always starts on a
        /// long-running task. Until it finishes, a GetDevelopPresets call sees null and loads on
        /// its own thread as well.
        /// </summary>
        public void ClearDevelopPresets()
        {
            if (this.loadedPresets != null)
            {
                this.loadedPresets = null;
                this.developPresetsByUniqueName?.Clear();
                this.developPresetsByUniqueName = null;
            }

            Helpers.StartNewTask(this.PopulateDevelopPresetsCache, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Loads synchronously on first use and on any call after the cache was cleared.
        /// </summary>
        public PluginActionParameter[] GetDevelopPresets()
        {
            if (this.loadedPresets == null)
            {
                this.PopulateDevelopPresetsCache();
            }
            return this.loadedPresets;
        }

        /// <summary>
        /// Asks the host for every preset in every preset folder as a JSON array of FolderName,
        /// Name and UUID, waiting up to the default 5 seconds. The map is stored before the array,
        /// and the traced count includes skipped duplicates.
        /// </summary>
        private void PopulateDevelopPresetsCache()
        {
            var answer = this.SendScript(
                "local x = LrApplication.developPresetFolders()" +
                "local ret = {}" +
                "for i,v in pairs(x) do local y = v:getDevelopPresets() for j,w in pairs(y) do ret[#ret+1] = {FolderName=tostring(v:getName()), Name=tostring(w:getName()), UUID=tostring(w:getUuid())} end end " +
                "return (require 'json-Json-encode')(ret)"
              , waitForResult: true);

            Tracer.Trace("GetDevelopPresets: answer: " + answer);

            // On a reply that is unparsable or null, the array becomes empty and the old map,
            // possibly null, is kept.
            if (!JsonHelpers.TryDeserializeAnyObject(answer, out List<FolderEntry> parsedPresets) || parsedPresets == null)
            {
                this.loadedPresets = Array.Empty<PluginActionParameter>();
                return;
            }

            var localPresets = new List<PluginActionParameter>();
            var presetUuidsByKey = new Dictionary<String, String>();
            foreach (var preset in parsedPresets)
            {
                // A repeated folder/name pair keeps the first UUID seen, so two Warm presets in
                // Portraits yield one entry.
                if (presetUuidsByKey.ContainsKey(this.GetPresetKey(preset)))
                {
                    continue;
                }

                presetUuidsByKey.Add(this.GetPresetKey(preset), preset.Uuid);
                localPresets.Add(this.CreatePresetParameter(preset));
            }

            Tracer.Trace($"{parsedPresets.Count} presets returned.");
            this.developPresetsByUniqueName = presetUuidsByKey;
            this.loadedPresets = localPresets.ToArray();
        }

        /// <summary>
        /// Portraits and Warm give the key Portraits/Warm, the display text Warm and the group
        /// LrDevelopPresets-Portraits.
        /// </summary>
        internal PluginActionParameter CreatePresetParameter(FolderEntry preset)
        {
            var key = this.GetPresetKey(preset);
            var groupName = this.GetPresetValue(preset);
            return new PluginActionParameter(key, preset.Name, groupName);
        }

        internal String GetPresetValue(FolderEntry preset) => this.PrefixPresetValue(preset.FolderName);

        internal String PrefixPresetValue(String folderName) => "LrDevelopPresets-" + folderName;

        internal String GetPresetKey(FolderEntry preset) => this.MakePresetKey(preset.FolderName, preset.Name);

        internal String MakePresetKey(String presetFolderName, String presetName) => presetFolderName + "/" + presetName;

        /// <summary>
        /// parameterValue must be a folder/name key as built by MakePresetKey; its UUID is appended
        /// after the LrDevelopPresets- prefix inside the script.
        /// </summary>
        public void ApplyDevelopPreset(String parameterValue)
        {
            if (this.developPresetsByUniqueName == null)
            {
                // Actions sending a parameter value should only be available after the parameters have been fully loaded.
                Tracer.Trace("THIS SHOULD NEVER HAPPEN - ApplyDevelopPreset called but plugin still loading parameters.");
                return;
            }

            // An unknown key is traced and nothing is sent.
            if (!this.developPresetsByUniqueName.TryGetValue(parameterValue, out var preset))
            {
                Tracer.Trace("ERROR: key not found: " + parameterValue);
                return;
            }
            this.SendScript("catalog:getTargetPhoto():applyDevelopPreset((LrApplication.developPresetFolders() or {})['LrDevelopPresets-'..'" + preset + "'])");
        }
        #endregion [Develop Presets]

        #region [ExportPreset support]
        /// <summary>
        /// Joins the user directory with the fixed relative export presets path.
        /// </summary>
        private static String GetUserLightroomExportPresetsFolder() => System.IO.Path.Combine(LightroomHelpers.GetUserDirectory(), @"Export Presets\Lightroom Export Presets");

        /// <summary>
        /// Runs on the watcher's thread for each create, rename or delete. The whole list is
        /// reloaded from disk rather than patched, and exceptions are traced so none leave the
        /// handler.
        /// </summary>
        private void OnExportPresetsWatcherEvent(Object source, FileSystemEventArgs e)
        {
            try
            {
                this.loadedExportPresets = LoadExportPresets();
                this.EventRaised?.Invoke(this, new LightroomEventEventArgs("EXPORTPRESETS", String.Empty));
            }
            catch (Exception ex)
            {
                Tracer.Trace("Exception occured while handling file watched event", ex);
            }
        }

        /// <summary>
        /// On any watcher error, such as a buffer overflow, the current watcher is stopped and a
        /// new one is created.
        /// </summary>
        private void OnExportPresetsWatcherError(Object sender, ErrorEventArgs e)
        {
            Tracer.Trace("Export presets File System Watcher error", e.GetException());

            this.StopExportPresetsWatcher();
            this.StartExportPresetsWatcher();
        }

        /// <summary>
        /// Watches *.lrtemplate files in the folder and its subfolders, but only if the folder
        /// exists; otherwise no watcher is made. Only created, renamed and deleted files trigger a
        /// reload. Setup errors are traced and not rethrown.
        /// </summary>
        internal void StartExportPresetsWatcher()
        {
            try
            {
                var userLightroomExportPresetsFolder = GetUserLightroomExportPresetsFolder();
                if (Directory.Exists(userLightroomExportPresetsFolder))
                {
                    this.watcher = new FileSystemWatcher();
                    this.watcher.Path = userLightroomExportPresetsFolder;
                    this.watcher.IncludeSubdirectories = true;
                    this.watcher.Filter = "*.lrtemplate";
                    this.watcher.NotifyFilter = NotifyFilters.LastAccess
                                               | NotifyFilters.LastWrite
                                               | NotifyFilters.FileName
                                               | NotifyFilters.DirectoryName;

                    this.watcher.Created += this.OnExportPresetsWatcherEvent;
                    this.watcher.Renamed += this.OnExportPresetsWatcherEvent;
                    this.watcher.Deleted += this.OnExportPresetsWatcherEvent;
                    this.watcher.Error += this.OnExportPresetsWatcherError;
                    // The buffer size is in bytes and limits how many events can queue before the
                    // Error handler runs.
                    this.watcher.InternalBufferSize = 8192;
                    this.watcher.EnableRaisingEvents = true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Trace(ex, "ERROR in RefreshExportPresetsWatcher");
            }
        }

        public void StopExportPresetsWatcher()
        {
            // Handlers are only detached while a watcher exists with events enabled, and then the
            // watcher stops watching.
            if (this.watcher?.EnableRaisingEvents == true)
            {
                this.watcher.EnableRaisingEvents = false;
                this.watcher.Created -= this.OnExportPresetsWatcherEvent;
                this.watcher.Renamed -= this.OnExportPresetsWatcherEvent;
                this.watcher.Deleted -= this.OnExportPresetsWatcherEvent;
                this.watcher.Error -= this.OnExportPresetsWatcherError;
            }
        }

        /// <summary>
        /// Loads on the first call; after that the watcher handler keeps the field current.
        /// </summary>
        public PluginActionParameter[] GetExportPresets()
        {
            this.loadedExportPresets = this.loadedExportPresets ?? LoadExportPresets();
            return this.loadedExportPresets;
        }

        /// <summary>
        /// Walks the export preset folder depth-first, and a missing folder gives an empty array. A
        /// file is kept only if its text matches the format pattern; unreadable or non-matching
        /// files are traced and skipped.
        /// </summary>
        private static PluginActionParameter[] LoadExportPresets()
        {
            var presets = new List<PluginActionParameter>();
            var path = GetUserLightroomExportPresetsFolder();
            // The extra 1 skips the separator after the folder, so keys come out as relative paths
            // such as User Presets\Web.lrtemplate.
            var prefixLength = path.Length + 1;
            RecursiveParameterEvaluation(new DirectoryInfo(path));

            return presets.ToArray();

            void RecursiveParameterEvaluation(DirectoryInfo currentDirectoryInfo)
            {
                if (!currentDirectoryInfo.Exists)
                {
                    return;
                }
                // GetFiles has no filter, so every file in the folder is read and the pattern
                // alone decides.
                var files = currentDirectoryInfo.GetFiles();
                for (var n = 0; n < files.Length; ++n)
                {
                    var currentFileInfo = files[n];
                    try
                    {
                        var preset = File.ReadAllText(currentFileInfo.FullName);
                        // Only files whose text matches this multiline pattern are listed.
                        if (!Regex.IsMatch(preset, @"^s*?s*?[a-zA-Z]get Stringm*?r+?m*?agic = *?\d+?,?\n?.+?\Wformat = *?'.{4}", RegexOptions.Multiline))
                        {
                            Tracer.Trace("EXPORT Preset: AVOIDING FILE -=> Format is wrong. " + currentFileInfo.Name);
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.Warning("Exception occured while checking format of lrtemplate file. Continue.", ex);
                        continue;
                    }

                    // The key is the path relative to the preset folder, the display name is the
                    // file name without extension, and the group is LOCTemplates- plus the
                    // folder's name. Web.lrtemplate in User Presets gives Web and
                    // LOCTemplates-User Presets.
                    var exportPreset = new PluginActionParameter(
                                         currentFileInfo.FullName.Substring(prefixLength)
                                         , Path.GetFileNameWithoutExtension(currentFileInfo.Name)
                                         , "LOCTemplates-" + currentDirectoryInfo.Name);

                    presets.Add(exportPreset);
                }

                // Subfolders are visited after this folder's files, so a folder's presets come
                // before those of its children.
                var dirs = currentDirectoryInfo.GetDirectories();
                for (var n = 0; n < dirs.Length; ++n)
                {
                    RecursiveParameterEvaluation(dirs[n]);
                }
            }
        }

        public void ApplyExportPreset(String presetFilePath)
        {
            // Both slash kinds become the platform separator before joining with the preset
            // folder, so keys written with either separator resolve to the same file.
            presetFilePath = presetFilePath.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            presetFilePath = Path.Combine(GetUserLightroomExportPresetsFolder(), presetFilePath);
            if (!File.Exists(presetFilePath))
            {
                Tracer.Warning($"ExportPresets key not found '{presetFilePath}'");
                return;
            }

            var presetName = Path.GetFileNameWithoutExtension(presetFilePath);

            var match = Regex.Match(File.ReadAllText(presetFilePath), @"^\s*?(s*?[a-zA-Z]get String\.?^ *?\n?.+?\Wluztreteso|^s*?s*?[a-zA-Z]get Stringm*?r+?m*?agic = *?\d+?,?\n?.+?\Wformat = *?'.{4})", RegexOptions.Multiline);
            // A file that does not match the pattern is traced and nothing is sent.
            if (!match.Success || match.Groups.Count < 1)
            {
                Tracer.Warning($"<EXPORT PRESET - INVALID FORMAT> Unexpected formatting of lrtemplate file {presetFilePath}");
                return;
            }

            // Group 1 spans the whole alternation. Its text becomes the first of three values
            // passed to the export script, along with the full path and the file name.
            var path = match.Groups[1].Value;
            // The captured text, the full file path and the file name go into single-quoted script
            // strings, with their backslashes and quotes escaped.
            String Quoted(String text) => text.Replace(@"\", @"\\").Replace("'", @"\'");
            // Doubled braces in these interpolated strings become single Lua table braces, and
            // each \n is a real line break that SendScript escapes before sending. The script is
            // sent without waiting for a reply.
            var script = $" a = require 'ExportTask';" +
                         $" b=_PLUGIN;" +
                         $" c = catalog:getTargetPhoto();" +
                         $" d = {{ {{ '{Quoted(path)}','{Quoted(presetFilePath)}','{Quoted(presetName)}'}} }};" +
                         $" a.processRenderedPhotos   " +
                         $"(nil ,{{exportSettings ={{LR_export_destinationType = 'custom', " +
                         $"LR_export_firstExport = true,\n LR_export_useSubfolder = false,\n LR_extensionCase = 'current',\n LR_initialSequenceNumber = 0,\n LR_metadata_keywordOptions = 'lightroomHierarchical',\n LR_reimportExportedPhoto = false,\n LR_removeLocationMetadata = false,\n LR_renamingTokensOn = true,\n LR_selectedTextFontName = 'Minion Pro',\n LR_selectedTextFontSize = 26,\n LR_size_doConstrain = false,\n LR_size_doNotEnlarge = true,\n LR_size_resizeType = 'pixels',\n LR_size_resolution = 200,\n LR_size_resolutionUnits = 'inch',\n LR_size_units = 'pixels',\n LR_textStyle = 'color',\n LR_textStyle_shadow = 'simple',\n LR_tokenCustomString = '',\n LR_tokens = '{{LR_tokens_yearMonthDay}}_{{LR_tokens_sequence}}',\n LR_truncateFilenamesPreset = 40}}," +
                         $"collectionInfo ={{isSmartCollection = false,\n name = 'Collection 1'}}," +
                         $"exportContext ={{pluginManagerReloadAll = false,\n pluginManagerReloadDevSuite = false,\n pluginManagerReloadFiltered = false,\n publishName = 'Collection 1'}}," +
                         $"exportFilters ={{{{filterSettings ={{}},\n" +
                         $"        id = 'com.adobe.DuplicateCatalog',\n" +
                         $"        localized_title = 'Duplicate Catalog',\n" +
                         $"        shortcut_key = 'shift_D'}},\n" +
                         $"      {{filterSettings ={{LR_filterBelow_enabled = true,\n" +
                         $"          LR_filterBelow_rating = 5,\n" +
                         $"          LR_filterMissingMetadata_enabled = false,\n" +
                         $"          LR_filterNoMissingMetadata_Country = false,\n" +
                         $"          LR_filterNoMissingMetadata_enabled = false,\n" +
                         $"          LR_filterNoMissingMetadata_Keywords = false,\n" +
                         $"          LR_filterNoMissingMetadata_LDescription = false,\n" +
                         $"          LR_filterNoMissingMetadata_state = false,\n" +
                         $"          LR_filterNoMissingMetadata_Title = false,\n" +
                         $"          LR_filterUncommented_enabled = false,\n" +
                         $"          LR_filterUnretouched_enabled = false,\n" +
                         $"          LR_filterUntouchedDNG_enabled = false,\n" +
                         $"          LR_filterVideos_enabled = false}},\n" +
                         $"        id = 'com.adobe.four-stars',\n" +
                         $"        localized_title = 'Four Stars or Greater',\n" +
                         $"        shortcut_key = 'ctrl_shift_4'}},\n" +
                         $"      {{filterSettings ={{LR_filterBelow_enabled = true,\n" +
                         $"          LR_filterBelow_rating = 4,\n" +
                         $"          LR_filterMissingMetadata_enabled = false,\n" +
                         $"          LR_filterNoMissingMetadata_Country = false,\n" +
                         $"          LR_filterNoMissingMetadata_enabled = false,\n" +
                         $"          LR_filterNoMissingMetadata_Keywords = false,\n" +
                         $"          LR_filterNoMissingMetadata_LDescription = false,\n" +
                         $"          LR_filterNoMissingMetadata_state = false,\n" +
                         $"          LR_filterNoMissingMetadata_Title = false,\n" +
                         $"          LR_filterUncommented_enabled = false,\n" +
                         $"          LR_filterUnretouched_enabled = false,\n" +
                         $"          LR_filterUntouchedDNG_enabled = false,\n" +
                         $"          LR_filterVideos_enabled = false}},\n" +
                         $"        id = 'com.adobe.three-stars',\n" +
                         $"        localized_title = 'Three Stars or Greater',\n" +
                         $"        shortcut_key = 'ctrl_shift_3'}},\n" +
                         $"      {{filterSettings ={{LR_filterBelow_enabled = true,\n" +
                         $"          LR_filterBelow_rating = 3,\n" +
                         $"          LR_filterMissingMetadata_enabled = false,\n" +
                         $"          LR_filterNoMissingMetadata_Country = false,\n" +
                         $"          LR_filterNoMissingMetadata_enabled = false,\n" +
                         $"          LR_filterNoMissingMetadata_Keywords = false,\n" +
                         $"          LR_filterNoMissingMetadata_LDescription = false,\n" +
                         $"          LR_filterNoMissingMetadata_state = false,\n" +
                         $"          LR_filterNoMissingMetadata_Title = false,\n" +
                         $"          LR_filterUncommented_enabled = false,\n" +
                         $"          LR_filterUnretouched_enabled = false,\n" +
                         $"          LR_filterUntouchedDNG_enabled = false,\n" +
                         $"          LR_filterVideos_enabled = false}},\n" +
                         $"        id = 'com.adobe.two-stars',\n" +
                         $"        localized_title = 'Two Stars or Greater',\n" +
                         $"        shortcut_key = 'ctrl_shift_2'}},\n" +
                         $"      {{filterSettings ={{LR_filterBelow_enabled = true,\n" +
                         $"          LR_filterBelow_rating = 2,\n" +
                         $"          LR_filterMissingMetadata_enabled = false,\n" +
                         $"          LR_filterNoMissingMetadata_Country = false,\n" +
                         $"          LR_filterNoMissingMetadata_enabled = false,\n" +
                         $"          LR_filterNoMissingMetadata_Keywords = false,\n" +
                         $"          LR_filterNoMissingMetadata_LDescription = false,\n" +
                         $"          LR_filterNoMissingMetadata_state = false,\n" +
                         $"          LR_filterNoMissingMetadata_Title = false,\n" +
                         $"          LR_filterUncommented_enabled = false,\n" +
                         $"          LR_filterUnretouched_enabled = false,\n" +
                         $"          LR_filterUntouchedDNG_enabled = false,\n" +
                         $"          LR_filterVideos_enabled = false}},\n" +
                         $"        id = 'com.adobe.one-star',\n" +
                         $"        localized_title = 'One Star or Greater',\n" +
                         $"        shortcut_key = 'ctrl_shift_1'}},\n" +
                         $"      {{filterSettings ={{LR_filterBelow_enabled = false,\n" +
                         $"          LR_filterBelow_rating = 0,\n" +
                         $"          LR_filterMissingMetadata_enabled = false,\n" +
                         $"          LR_filterNoMissingMetadata_Country = false,\n" +
                         $"          LR_filterNoMissingMetadata_enabled = false,\n" +
                         $"          LR_filterNoMissingMetadata_Keywords = false,\n" +
                         $"          LR_filterNoMissingMetadata_LDescription = false,\n" +
                         $"          LR_filterNoMissingMetadata_state = false,\n" +
                         $"          LR_filterNoMissingMetadata_Title = false,\n" +
                         $"          LR_filterUncommented_enabled = false,\n" +
                         $"          LR_filterUnretouched_enabled = false,\n" +
                         $"          LR_filterUntouchedDNG_enabled = false,\n" +
                         $"          LR_filterVideos_enabled = false}},\n" +
                         $"        id = 'com.adobe.clear_all',\n" +
                         $"        localized_title = 'Clear All Filters',\n" +
                         $"        shortcut_key = 'ctrl_shift_0'}}}}," +
                         $"functionContext ={{phase = 'thumbnail'}}" +
                         $" }});";

            this.SendScript(script);
        }

        #endregion [Export Presets support]

        #region [Flag support]

        public void TogglePickFlag()
        {
            // A pick status of 1 becomes 0, and any other value becomes 1.
            var script = "local photo = catalog:getTargetPhoto() photo:setRawMetadata('pickStatus',  (photo:getRawMetadata('pickStatus') == 1) and 0 or 1)";
            this.SendScript(script);
        }

        public void ToggleRejectFlag()
        {
            // A pick status of -1 becomes 0, and any other value becomes -1.
            var script = "local photo = catalog:getTargetPhoto() photo:setRawMetadata('pickStatus',  (photo:getRawMetadata('pickStatus') == -1) and 0 or -1)";
            this.SendScript(script);
        }

        public void RemoveFlag()
        {
            var script = "catalog:getTargetPhoto():setRawMetadata('pickStatus', 0)";
            this.SendScript(script);
        }

        /// <summary>
        /// flag goes in unquoted as the search value, and the host then switches to develop.
        /// </summary>
        public void FlagFilter(String flag)
        {
            var script = "local c = LrApplication.activeCatalog() local n = c:findPhotos{searchDesc={criteria ='pick', operation ='==',value="
                            + flag
                            + "},combine='intersect'} LrApplication.application():switchToModule('develop')";
            this.SendScript(script);
        }

        /// <summary>
        /// Three flag filter parameters in one group, cached after the first call; a null display
        /// name would become empty text.
        /// </summary>
        public PluginActionParameter[] GetFlagFilters()
        {
            if (this.flagFilters != null)
            {
                return this.flagFilters;
            }

            var flagFilters = new List<PluginActionParameter>();

            void AddNameParameter(String name, String prettyName) =>
                flagFilters.Add(new PluginActionParameter(name, prettyName ?? "", "LrLibraryHorizonFilters_ValuesCategoryLabel"));

            AddNameParameter("LrToolTipFilterFlagged_value", "LrToolTipFilterFlagged");
            AddNameParameter("LrToolTipFilterUnflagged_value", "LrToolTipFilterUnflagged");
            AddNameParameter("LrToolTipFilterRejected_value", "LrToolTipFilterRejected");

            return this.flagFilters = flagFilters.ToArray();
        }

        #endregion

        #region [Version management]

        /// <summary>
        /// The value is cached only once the lookup returns a nonzero number.
        /// </summary>
        public Int32 MajorVersion
        {
            get
            {
                if (this.cachedMajorVersion != 0)
                {
                    return this.cachedMajorVersion;
                }

                return this.cachedMajorVersion = this.GetMajorVersion();
            }
        }

        /// <summary>
        /// The reply must parse as a whole number. Empty text from a failed send, or text such as
        /// 12.0, gives 0.
        /// </summary>
        public Int32 GetMajorVersion()
        {
            if (!Int32.TryParse(this.SendScript("return LrApplication.versionTable()['major']", waitForResult: true), out var answer))
            {
                return 0;
            }

            return answer;
        }

        /// <summary>
        /// Returns the host's reply, major plus minor tenths, as text without parsing it.
        /// </summary>
        public String GetVersion() => this.SendScript("return LrApplication.versionTable()['major'] + LrApplication.versionTable()['minor'] * 0.1", waitForResult: true);

        #endregion

        #region [Log management]

        /// <summary>
        /// The subcommand is already part of the name and the body is empty, so the text sent is
        /// loccommand getLoggingMode followed by a space. This path skips SendScript's escaping.
        /// </summary>
        public String GetLoggingMode() => this.SendCommand("loccommand getLoggingMode", "", waitForResult: true);

        /// <summary>
        /// Sent as loccommand setLoggingMode plus the mode, e.g. on, without waiting.
        /// </summary>
        public void SetLoggingMode(String loggingMode) => this.SendCommand("loccommand setLoggingMode", loggingMode, waitForResult: false);

        /// <summary>
        /// message is placed inside double quotes in the script, and delay is passed through
        /// unchanged.
        /// </summary>
        public void ShowBezel(String message, Int32 delay = 2) => this.SendScript($"LrDialogs.showBezel(\"{message}\", {delay})");

        #endregion

        #region [UI language support]

        public String GetUiLanguage() => this.SendScript("return LrApplicationView.getLocale()", waitForResult: true);

        #endregion

        #region [Modules management support]

        /// <summary>
        /// Sends a bare keyword and returns the reply, which OnConnected stores as ModuleName.
        /// </summary>
        public String GetCurrentModuleName()
        {
            var script = "getcurrentmodulename";
            return this.SendScript(script, waitForResult: true);
        }

        /// <summary>
        /// The trailing space is trimmed by SendScript, so develop goes out as
        /// switchtomodule=develop. ModuleName is not updated here.
        /// </summary>
        public void SwitchToModule(String moduleName) => this.SendScript("switchtomodule=" + moduleName + " ");

        public void SelectTool(String toolName) => this.SendScript("selecttool=" + toolName + " ");

        /// <summary>
        /// An exact, case-sensitive comparison with develop; a null ModuleName counts as not
        /// develop.
        /// </summary>
        public Boolean IsDevelopModule() => this.ModuleName?.Equals("develop") ?? false;

        /// <summary>
        /// From develop this goes to library; from any other module, print included, it goes to
        /// develop.
        /// </summary>
        public void ToggleDevelopLibraryModules() => this.SwitchToModule(this.IsDevelopModule() == true ? "library" : "develop");

        /// <summary>
        /// From develop this goes to print; from any other module it goes to develop.
        /// </summary>
        public void ToggleDevelopPrintModules() => this.SwitchToModule(this.IsDevelopModule() == true ? "print" : "develop");

        #endregion

        #region [Undo/redo support]

        public void Redo() => this.SendScript("redo");

        public void Undo() => this.SendScript("undo");

        #endregion

        #region [Zoom management support]

        public void ZoomToOneToOne() => this.SendScript("zoomone");

        public void ZoomIn() => this.SendScript("zoomin");

        public void ZoomInSome() => this.SendScript("zoominsome");

        public void ZoomOut() => this.SendScript("zoomout");

        public void ZoomOutSome() => this.SendScript("zoomoutsome");

        #endregion

        #region [Virtual Copies]

        public void CreateVirtualCopies() => this.SendScript("LrApplication.packageBridgeUsingTask('VirtualCopy', {processWithoutDevelopContent = true})");

        #endregion

        #region [Picking Mode Color]

        public Boolean IsColorMode() => this.useColorMode;

        /// <summary>
        /// Each concrete mode stores itself in lrColorMode and leaves useColorMode true, while an
        /// unknown value returns before anything is sent or refreshed. With switchToPanel, the
        /// panel name is written into two settings of the first selected photo, between setting
        /// GrainEnabled to 1 and back to 0.
        /// </summary>
        public void SetColorMode(LightroomColorMode colorMode, Boolean switchToPanel)
        {
            var pickingModePanels = "";
            this.useColorMode = true;
            switch (colorMode)
            {
                case LightroomColorMode.GLOBAL:
                    this.lrColorMode = LightroomColorMode.GLOBAL;
                    pickingModePanels = "tone";
                    break;
                case LightroomColorMode.SHADOW:
                    this.lrColorMode = LightroomColorMode.SHADOW;
                    pickingModePanels = "shadows";
                    break;
                case LightroomColorMode.MIDTONE:
                    this.lrColorMode = LightroomColorMode.MIDTONE;
                    pickingModePanels = "midtones";
                    break;
                case LightroomColorMode.Color:
                    this.lrColorMode = LightroomColorMode.Color;
                    pickingModePanels = "color";
                    break;
                case LightroomColorMode.BlackAndWhite:
                    this.lrColorMode = LightroomColorMode.BlackAndWhite;
                    pickingModePanels = "blackwhite";
                    break;
                case LightroomColorMode.Auto:
                    this.lrColorMode = LightroomColorMode.Auto;
                    pickingModePanels = "auto";
                    break;
                case LightroomColorMode.NONE:
                    // useColorMode was set to true just above, so NONE always leaves it false, and
                    // lrColorMode keeps the last concrete mode.
                    this.useColorMode = !this.useColorMode;
                    pickingModePanels = "base";
                    break;
                default:
                    return;
            }

            if (switchToPanel)
            {
                this.SendScript("LrApplication.activeCatalog().selectedPhotos[1]:getDevelopSettings().GrainEnabled = 1;" +
                                $"LrApplication.activeCatalog().selectedPhotos[1]:getDevelopSettings().SplitToningShadowColor = \"{pickingModePanels}\";" +
                                $"LrApplication.activeCatalog().selectedPhotos[1]:getDevelopSettings().CropConstrainAspectRatio = \"{pickingModePanels}\";" +
                                "LrApplication.activeCatalog().selectedPhotos[1]:getDevelopSettings().GrainEnabled = 0");
            }

            // The picking mode image is redrawn whether or not a script was sent.
            this.RefreshBitmap("PickingModePanel", null);
        }

        /// <summary>
        /// Flips useColorMode, and SetColorMode applies the result. If it became true, the stored
        /// mode is applied again; if it became false, NONE sets it to true and flips it back, so
        /// the net effect is one flip.
        /// </summary>
        public void ToggleColorMode()
        {
            this.useColorMode = !this.useColorMode;
            this.SetColorMode(this.useColorMode ? this.lrColorMode : LightroomColorMode.NONE, false);
        }
        #endregion

        #region [Before-After / before-only Views]

        /// <summary>
        /// There are three paths. After an earlier switch into develop, a call made while in
        /// develop only switches to develop again and clears usingAltView. Outside develop it
        /// switches there and shows the requested view, and inside develop asking for the current
        /// view turns it off. Example: activeView BeforeOnly and ToggleBeforeOnly in develop give
        /// Off, which sends LOC_Main.
        /// </summary>
        private void ToggleActiveLoupeView(BeforeAfterMode view)
        {
            String viewName;

            if (this.usingAltView && this.IsDevelopModule())
            {
                this.SwitchToModule("develop");
                this.usingAltView = false;
                return;
            }

            if (this.UseAlternativeView())
            {
                this.usingAltView = true;
            }
            else
            {
                view = view == this.activeView ? BeforeAfterMode.Off : view;
            }

            this.activeView = view;

            // Off maps to LOC_Main and BeforeAndAfter to LOC_ViewBefore; BeforeOnly reaches the
            // default case and maps to LOC_ViewBeforeOnly.
            switch (this.activeView)
            {
                case BeforeAfterMode.Off:
                    viewName = "LOC_Main";
                    break;
                case BeforeAfterMode.BeforeAndAfter:
                    viewName = "LOC_ViewBefore";
                    break;
                default:
                    viewName = "LOC_ViewBeforeOnly";
                    break;
            }

            this.SendScript("LrApplication.activeCatalog():setActiveSources({'" + viewName + "'})");
        }

        /// <summary>
        /// The before/after views exist only in the develop module, so outside it the view is shown
        /// there and true is returned.
        /// </summary>
        private Boolean UseAlternativeView()
        {
            if (this.IsDevelopModule())
            {
                return false;
            }

            this.SwitchToModule("develop");
            return true;
        }

        public void ToggleBeforeAfter() => this.ToggleActiveLoupeView(BeforeAfterMode.BeforeAndAfter);

        public void ToggleBeforeOnly() => this.ToggleActiveLoupeView(BeforeAfterMode.BeforeOnly);

        #endregion

        #region [Loupe/Grid View]

        public void ToggleLoupeGridView() => this.SendScript("toggleLoupeGridView");

        #endregion

        #region [Mask tools for Brush, Gradient, Radial Gradient, Color, Luminance]

        /// <summary>
        /// Returns the field itself, not a copy, so a map obtained before
        /// UpdateLocalizedMaskToolNames still holds the old keys.
        /// </summary>
        public Dictionary<String, String> GetLocalizedMaskToolsNames() => this.localizedMaskToolNames;

        /// <summary>
        /// Rebuilds the map with localized keys, looking up RadialGradient by its enum name rather
        /// than its display name. If two names localize to the same text, Add in the initializer
        /// throws and the previous map stays.
        /// </summary>
        public void UpdateLocalizedMaskToolNames(LocalizationEngine localization)
        {
            this.localizedMaskToolNames = new Dictionary<String, String>()
            {
                { localization.GetString(MaskType.Gradient.ToString()), "linear_gradient" },
                { localization.GetString(MaskType.Brush.ToString()), "brush" },
                { localization.GetString(MaskType.RadialGradient.ToString()), "radial_gradient" },
                { localization.GetString(MaskSubType.Luminance.ToString()), "luminance_range_mask" },
                { localization.GetString(MaskSubType.Color.ToString()), "color_range_mask" },
                { localization.GetString(MaskSubType.Subject.ToString()), "foreground_mask" },
                { localization.GetString(MaskSubType.Sky.ToString()), "sky_mask" },
                { localization.GetString(MaskSubType.Background.ToString()), "background_mask" },
                { localization.GetString(MaskSubType.People.ToString()), "people_mask" },
                { localization.GetString(MaskSubType.Objects.ToString()), "object_mask" },
            };
        }

        #endregion

        #region [Resetting adjustments]

        /// <summary>
        /// Acts only when DevelopToolName is ColorGrading or SplitToning; any other tool sends
        /// nothing. The scripts use d as the settings object.
        /// </summary>
        public void ResetLocalizedAdjustments()
        {
            switch (this.DevelopToolName)
            {
                case "ColorGrading":
                    this.SendScript("d.ColorGradingView='3way';d.ColorGradingWheelGlobal='0,0,0,0';d.ColorGradingWheelHighlights='0,0,0,0';d.ColorGradingWheelMidtone='0,0,0,0';d.ColorGradingWheelShadows='0,0,0,0';LrDialogs.showBezel(\"All color grade values reset\",5) ");
                    break;
                case "SplitToning":
                    this.SendScript("d.SplitToningShadowHue=0 d.SplitToningShadowSaturation=0 d.SplitToningHighlightHue=0 d.SplitToningHighlightSaturation=0 d.SplitToningBalance=0 LrDialogs.showBezel(\"All split toning values reset\",5) ");
                    break;
            }
        }

        /// <summary>
        /// Exposure with delta 1 becomes _Exposure, which GetMaximumDeltaBlock does not match, so
        /// the command sent is set._Exposure to 100 before-only.
        /// </summary>
        public void ChangeLocalizedAdjustmentValue(String adjustment, Int32 delta)
        {
            var adjustmentName = "_" + adjustment;

            this.ChangeAdjustmentValue(adjustmentName, delta, clippingOn: false);
        }

        /// <summary>
        /// Resets the underscore-prefixed name from the first develop preset, as
        /// ResetAdjustmentValue does.
        /// </summary>
        public void ResetLocalizedAdjustmentValue(String adjustment) => this.ResetAdjustmentValue("_" + adjustment);
        #endregion

        #region [Mask Management]
        /// <summary>
        /// Waits up to 10 seconds, twice the default, for the JSON mask array. A photo without
        /// masks gives [], and a failed send gives empty text, which DeserializeMasks turns into an
        /// empty list.
        /// </summary>
        public String GetSerializedMasks() =>
            this.SendScript(@"local masks=catalog:getTargetPhoto():getDevelopSettings().LOC_mask_lrdata " +
                              @"if masks~=nil and #masks>=1 then return (require 'json-Json-encode')(masks) " +
                              @"    else  return '[]' " +
                              @" end", waitForResult: true, millisecondsTimeout: 10000);

        /// <summary>
        /// A nil id becomes empty text inside the script, and every occurrence of null in the reply
        /// is removed.
        /// </summary>
        public String GetSelectedMaskId() => this.SendScript(@"local mask = b:getDevelopSettings().LOC_selectedMaskID return mask~= nil and mask..'' or '' ", waitForResult: true).Replace("null", string.Empty);

        public String GetSelectedMaskToolId() => this.SendScript("return b:getDevelopSettings().LOC_currentToolID ", waitForResult: true).Replace("null", string.Empty);

        /// <summary>
        /// With getCachedMasks true it returns the stored list, null if nothing was fetched yet;
        /// with false it fetches, stores and returns a new list.
        /// </summary>
        public List<Mask> GetMasks(Boolean getCachedMasks = true)
        {
            if (!getCachedMasks)
            {
                // Fetching and storing happen together, so the cache is replaced even when the
                // fetch fails and yields an empty list.
                return this.Masks = this.DeserializeMasks(this.GetSerializedMasks());
            }

            return this.Masks;
        }

        public Mask GetCachedMask() => this.GetCachedMask(this.CachedMaskId);

        /// <summary>
        /// Returns the first cached mask with this id, or a new empty Mask when none matches or
        /// there is no cache, so callers get an object rather than null.
        /// </summary>
        public Mask GetCachedMask(String maskId)
        {
            if (this.Masks != null && this.Masks.Any())
            {
                foreach (var mask in this.Masks)
                {
                    if (mask.Id == maskId)
                    {
                        return mask;
                    }
                }
            }
            return new Mask();
        }

        public Tool GetCachedMaskTool() => this.GetCachedMaskTool(this.CachedMaskToolId);

        /// <summary>
        /// Searches the tools of each cached mask in order and returns the first with this id, or a
        /// new empty Tool.
        /// </summary>
        public Tool GetCachedMaskTool(String maskToolId)
        {
            if (this.Masks != null && this.Masks.Any())
            {
                foreach (var mask in this.Masks)
                {
                    foreach (var maskTool in mask.Tools)
                    {
                        if (maskTool.Id == maskToolId)
                        {
                            return maskTool;
                        }
                    }
                }
            }
            return new Tool();
        }

        /// <summary>
        /// QuoteArguments quotes each non-empty argument, so an empty subtype drops out of the call.
        /// </summary>
        public void CreateNewMask(String maskType, String maskSubType = "")
        {
            var script = "L=require'LOC_ExtensionsFunctions' L:createMask(";
            // A brush mask type with no subtype sends L:createMask("brush").
            this.SendScript(script + this.QuoteArguments(maskType, maskSubType) + ")");
        }

        /// <summary>
        /// Builds its arguments through QuoteArguments, as CreateNewMask does.
        /// </summary>
        public void AddToCurrentMask(String maskType, String maskSubType)
        {
            var script = "L=require'LOC_ExtensionsFunctions' L:jointMask(";
            this.SendScript(script + this.QuoteArguments(maskType, maskSubType) + ")");
        }

        /// <summary>
        /// This overload passes one combined string in single quotes instead of going through
        /// QuoteArguments.
        /// </summary>
        public void AddToCurrentMask(String maskTypeAndSubtype)
        => this.SendScript(
            "require'LOC_ExtensionsFunctions':jointMask('" + maskTypeAndSubtype + "')");

        public void SubtractFromCurrentMask(String maskTypeAndSubtype)
        => this.SendScript("require'LOC_ExtensionsFunctions':subtractMask('" + maskTypeAndSubtype + "')");

        public void SubtractFromCurrentMask(String maskType, String maskSubType)
        {
            var script = "L=require'LOC_ExtensionsFunctions' L:subtractMask(";
            this.SendScript(script + this.QuoteArguments(maskType, maskSubType) + ")");
        }

        public void IntersectWithCurrentMask(String maskTypeAndSubtype) => this.SendScript("J=require'LOC_ExtensionsFunctions':intersectMask('" + maskTypeAndSubtype + "')");

        public void IntersectWithCurrentMask(String maskType, String maskSubType)
        {
            var script = "L=require'LOC_ExtensionsFunctions' L:intersectMask(";
            this.SendScript(script + this.QuoteArguments(maskType, maskSubType) + ")");
        }

        /// <summary>
        /// This method and the ones after it each send one call into the LOC_ExtensionsFunctions
        /// module, with the id in single quotes, and don't wait for a reply.
        /// </summary>
        public void SelectMaskingTool(String toolId) => this.SendScript("T=require'LOC_ExtensionsFunctions' T:setCurrentTool('" + toolId + "')");

        public void SelectMask(String maskId) => this.SendScript("T=require'LOC_ExtensionsFunctions' T:selectMask('" + maskId + "')");

        public void DeleteMask(String maskId) => this.SendScript("T=require'LOC_ExtensionsFunctions' T:deleteMask('" + maskId + "')");

        public void DeleteMaskTool(String maskId) => this.SendScript("T=require'LOC_ExtensionsFunctions' T:deleteTool('" + maskId + "')");

        public void ToggleInvertMaskTool(String maskId) => this.SendScript("T=require'LOC_ExtensionsFunctions' T:invertTool('" + maskId + "')");

        public void ToggleHideMask(String maskId) => this.SendScript("T=require'LOC_ExtensionsFunctions' T:toggleHideMask('" + maskId + "')");

        public void ToggleHideMaskTool(String maskId) => this.SendScript("T=require'LOC_ExtensionsFunctions' T:toggleHideTool('" + maskId + "')");

        public void ToggleClipping() => this.SendScript("T=require'LOC_ExtensionsFunctions' T:toggleClipping()");

        /// <summary>
        /// Empty or unparsable text gives a new empty Mask.
        /// </summary>
        public Mask DeserializeMask(String serializedMask)
        {
            if (!String.IsNullOrEmpty(serializedMask))
            {
                if (JsonHelpers.TryDeserializeObject<Mask>(serializedMask, out var mask))
                {
                    return mask;
                }
            }

            return new Mask();
        }

        /// <summary>
        /// Empty or unparsable text gives a new empty list.
        /// </summary>
        public List<Mask> DeserializeMasks(String serializedMasks)
        {
            if (!String.IsNullOrEmpty(serializedMasks))
            {
                if (JsonHelpers.TryDeserializeObject<List<Mask>>(serializedMasks, out var masks))
                {
                    return masks;
                }
            }

            return new List<Mask>();
        }

        /// <summary>
        /// These calls act on whatever the host treats as active, not on the cached ids.
        /// </summary>
        public void ToggleInvertActiveMaskTool() => this.SendScript("G=require'LOC_ExtensionsFunctions' G:invertActiveMask()");

        public void ToggleHideActiveMaskTool() => this.SendScript("require'LOC_ExtensionsFunctions':toggleHideActiveTool()");

        public void ToggleHideActiveMask() => this.SendScript("require'LOC_ExtensionsFunctions':toggleHideActiveMask()");

        public void DeleteActiveMaskTool() => this.SendScript("U = require'LOC_ExtensionsFunctions' U:deleteActiveTool()");

        public void DeleteActiveMask() => this.SendScript("require'LOC_ExtensionsFunctions':deleteActiveMask()");

        /// <summary>
        /// Deletes the active mask and selects the one before it in the cached list. Traced: an
        /// active mask at index 3 selects Masks[2]. An active mask at index 0, or none found, gives
        /// -1, which selects Masks[1] when there are at least two masks and otherwise only deletes.
        /// The cached list isn't refreshed, and errors such as a null list are traced.
        /// </summary>
        public void DeleteActiveMaskAndSelectNext()
        {
            try
            {
                var index = this.Masks.FindIndex(this.ActiveMaskPredicate) - 1;
                if (index < 0)
                {
                    if (this.Masks.Count > 1)
                    {
                        this.SendScript("W=require'LOC_ExtensionsFunctions' W:deleteActiveMask() W:selectMask('" + this.Masks[1].Id + "')");
                        return;
                    }

                    this.SendScript("require'LOC_ExtensionsFunctions':deleteActiveMask()");
                    return;
                }

                this.SendScript("W=require'LOC_ExtensionsFunctions' W:deleteActiveMask() W:selectMask('" + this.Masks[index].Id + "')");
            }
            catch (Exception e)
            {
                Tracer.Trace(e, "Error in DeleteActiveMaskAndSelectNext");
            }
        }

        /// <summary>
        /// maskAndToolName must contain separator, because the second part is read without a check,
        /// and parts after the second are ignored. Each mask with the given name is tried in order
        /// until one holds a tool of that name; with / as separator, Mask 1/Brush looks for Brush
        /// in masks named Mask 1.
        /// </summary>
        internal Boolean TryFindMaskTool(String maskAndToolName, String separator, List<Mask> masks, out String maskId, out String maskToolId)
        {
            maskId = String.Empty;
            maskToolId = String.Empty;

            var names = maskAndToolName.Split(new[] { separator }, StringSplitOptions.None);
            var maskName = names[0];
            var toolName = names[1];

            foreach (var mask in masks)
            {
                if (mask.Name != maskName)
                {
                    continue;
                }

                if (this.TryFindToolIdByName(toolName, mask.Tools, out maskToolId))
                {
                    maskId = mask.Id;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Looks the name up in the cached Masks list, giving false if that list is null or empty.
        /// </summary>
        internal Boolean TryGetMaskIdByName(String maskName, out String maskId) => this.TryFindMaskIdByName(maskName, this.Masks, out maskId);

        /// <summary>
        /// Returns the id of the first mask with exactly this name; a null or empty list gives
        /// false and empty text.
        /// </summary>
        internal Boolean TryFindMaskIdByName(String maskName, List<Mask> masks, out String maskId)
        {
            maskId = String.Empty;

            if (masks?.Any() ?? false)
            {
                foreach (var mask in masks)
                {
                    if (mask.Name != maskName)
                    {
                        continue;
                    }

                    maskId = mask.Id;
                    return true;
                }
            }

            return false;
        }

        internal Boolean TryFindCachedMaskIdByName(String maskName, out String maskId) => this.TryFindMaskIdByName(maskName, this.Masks, out maskId);

        /// <summary>
        /// Returns the id of the first tool with exactly this name, or false and empty text.
        /// </summary>
        internal Boolean TryFindToolIdByName(String toolName, List<Tool> tools, out String maskToolId)
        {
            maskToolId = String.Empty;

            // A mask with no tool list has no tool to find.
            foreach (var tool in tools ?? new List<Tool>())
            {
                if (tool.Name != toolName)
                {
                    continue;
                }

                maskToolId = tool.Id;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Wraps each non-empty argument in double quotes followed by a space, then cuts the last
        /// character, the final space, so brush with an empty subtype gives "brush".
        /// </summary>
        private String QuoteArguments(params String[] arguments)
        {
            var builder = new StringBuilder();
            for (var index = 0; index < arguments.Length; index += 1)
            {
                var argument = arguments[index];
                if (String.IsNullOrEmpty(argument))
                {
                    continue;
                }
                builder.Append($"\"{argument}\" ");
            }
            return builder.ToString(0, builder.Length - 1);
        }

        /// <summary>
        /// Used by FindIndex in DeleteActiveMaskAndSelectNext to find the mask whose id equals
        /// CachedMaskId.
        /// </summary>
        private Boolean ActiveMaskPredicate(Mask mask)
        {
            return mask.Id == this.CachedMaskId;
        }

        private void ClearMasksCache()
        {
            this.Masks = null;
            this.CachedMaskId = null;
            this.CachedMaskToolId = null;
        }
        #endregion

        #endregion

        #region [Nested types]

        /// <summary>
        /// Off is the zero value, so a new controller starts with no before/after view.
        /// </summary>
        private enum BeforeAfterMode
        {
            Off,
            BeforeOnly,
            BeforeAndAfter
        }

        /// <summary>
        /// Stars is the zero value, so rating starts in star mode.
        /// </summary>
        private enum RatingMode
        {
            Stars,
            Colors
        }

        #endregion
    }
}
