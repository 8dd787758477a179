/*
 * Builds one button per mask returned by the controller's GetMasks(false) and caches that list. On
 * a press, the pressed name is matched against the cached list and the select-mask action runs
 * with the matched mask's id. The cache links the two steps: presses resolve only against the
 * masks seen by the last listing that found any.
 */
namespace Zalbevan.LightroomPlugin.CommandFolders
{
    public class LightroomSelectMaskCommandFolder : Zalbevan.PluginDynamicFolder
    {
        /// <summary>
        /// Filled only by GetButtonPressActionNames when masks are found; a null or empty result
        /// leaves the previous list in place.
        /// </summary>
        private List<Mask> AvailableMasks;

        private Zalbevan.LightroomPlugin.LightroomPlugin LightroomPlugin() => base.Plugin as Zalbevan.LightroomPlugin.LightroomPlugin;

        public LightroomSelectMaskCommandFolder()
        {
            this.SetSupportedModes(new List<String> { ActionNames.CHANGE_MASK });

            var localization = base.Plugin?.Localization;
            if (localization != null)
            {
                this.DisplayName = localization.GetString("Select Mask");
                this.GroupName = localization.GetString("Masking");
            }
            else
            {
                this.DisplayName = "Select Mask";
                this.GroupName = "Masking";
            }
        }

        public override IEnumerable<String> GetButtonPressActionNames(DeviceType deviceType)
        {
            var maskList = new List<String>();

            // The null-conditional gives null when the plugin is not a LightroomPlugin, which is
            // handled the same as having no masks.
            var availableMasks = this.LightroomPlugin()?.Controller.GetMasks(false);
            if (availableMasks == null || availableMasks.Any() == false)
            {
                return new List<String>();
            }

            this.AvailableMasks = availableMasks;

            foreach (var mask in availableMasks)
            {
                // Buttons carry the mask name, not the id; if two masks share a name, a press
                // resolves to the first of them in the list.
                maskList.Add(this.CreateCommandName(mask.Name));

            }

            return maskList;
        }

        public override String GetCommandDisplayName(String commandParameter, PluginImageSize imageSize) => commandParameter;

        public override void RunCommand(string actionParameter) => this.SelectMask(actionParameter);

        private void SelectMask(String maskName)
        {
            if (!this.TryResolveMaskId(maskName, out var id))
            {
                return;
            }

            this.LightroomPlugin()?.RunCommand(ActionNames.SELECT_MASK, id);
        }

        /// <summary>
        /// Linear scan that stops at the first name match. When nothing matches, id stays empty and
        /// the result is false.
        /// </summary>
        private bool TryResolveMaskId(string maskName, out string id)
        {
            var result = false;
            id = string.Empty;
            foreach (var mask in AvailableMasks)
            {
                if (mask.Name != maskName)
                {
                    continue;
                }

                id = mask.Id;
                result = true;
                break;
            }

            return result;
        }

        public override IEnumerable<String> GetWheelToolNames(DeviceType deviceType) =>
            new String[] { RegisteredPlugins.LIGHTROOM_WHEEL_SELECT_MASK_TOOL };
    }
}
