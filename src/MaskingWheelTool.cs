/*
 * Shows a scrollable list on a wheel device that holds either a placeholder, the current masks, or
 * the tools of the cached mask, depending on the masking mode. The mode is read from the
 * controller when the tool starts. Horizontal swipes change the mode and write it back to the
 * controller. Rotating the encoder moves the highlighted entry and starts a timer, and the timer
 * later sends the highlighted entry to the controller. Vertical swipes move the highlight and send
 * it to the controller at once. The controller's change events rebuild the list, and each change
 * ends with Draw, which renders rows around the current index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

using Zalbevan;
using Zalbevan.Devices.Zalbevan2Devices;
using Zalbevan.LightroomPlugin;

/// <summary>
/// The list lives in base.Actions and the highlighted entry in Adjustment; every path below
/// rebuilds or clamps those two before drawing.
/// </summary>
class MaskingWheelTool : WheelToolGeneric
{
    /// <summary>
    /// Filled lazily by Controller; read it only through that property.
    /// </summary>
    private LightroomController _controller;

    /// <summary>
    /// Mode this tool's list reflects; OnMaskToolSettingChanged changes it without writing it back
    /// to the controller, while OnTouchEvent updates both.
    /// </summary>
    private LightroomController.MaskingMode _maskingMode;

    /// <summary>
    /// Exists only between OnStart and OnStop; outside that window it is null, which is why Start
    /// uses a null-conditional call.
    /// </summary>
    private Timer _timer;

    /// <summary>
    /// Gates the commit timer: OnEncoderEvent calls Start only while this flag is false, and
    /// TimerOnElapsed and OnStop reset it.
    /// </summary>
    private Boolean _adjustValues;

    /// <summary>
    /// Caches the plugin's controller on first use; if Plugin is not that plugin type the result
    /// stays null and the lookup is retried on every access.
    /// </summary>
    internal LightroomController Controller => this._controller ?? (this._controller = (this.Plugin as LightroomPlugin)?.Controller);

    /// <summary>
    /// Name, description and the base argument are fixed here; LockOnStart is derived from an
    /// embedded value.
    /// </summary>
    public MaskingWheelTool()
        : base("Lightroom Wheel Tool", "Allows you to adjust various values by rotating the wheel knob", EmbeddedData.GetInt(1))
        => this.LockOnStart = EmbeddedData.GetInt(0) != 0;

    protected override void OnStart()
    {
        // Interval and AutoReset both come from embedded values, so whether the commit repeats is
        // decided there, not here.
        this._timer = new Timer(EmbeddedData.GetDouble(9))
        {
            AutoReset = EmbeddedData.GetInt(1) != 0
        };

        // Subscribed once per start and removed in OnStop, so a restart does not double the
        // handler.
        this._timer.Elapsed += this.TimerOnElapsed;

        // LoadActions and the SelectAction choice below both switch on _maskingMode, so it
        // must be captured from the controller first.
        this._maskingMode = this.Controller.CurrentMaskingMode;

        this.LoadActions();

        // None shares the Masks branch and highlights the cached mask id, even though LoadActions
        // built a single placeholder for None.
        switch (this.Controller.CurrentMaskingMode)
        {
            case LightroomController.MaskingMode.Masks:
            case LightroomController.MaskingMode.None:
                this.SelectAction(this.Controller.CachedMaskId);
                break;

            case LightroomController.MaskingMode.MaskTools:
                this.SelectAction(this.Controller.CachedMaskToolId);
                break;
        }

        // The first draw happens before the controller events are hooked, so no callback can run
        // against a half-built list.
        this.Draw();

        // These three subscriptions must match the removals in OnStop one for one, or a stopped
        // tool keeps reloading and drawing.
        this.Controller.MaskSettingChanged += this.OnMaskSettingChanged;
        this.Controller.MaskToolSettingChanged += this.OnMaskToolSettingChanged;
        this.Controller.MaskToolSelected += this.OnMaskToolSelected;
    }

    protected override void OnStop()
    {
        // The handler is detached before the timer is disposed and the field is nulled.
        this._timer.Elapsed -= this.TimerOnElapsed;

        this._timer.Dispose();
        this._timer = null;
        // A commit the disposed timer never made leaves the flag set; clearing it lets the next
        // start's encoder steps start the new timer.
        this._adjustValues = EmbeddedData.GetInt(1) != 0;

        this.Controller.MaskSettingChanged -= this.OnMaskSettingChanged;
        this.Controller.MaskToolSettingChanged -= this.OnMaskToolSettingChanged;
        this.Controller.MaskToolSelected -= this.OnMaskToolSelected;
    }

    /// <summary>
    /// The flag is set before the timer starts, so a second encoder step arriving meanwhile does
    /// not call Start again.
    /// </summary>
    private void Start()
    {
        this._adjustValues = EmbeddedData.GetInt(0) != 0;
        this._timer?.Start();
    }

    /// <summary>
    /// System.Timers raises Elapsed on a thread-pool thread, so this commit runs off the event
    /// thread. It sends the highlighted entry's parameter to the controller for Masks or MaskTools;
    /// in None nothing is sent. It then resets the flag so the next rotation arms the timer again.
    /// </summary>
    private void TimerOnElapsed(Object sender, ElapsedEventArgs e)
    {
        switch (this._maskingMode)
        {
            case LightroomController.MaskingMode.Masks:
                this.Controller.SelectMask(this.Adjustment.ActionParameter);
                break;

            case LightroomController.MaskingMode.MaskTools:
                this.Controller.SelectMaskingTool(this.Adjustment.ActionParameter);
                break;
        }

        this._adjustValues = EmbeddedData.GetInt(1) != 0;
    }

    protected override void OnEncoderEvent(DeviceEncoderEvent encoderEvent)
    {
        // Only the side of the threshold that Clicks falls on matters; the size of the click count
        // is ignored, so each event moves by at most one step.
        var startValue = base.GetAdjustmentIndex();
        var endValue = startValue + (encoderEvent.Clicks < EmbeddedData.GetInt(1) ? -1 : EmbeddedData.GetInt(0));

        // Redraw and timer start happen only when the index really changed; because the timer is
        // armed once per commit, the controller gets whichever entry is highlighted when it fires,
        // not each entry passed over.
        if (this.SelectActionsValue(startValue, endValue))
        {
            if (!this._adjustValues)
            {
                this.Start();
            }

            this.Draw();
        }
    }

    /// <summary>
    /// Clamps endValue between an embedded lower bound and the last usable index, then moves
    /// Adjustment if the clamped index differs from startValue. Callers treat the result as whether
    /// the highlight moved. Only Adjustment changes here; the controller is not told.
    /// </summary>
    private Boolean SelectActionsValue(Int32 startValue, Int32 endValue)
    {
        endValue = Math.Min(endValue, base.Actions.Length - EmbeddedData.GetInt(0));
        endValue = Math.Max(endValue, EmbeddedData.GetInt(1));

        if (endValue != startValue && base.Actions != null && base.Actions.Any())
        {
            this.Adjustment = base.Actions[endValue];

            return EmbeddedData.GetInt(0) != 0;
        }

        return EmbeddedData.GetInt(1) != 0;
    }

    /// <summary>
    /// Two event types are handled, a horizontal swipe that changes the mode and a vertical swipe
    /// that moves the highlight; any other type is ignored.
    /// </summary>
    protected override void OnTouchEvent(DeviceTouchEvent touchEvent)
    {
        Boolean isRightSwipe;
        LightroomController.MaskingMode mode;

        var eventType = (Int32)touchEvent.EventType;

        if (eventType == EmbeddedData.GetInt(3))
        {
            var currentMode = this._maskingMode;

            // Direction comes only from the sign of DeltaX against an embedded threshold; the
            // swipe's length is not used.
            isRightSwipe = touchEvent.DeltaX > EmbeddedData.GetInt(1);
            mode = LightroomController.MaskingMode.None;

            // Right swipes step MaskTools to Masks to None, and left swipes step None to Masks to
            // MaskTools. At either end the mode is unchanged, for example a left swipe in
            // MaskTools, and the early return below skips all work.
            switch (currentMode)
            {
                case LightroomController.MaskingMode.None:
                    mode = isRightSwipe ? LightroomController.MaskingMode.None : LightroomController.MaskingMode.Masks;
                    break;

                case LightroomController.MaskingMode.Masks:
                    mode = isRightSwipe ? LightroomController.MaskingMode.None : LightroomController.MaskingMode.MaskTools;
                    break;

                case LightroomController.MaskingMode.MaskTools:
                    mode = isRightSwipe ? LightroomController.MaskingMode.Masks : LightroomController.MaskingMode.MaskTools;
                    break;
            }

            if (currentMode == mode)
            {
                return;
            }

            // Default highlight index for every branch, including a MaskTools switch that finds no
            // tool.
            var idx = EmbeddedData.GetInt(1);
            switch (mode)
            {
                // An empty list plus an empty mask id clears the controller's mask selection.
                case LightroomController.MaskingMode.None:
                    base.Actions = Array.Empty<WheelToolGenericAction>();

                    this.Controller.SelectMask(String.Empty);
                    break;

                case LightroomController.MaskingMode.Masks:
                    this.LoadMasks();

                    var maskId = this.Controller.CachedMaskId;

                    // Coming from None there is no meaningful cached mask, so the first loaded
                    // mask is chosen instead.
                    if (this._maskingMode == LightroomController.MaskingMode.None)
                    {
                        maskId = base.Actions.FirstOrDefault()?.ActionParameter;
                    }

                    idx = this.GetActionIndex(maskId);

                    this.Controller.SelectMask(maskId);
                    break;

                case LightroomController.MaskingMode.MaskTools:
                    // Tools are listed for the cached mask id. If neither a cached tool nor a
                    // first tool exists, the break below leaves the default index, and the mode
                    // still switches to MaskTools.
                    this.LoadMaskTools(this.Controller.CachedMaskId);

                    var toolId = this.Controller.CachedMaskToolId;

                    if (String.IsNullOrEmpty(toolId))
                    {
                        var mask = this.Controller.GetCachedMask();
                        toolId = mask?.Tools?.FirstOrDefault()?.Id;

                        if (String.IsNullOrEmpty(toolId))
                        {
                            break;
                        }
                    }

                    idx = this.GetActionIndex(toolId);

                    this.Controller.SelectMaskingTool(toolId);
                    break;
            }

            // A missing id can make the index fall below the embedded lower bound, so it is raised
            // to that bound before use.
            if (idx < EmbeddedData.GetInt(1))
            {
                idx = EmbeddedData.GetInt(1);
            }

            // Moves Adjustment to idx if it differs; the returned flag is not needed because the
            // method draws anyway.
            this.SelectActionsValue(base.GetAdjustmentIndex(), idx);

            // The controller and this tool are updated together, so the callbacks that test
            // _maskingMode see the new mode.
            this.Controller.CurrentMaskingMode = this._maskingMode = mode;

            this.Draw();
            this.Vibrate(-1);
        }
        else if (eventType == EmbeddedData.GetInt(4))
        {
            // Unlike the encoder, a vertical swipe commits to the controller immediately and does
            // not use the timer or the flag.
            var movingIndex = base.GetAdjustmentIndex();
            var nextIndex = movingIndex + (touchEvent.DeltaY < EmbeddedData.GetInt(1) ? EmbeddedData.GetInt(0) : -1);

            if (this.SelectActionsValue(movingIndex, nextIndex))
            {
                this.Adjustment = base.Actions[nextIndex];

                switch (this._maskingMode)
                {
                    case LightroomController.MaskingMode.Masks:
                        this.Controller.SelectMask(this.Adjustment.ActionParameter);
                        break;

                    case LightroomController.MaskingMode.MaskTools:
                        this.Controller.SelectMaskingTool(this.Adjustment.ActionParameter);
                        break;
                }

                this.Draw();
                this.Vibrate(-1);
            }
        }
    }

    /// <summary>
    /// Renders the wheel face; Draw presumably calls this after every list or highlight change.
    /// </summary>
    protected override BitmapImage CreateImage()
    {
        using (var bitmapBuilder = base.CreateBitmapBuilder())
        {
            bitmapBuilder.Clear(BitmapColor.Black);

            // An empty list is rebuilt here, so drawing never runs on a list that has not been
            // loaded.
            if (base.Actions.Length < EmbeddedData.GetInt(0))
            {
                this.LoadActions();
            }

            var currentIndex = base.GetAdjustmentIndex();

            // Five rows are drawn at offsets from the current index; only the middle row, at the
            // index itself, passes a different second-text flag. Rows whose index falls outside
            // the list are skipped inside DrawTextItem.
            this.DrawTextItem(currentIndex - EmbeddedData.GetInt(2), EmbeddedData.GetInt(10), EmbeddedData.GetInt(41), EmbeddedData.GetInt(23), EmbeddedData.GetInt(367), EmbeddedData.GetInt(1) != 0, bitmapBuilder);
            this.DrawTextItem(currentIndex - EmbeddedData.GetInt(0), EmbeddedData.GetInt(368), EmbeddedData.GetInt(41), EmbeddedData.GetInt(336), EmbeddedData.GetInt(35), EmbeddedData.GetInt(1) != 0, bitmapBuilder);
            this.DrawTextItem(currentIndex, EmbeddedData.GetInt(349), EmbeddedData.GetInt(369), EmbeddedData.GetInt(370), EmbeddedData.GetInt(371), EmbeddedData.GetInt(0) != 0, bitmapBuilder);
            this.DrawTextItem(currentIndex + EmbeddedData.GetInt(0), EmbeddedData.GetInt(372), EmbeddedData.GetInt(41), EmbeddedData.GetInt(336), EmbeddedData.GetInt(35), EmbeddedData.GetInt(1) != 0, bitmapBuilder);
            this.DrawTextItem(currentIndex + EmbeddedData.GetInt(2), EmbeddedData.GetInt(373), EmbeddedData.GetInt(41), EmbeddedData.GetInt(23), EmbeddedData.GetInt(367), EmbeddedData.GetInt(1) != 0, bitmapBuilder);

            return bitmapBuilder.ToImage();
        }
    }

    /// <summary>
    /// Static preview with fixed text, independent of the controller and the list.
    /// </summary>
    protected override BitmapImage CreateDemoImage()
    {
        const string content = "WHEEL TOOL";
        using (var bitmapBuilder = base.CreateBitmapBuilder())
        {
            bitmapBuilder.Clear(BitmapColor.Black);
            bitmapBuilder.DrawText(
                content,
                null,
                EmbeddedData.GetInt(34),
                EmbeddedData.GetInt(357),
                EmbeddedData.GetInt(3));
            return bitmapBuilder.ToImage();
        }
    }

    #region Callbacks

    /// <summary>
    /// Any mask change rebuilds the list for the current mode and keeps the same highlight rules as
    /// LoadActions.
    /// </summary>
    private void OnMaskSettingChanged(Object sender, String masks)
    {
        this.LoadActions();
        this.Draw();
    }

    /// <summary>
    /// Acts only in None or Masks. An empty id, or one equal to a table string compared without
    /// case, selects None, and any other id selects Masks. The list is then rebuilt and that id
    /// highlighted.
    /// </summary>
    private void OnMaskToolSettingChanged(Object sender, String maskId)
    {
        if (this._maskingMode == LightroomController.MaskingMode.None || this._maskingMode == LightroomController.MaskingMode.Masks)
        {
            this._maskingMode = String.IsNullOrEmpty(maskId) || maskId.EqualsNoCase(StringTable.Lookup(14520)) ? LightroomController.MaskingMode.None : LightroomController.MaskingMode.Masks;

            this.LoadActions();
            this.SelectAction(maskId);

            this.Draw();
        }
    }

    /// <summary>
    /// A tool selection matters only while tools are listed; in other modes the list holds masks or
    /// the placeholder.
    /// </summary>
    private void OnMaskToolSelected(Object sender, String maskToolId)
    {
        if (this._maskingMode == LightroomController.MaskingMode.MaskTools)
        {
            this.LoadActions();
            this.SelectAction(maskToolId);

            this.Draw();
        }
    }

    /// <summary>
    /// Rebuilds Actions for the current mode and picks the entry to highlight. None gets one
    /// placeholder. Masks lists every mask and targets the cached or first mask. MaskTools lists
    /// the cached mask's tools and targets the cached or first tool. An empty result is replaced by
    /// a mode-specific placeholder, so Adjustment has something to point at.
    /// </summary>
    private void LoadActions()
    {
        var idx = EmbeddedData.GetInt(1);

        switch (this._maskingMode)
        {
            case LightroomController.MaskingMode.None:
                base.Actions = new List<WheelToolGenericAction>
                {
                    this.CreateAction(StringTable.Lookup(14503), StringTable.Lookup(14503), String.Empty)
                }.ToArray();
                break;

            case LightroomController.MaskingMode.Masks:
                this.LoadMasks();

                var maskId = this.Controller.CachedMaskId;

                if (String.IsNullOrEmpty(maskId))
                {
                    // No mask is cached, so the first mask returned by the controller becomes the
                    // target.
                    var masks = this.Controller.GetMasks(EmbeddedData.GetInt(0) != 0);
                    maskId = masks?.FirstOrDefault()?.Id;
                }

                idx = this.GetActionIndex(maskId);

                if (base.Actions.Length < EmbeddedData.GetInt(0))
                {
                    base.Actions = new List<WheelToolGenericAction>
                    {
                        this.CreateAction(StringTable.Lookup(14576), StringTable.Lookup(14576), String.Empty)
                    }.ToArray();
                }
                break;

            case LightroomController.MaskingMode.MaskTools:
                var toolId = this.Controller.CachedMaskToolId;

                if (String.IsNullOrEmpty(toolId))
                {
                    var mask = this.Controller.GetCachedMask();

                    toolId = mask?.Tools?.FirstOrDefault()?.Id;

                    if (String.IsNullOrEmpty(toolId))
                    {
                        var allMasks = this.Controller.Masks;
                        // A null mask collection counts as having no masks.
                        var noMasks = allMasks == null ? EmbeddedData.GetInt(1) != 0 : allMasks.Count == EmbeddedData.GetInt(1);

                        if (noMasks)
                        {
                            base.Actions = Array.Empty<WheelToolGenericAction>();
                        }

                        // Leaves the switch with the default index; the list is emptied only when
                        // no masks exist at all, otherwise the previous list stays.
                        break;
                    }
                }

                var currentMask = this.Controller.GetCachedMask()?.Id;

                this.LoadMaskTools(currentMask);

                idx = this.GetActionIndex(toolId);

                if (base.Actions.Length < EmbeddedData.GetInt(0))
                {
                    base.Actions = new List<WheelToolGenericAction>
                    {
                        this.CreateAction(StringTable.Lookup(14571), StringTable.Lookup(14571), String.Empty)
                    }.ToArray();
                }
                break;
        }

        // Adjustment is set only when idx is inside the list, so a stale index never reads past
        // the end.
        if (base.Actions.Length >= idx + EmbeddedData.GetInt(0))
        {
            this.Adjustment = base.Actions[idx];
        }
    }

    /// <summary>
    /// Looks up any action parameter, whether a mask id or a tool id, in the current list.
    /// </summary>
    private void SelectAction(String actionParameter)
    {
        // Resolves the id first, then fills an empty list with a placeholder, so an id that is not
        // found still ends on a valid entry.
        var actionIndex = this.GetActionIndex(actionParameter);

        if (base.Actions.Length < EmbeddedData.GetInt(0))
        {
            base.Actions = new List<WheelToolGenericAction>
            {
                this.CreateAction(StringTable.Lookup(14431), StringTable.Lookup(14431), String.Empty)
            }.ToArray();
        }

        if (base.Actions.Length >= actionIndex + EmbeddedData.GetInt(0))
        {
            this.Adjustment = base.Actions[actionIndex];
        }
    }

    /// <summary>
    /// An empty id, or one not found at a position above the lower bound, maps to the default
    /// index. The match is by exact, case-sensitive string equality on ActionParameter.
    /// </summary>
    private Int32 GetActionIndex(String actionParameter)
    {
        if (String.IsNullOrEmpty(actionParameter))
        {
            return EmbeddedData.GetInt(1);
        }

        var actionIndex = base.Actions.IndexOf(action => action.ActionParameter == actionParameter);
        return actionIndex <= EmbeddedData.GetInt(1) ? EmbeddedData.GetInt(1) : actionIndex;
    }

    /// <summary>
    /// Tries one GetMasks flag, then falls back to the other when the first gives null or nothing.
    /// A null second result leaves Actions untouched, while an empty one produces an empty list.
    /// </summary>
    private void LoadMasks()
    {
        var actions = new List<WheelToolGenericAction>();

        var masks = this.Controller.GetMasks(EmbeddedData.GetInt(0) != 0);

        if (masks == null || !masks.Any())
        {
            masks = this.Controller.GetMasks(EmbeddedData.GetInt(1) != 0);

            if (masks == null)
            {
                return;
            }
        }

        foreach (var mask in masks)
        {
            actions.Add(this.CreateAction(mask.Name, mask.Name, mask.Id));
        }

        base.Actions = actions.ToArray();
    }

    /// <summary>
    /// Builds one action per tool of the given mask; a mask with no tools gives an empty list,
    /// which LoadActions then replaces with a placeholder.
    /// </summary>
    private void LoadMaskTools(String maskId)
    {
        var mask = this.Controller.GetCachedMask(maskId);
        var actions = new List<WheelToolGenericAction>();

        if (mask.Tools != null && mask.Tools.Any())
        {
            foreach (var tool in mask.Tools)
            {
                actions.Add(this.CreateAction(tool.Name, tool.Name, tool.Id));
            }
        }

        base.Actions = actions.ToArray();
    }

    #endregion

    #region Drawing

    /// <summary>
    /// The name goes into both the ActionString and the PluginAction; DrawTextItem recovers the
    /// displayed text from this ActionString. The parameter carries the mask or tool id that
    /// commits send to the controller.
    /// </summary>
    private WheelToolGenericAction CreateAction(String name, String description, String actionParameter) => new WheelToolGenericAction(
            new ActionString(base.Plugin.Name, name, actionParameter).ToString(),
            new PluginAction(
                EmbeddedData.GetInt(1) != 0,
                name,
                description,
                String.Empty,
                StringTable.Lookup(14452),
                EmbeddedData.GetInt(1) != 0,
                EmbeddedData.GetInt(1) != 0,
                new KeyboardShortcut(
                    new KeyboardKey(
                        (VirtualKeyCode)EmbeddedData.GetInt(1),
                        (ModifierKey)EmbeddedData.GetInt(1))),
                (String)null,
                (DeviceType)(-1)));

    /// <summary>
    /// Draws one list row if index lies inside Actions. Rows flagged for second text also draw mode
    /// labels, and for masks and tools they shorten long names. In None the main text size is
    /// overridden.
    /// </summary>
    private void DrawTextItem(Int32 index, Int32 y, Int32 textY, Int32 mainTextSize, Int32 secondTextSize, Boolean drawSecondText, BitmapBuilder bitmapBuilder)
    {
        if (index >= EmbeddedData.GetInt(1))
        {
            if (index < base.Actions.Length)
            {
                var value = new Zalbevan.CombinedString(base.Actions[index].ActionString).String2;

                // One table string is replaced by another in every displayed name.
                value = value.Replace(StringTable.Lookup(15254), StringTable.Lookup(15286));

                if (drawSecondText)
                {
                    switch (this._maskingMode)
                    {
                        case LightroomController.MaskingMode.None:
                            mainTextSize = EmbeddedData.GetInt(39);
                            bitmapBuilder.DrawText(StringTable.Lookup(15304), EmbeddedData.GetInt(1), EmbeddedData.GetInt(349), EmbeddedData.GetInt(374), EmbeddedData.GetInt(369), new BitmapColor(EmbeddedData.GetInt(375), EmbeddedData.GetInt(3), EmbeddedData.GetInt(376)),
                                EmbeddedData.GetInt(377), EmbeddedData.GetInt(357), EmbeddedData.GetInt(3));
                            break;

                        case LightroomController.MaskingMode.Masks:
                            bitmapBuilder.DrawText(StringTable.Lookup(15304), EmbeddedData.GetInt(1), EmbeddedData.GetInt(349), EmbeddedData.GetInt(374), EmbeddedData.GetInt(369), new BitmapColor(EmbeddedData.GetInt(375), EmbeddedData.GetInt(3), EmbeddedData.GetInt(376)),
                                EmbeddedData.GetInt(377), EmbeddedData.GetInt(357), EmbeddedData.GetInt(3));

                            bitmapBuilder.DrawText(StringTable.Lookup(15338), EmbeddedData.GetInt(1), EmbeddedData.GetInt(349), EmbeddedData.GetInt(336), EmbeddedData.GetInt(321), new BitmapColor(EmbeddedData.GetInt(375), EmbeddedData.GetInt(3), EmbeddedData.GetInt(376)), EmbeddedData.GetInt(377),
                                EmbeddedData.GetInt(357), EmbeddedData.GetInt(3));

                            // Names longer than an embedded limit are cut to an embedded length,
                            // trimmed, and suffixed with "[...]"; MaskTools below uses a different
                            // limit.
                            value = value.Length > EmbeddedData.GetInt(34) ? (value.Substring(EmbeddedData.GetInt(1), EmbeddedData.GetInt(23)).TrimEnd() + "[...]") : value;
                            break;

                        case LightroomController.MaskingMode.MaskTools:
                            bitmapBuilder.DrawText(StringTable.Lookup(15338), EmbeddedData.GetInt(1), EmbeddedData.GetInt(349), EmbeddedData.GetInt(336), EmbeddedData.GetInt(321), new BitmapColor(EmbeddedData.GetInt(375), EmbeddedData.GetInt(3), EmbeddedData.GetInt(376)), EmbeddedData.GetInt(377),
                                EmbeddedData.GetInt(357), EmbeddedData.GetInt(3));

                            value = value.Length > EmbeddedData.GetInt(363) ? (value.Substring(EmbeddedData.GetInt(1), EmbeddedData.GetInt(23)).TrimEnd() + "[...]") : value;
                            break;
                    }
                }

                // secondTextSize is not used as a text size here; it is passed as the second
                // argument when the text colour is built from white.
                bitmapBuilder.DrawText(value, EmbeddedData.GetInt(1), y, EmbeddedData.GetInt(378), textY, new BitmapColor(BitmapColor.White, secondTextSize), mainTextSize, EmbeddedData.GetInt(357), EmbeddedData.GetInt(3));
            }
        }
    }

    #endregion
}
