namespace Zalbevan.LightroomPlugin
{
    using System;

    /// <summary>
    /// Texts and scripts that the plug-in shows or sends. A localized shortcut is a key of
    /// Lightroom's translation file, the key separator, then the default shortcut.
    /// </summary>
    public static class BezelMessages
    {
        public const String ResetAll = "$$$/AgDevelop/Menu/Settings/ResetAll/Key=Ctrl + Shift + R";
        public const String SetHome = "$$$/AgDevelop/Menu/Settings/SetDefault/Key=Ctrl + Shift + H";
        public const String ResetToCamera = "$$$/AgDevelop/Menu/Settings/ResetToCamera/Key=Ctrl + Alt + R";
        public const String AdvanceFilmstripAutomatically = "$$$/AgLibrary/Menu/Photo/AutoAdvance/Key=Ctrl + Right";
        public const String ToggleDevelopModule = "$$$/AgApplication/Menu/Window/Develop/Key=D";
        public const String ColorgradingWheelIsInAdvanced = "$$$/AgDevelop/Menu/ColorGrading/Advanced/Key=Ctrl + Alt + G";

        public const String EnableValueTracking = "require'LOC_ExtensionsFunctions':setValueSync(true) LrDialogs.showBezel(\"Value sync on\")";
        public const String DisableValueTracking = "require'LOC_ExtensionsFunctions':setValueSync(false) LrDialogs.showBezel(\"Value sync off\")";

        public const String NameDebounceConfigFile = "DebounceInMs.txt";
        public const Int32 DefaultDebounceInMs = 300;

        /// <summary>
        /// The folder in the application data folder where the Lightroom-side plug-in writes its log.
        /// </summary>
        public const String FolderName = "Zalbevan";
    }
}
