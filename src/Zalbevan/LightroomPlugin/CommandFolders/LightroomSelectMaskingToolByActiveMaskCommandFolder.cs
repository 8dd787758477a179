/*
 * Lists the tools of the controller's cached active mask as buttons. On a press, the pressed tool
 * name is turned back into a tool id through the controller, and the select-mask-tool action runs
 * with that id. The mask read while listing is kept in ActiveMask, so a press is resolved against
 * the tools that were shown rather than a newly read mask.
 */
namespace Zalbevan.LightroomPlugin.CommandFolders
{
    public class LightroomSelectMaskingToolByActiveMaskCommandFolder : Zalbevan.PluginDynamicFolder
    {
        /// <summary>
        /// Overwritten on every listing, including with null when no mask is cached.
        /// </summary>
        private Mask ActiveMask;

        private Zalbevan.LightroomPlugin.LightroomPlugin LightroomPlugin()
        {
            return base.Plugin as Zalbevan.LightroomPlugin.LightroomPlugin;
        }

        public LightroomSelectMaskingToolByActiveMaskCommandFolder()
        {
            this.SetSupportedModes(new List<String> { ActionNames.SELECT_MASK_TOOL_BY_ACTIVE_MASK });

            var localization = base.Plugin?.Localization;
            if (localization != null)
            {
                this.DisplayName = localization.GetString("Select Tool of Active Mask");
                this.GroupName = localization.GetString("Masking");
            }
            else
            {
                this.DisplayName = "Select Tool of Active Mask";
                this.GroupName = "Masking";
            }
        }

        public override IEnumerable<String> GetButtonPressActionNames(DeviceType deviceType)
        {
            var actionNames = new List<String>();
            // Reads the controller's cached mask instead of querying again; if the plugin is not a
            // LightroomPlugin, this is null too.
            var mask = this.LightroomPlugin()?.Controller.GetCachedMask();
            ActiveMask = mask;

            // ActiveMask is assigned before this check, so a mask without tools is still
            // remembered but produces no buttons.
            if (mask == null || mask.Tools == null)
            {
                return actionNames;
            }

            foreach (var tool in mask.Tools)
            {
                actionNames.Add(this.CreateCommandName(tool.Name));
            }

            return actionNames;
        }

        public override String GetCommandDisplayName(String commandParameter, PluginImageSize imageSize) => commandParameter;

        public override void RunCommand(string actionParameter) => this.SelectMaskingToolByActiveMask(actionParameter);

        private void SelectMaskingToolByActiveMask(String toolName)
        {
            // The displayed tool name is mapped back to an id within ActiveMask's tools; if it
            // cannot be mapped, or no buttons were listed yet, nothing runs.
            if (!this.LightroomPlugin().Controller.TryFindToolIdByName(toolName, ActiveMask?.Tools, out String id))
            {
                return;
            }

            this.LightroomPlugin()?.RunCommand(ActionNames.SELECT_MASK_TOOL, id);
        }

        /// <summary>
        /// Uses the same wheel tool name as LightroomSelectMaskingToolCommandFolder.
        /// </summary>
        public override IEnumerable<String> GetWheelToolNames(DeviceType deviceType) =>
            new String[] { RegisteredPlugins.LIGHTROOM_WHEEL_SELECT_MASK_TOOL_BY_MASK_TOOL };
    }
}
