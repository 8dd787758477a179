// Example host: does the Zalbevan device service's part for the Lightroom plug-in, and no more.
// It creates the application and the plug-in, hands the plug-in to every folder and wheel tool in
// the plug-in assembly, calls Load(), then runs one command a line from standard input.
namespace PluginHost
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Zalbevan;
    using Zalbevan.Devices.Zalbevan2Devices;
    using Zalbevan.LightroomPlugin;

    /// <summary>
    /// Owns one plug-in, the folders and wheel tools built for it, and the wheel tool chosen last;
    /// Main creates one Host, loads it once, then hands it every input line.
    /// </summary>
    public sealed class Host
    {
        /// <summary>
        /// Set only by the "wheel" command. The encoder, touch and stop commands use it as it
        /// stands, so sending them before any "wheel" throws a NullReferenceException, which Main
        /// prints as an error line.
        /// </summary>
        private WheelTool activeWheelTool;

        public Host()
        {
            this.Plugin = new LightroomPlugin { ClientApplication = new LightroomApplication() };
            // Abstract types are left out because Activator.CreateInstance cannot build them. Each
            // remaining type that derives from a folder or wheel tool needs a public parameterless
            // constructor, or the Host constructor throws.
            var types = this.Plugin.Assembly.GetTypes().Where(type => !type.IsAbstract).ToList();
            this.Folders = types.Where(type => type.IsSubclassOf(typeof(PluginDynamicFolder)))
                .Select(type => (PluginDynamicFolder)Activator.CreateInstance(type)).ToList();
            this.WheelTools = types.Where(type => type.IsSubclassOf(typeof(WheelTool)))
                .Select(type => (WheelTool)Activator.CreateInstance(type)).ToList();
            // The plug-in is assigned only after every instance is built, so folder and wheel tool
            // constructors still see a null Plugin.
            this.Folders.ForEach(folder => folder.Plugin = this.Plugin);
            this.WheelTools.ForEach(wheelTool => wheelTool.Plugin = this.Plugin);
        }

        public LightroomPlugin Plugin { get; }

        public List<PluginDynamicFolder> Folders { get; }

        public List<WheelTool> WheelTools { get; }

        public void Load() => this.Plugin.Load();

        /// <summary>
        /// Runs one command line and returns what comes back.
        /// </summary>
        public String Execute(String line)
        {
            // Runs of spaces count as one separator, so "run  x" and "run x" give the same words.
            // A missing argument (for example a bare "adjust") makes words[1] throw
            // IndexOutOfRangeException, which Main reports.
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Joins the words from index onward with single spaces, or gives null when there are
            // none: for "run lr_zoom a  b", Rest(2) is "a b" and Rest(4) is null.
            String Rest(Int32 index) => words.Length > index ? String.Join(" ", words.Skip(index)) : null;

            // An empty or all-space line leaves words empty, so FirstOrDefault gives null and the
            // default case answers.
            switch (words.FirstOrDefault())
            {
                case "run":
                    this.Plugin.RunCommand(words[1], Rest(2));
                    return "ok";
                case "adjust":
                    // words[2] must parse as an Int32, for example "adjust Contrast -5"; anything
                    // else throws FormatException.
                    this.Plugin.ApplyAdjustment(words[1], null, Int32.Parse(words[2]));
                    return "ok";
                case "params":
                    // A null answer from the plug-in prints as an empty line, not as an error.
                    return String.Join(Environment.NewLine, this.Plugin.GetActionParameterValues(words[1]) ?? Array.Empty<PluginActionParameter>());
                case "param":
                    return this.Plugin.GetActionParameterValue(words[1], Rest(2))?.ToString() ?? "none";
                case "value":
                    return this.Plugin.GetAdjustmentValue(words[1], null, out _, out var valueString) ? valueString : "none";
                case "mode":
                    return this.Plugin.SetCurrentMode(words[1]).ToString();
                case "folder":
                    var folder = this.FindFolder(words[1]);
                    // Each button action name is split as a CombinedString, and its third part
                    // onward is passed as the command parameter to ask the folder for its display
                    // name.
                    return String.Join(Environment.NewLine, folder.GetButtonPressActionNames(DeviceType.Console)
                        .Select(name => folder.GetCommandDisplayName(new CombinedString(name).String3, PluginImageSize.Width90)));
                case "press":
                    this.FindFolder(words[1]).RunCommand(Rest(2));
                    return "ok";
                case "wheel":
                    // Matches either the type name in the first argument or the tool Name equal to
                    // the whole rest of the line, so "wheel Lightroom Wheel Tool" works. Single
                    // throws when no tool or more than one tool matches.
                    this.activeWheelTool = this.WheelTools.Single(tool => tool.GetType().Name == words[1] || tool.Name == Rest(1));
                    this.activeWheelTool.StartTool();
                    return this.activeWheelTool.LastImage?.ToString();
                case "encoder":
                    // "encoder -3 fn" sends a delta of -3 with the flag true; any other text after
                    // the number, or none, sends false.
                    this.activeWheelTool.ProcessEncoderEvent(new DeviceEncoderEvent(Int32.Parse(words[1]), Rest(2) == "fn"));
                    return this.activeWheelTool.LastImage?.ToString();
                case "touch":
                    // Expects "touch <type> a b c d": the type is parsed ignoring case, and the
                    // four numbers go to the event in order. Fewer numbers throw
                    // IndexOutOfRangeException; extra ones are ignored.
                    var numbers = words.Skip(2).Select(Int32.Parse).ToArray();
                    this.activeWheelTool.ProcessTouchEvent(new DeviceTouchEvent(Enum.Parse<DeviceTouchEventType>(words[1], true), numbers[0], numbers[1], numbers[2], numbers[3]));
                    return this.activeWheelTool.LastImage?.ToString();
                case "stop":
                    this.activeWheelTool.StopTool();
                    return this.activeWheelTool.LastImage?.ToString();
                case "install":
                    return this.Plugin.Install().ToString();
                case "uninstall":
                    return this.Plugin.Uninstall().ToString();
                case "quit":
                    this.Plugin.Unload();
                    return "unloaded";
                default:
                    return "unknown command: " + line;
            }
        }

        /// <summary>
        /// Folder names are matched exactly; no match, or two folders with the same name, throws
        /// InvalidOperationException.
        /// </summary>
        private PluginDynamicFolder FindFolder(String name) => this.Folders.Single(folder => folder.Name == name);

        public static void Main()
        {
            var host = new Host();
            host.Load();

            String line;
            // Ends at end of input. Only a line that reads exactly "quit" after trimming also ends
            // the loop, after Execute has unloaded the plug-in.
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }

                try
                {
                    Console.WriteLine(host.Execute(line));
                }
                catch (Exception exception)
                {
                    // Any failure from one command is printed as a line, and reading continues
                    // with the next line.
                    Console.WriteLine($"error: {exception.GetType().Name}: {exception.Message}");
                }

                if (line.Trim() == "quit")
                {
                    break;
                }
            }
        }
    }
}
