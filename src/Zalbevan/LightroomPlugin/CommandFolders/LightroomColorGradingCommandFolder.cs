/*
 * Offers one button per entry of ActionNames.COLOR_WHEELS_NAMES and shows each with its first
 * character upper-cased. A press passes the raw name to the color-grading set action.
 */
namespace Zalbevan.LightroomPlugin.CommandFolders
{
    public class LightroomColorGradingCommandFolder : Zalbevan.PluginDynamicFolder
    {
        public LightroomColorGradingCommandFolder()
        {
            this.SetSupportedModes(new List<String> { ActionNames.COLORGRADING_SET });

            this.DisplayName = ActionNames.FOLDER_DISPLAY_NAME;
            this.GroupName = ActionNames.FOLDER_GROUP_NAME;
        }

        public override IEnumerable<String> GetButtonPressActionNames(DeviceType deviceType) => ActionNames.COLOR_WHEELS_NAMES.Select(this.CreateCommandName);

        public override String GetCommandDisplayName(String commandParameter, PluginImageSize imageSize) => commandParameter.FirstCharToUpper();

        /// <summary>
        /// The parameter is forwarded unchanged; only the displayed text is capitalized.
        /// </summary>
        public override void RunCommand(string commandParameter) => base.Plugin.RunCommand(ActionNames.COLORGRADING_SET, commandParameter);
    }
}
