/*
 * Lists one button for every tool of every mask the controller reports, each labelled as mask
 * name, separator, tool name, and caches the masks. On a press, the controller splits that label
 * with the same separator, checks it against the cached masks to get a mask id and a tool id, and
 * then sends select-mask followed by select-mask-tool.
 */
namespace Zalbevan.LightroomPlugin.CommandFolders
{
    public class LightroomSelectMaskingToolCommandFolder : Zalbevan.PluginDynamicFolder
    {
        /// <summary>
        /// Masks from the last non-empty listing; presses are resolved only against this list.
        /// </summary>
        private List<Mask> AvailableMasks;

        /// <summary>
        /// Shared by the label built in GetButtonPressActionNames and the parsing in
        /// TryFindMaskTool, so both sides use the same text; for example, mask "Mask 1" with tool
        /// "Brush" becomes "Mask 1 - Brush".
        /// </summary>
        private readonly String ToolNameSeparator;

        private Zalbevan.LightroomPlugin.LightroomPlugin LightroomPlugin()
        {
            return base.Plugin as Zalbevan.LightroomPlugin.LightroomPlugin;
        }

        public LightroomSelectMaskingToolCommandFolder()
        {
            this.ToolNameSeparator = " - ";
            this.SetSupportedModes(new List<String> { ActionNames.SELECT_MASK_TOOL_BY_MASK });

            var localization = base.Plugin?.Localization;
            if (localization != null)
            {
                this.DisplayName = localization.GetString("Select Mask Tool");
                this.GroupName = localization.GetString("Masking");
            }
            else
            {
                this.DisplayName = "Select Mask Tool";
                this.GroupName = "Masking";
            }
        }

        public override IEnumerable<String> GetButtonPressActionNames(DeviceType deviceType)
        {
            var actionNames = new List<String>();

            var availableMasks = this.LightroomPlugin()?.Controller.GetMasks(false);
            if (availableMasks == null || availableMasks.Any() == false)
            {
                return new List<String>();
            }
            this.AvailableMasks = availableMasks;
            foreach (var mask in availableMasks)
            {
                // A mask whose Tools list is empty adds no buttons, so a mask can be cached yet
                // not appear in the folder.
                foreach (var tool in mask.Tools)
                {
                    actionNames.Add(this.CreateCommandName($"{mask.Name}{this.ToolNameSeparator}{tool.Name}"));
                }

            }

            return actionNames;
        }

        public override String GetCommandDisplayName(String commandParameter, PluginImageSize imageSize) => commandParameter;

        public override void RunCommand(string actionParameter) => this.SelectMaskingToolByMask(actionParameter);

        private void SelectMaskingToolByMask(String maskAndToolName)
        {
            // A false result, when the label cannot be split or no cached mask and tool match,
            // skips both commands.
            if (!this.LightroomPlugin().Controller.TryFindMaskTool(
                maskAndToolName,
                this.ToolNameSeparator,
                this.AvailableMasks,
                out var maskId,
                out var toolId))
            {
                return;
            }

            // Both ids come from the single lookup above; the mask command is sent before the tool
            // command.
            this.LightroomPlugin().RunCommand(ActionNames.SELECT_MASK, maskId);
            this.LightroomPlugin().RunCommand(ActionNames.SELECT_MASK_TOOL, toolId);
        }

        public override IEnumerable<String> GetWheelToolNames(DeviceType deviceType) =>
            new String[] { RegisteredPlugins.LIGHTROOM_WHEEL_SELECT_MASK_TOOL_BY_MASK_TOOL };
    }
}
