// Stand-in for the Zalbevan host SDK: helpers, extensions, tracing, localization and the host's
// own windows. Files follow HOME and the XDG_* variables; JSON goes through Newtonsoft.
namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Threading.Tasks;

    using Newtonsoft.Json;

    public static class Helpers
    {
        public static Boolean IsWindows() => OperatingSystem.IsWindows();

        public static Boolean IsMacintosh() => OperatingSystem.IsMacOS();

        public static Task StartNewTask(Action action) => Task.Factory.StartNew(action);

        public static Task StartNewTask(Action action, TaskCreationOptions options) => Task.Factory.StartNew(action, options);

        public static String GetZalbevanDataDirectory() =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Zalbevan");
    }

    public static class IoHelpers
    {
        public static Boolean EnsureFileDirectoryExists(String filePath)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                return true;
            }
            catch (Exception exception)
            {
                Tracer.Warning(exception, "Cannot create the folder of " + filePath);
                return false;
            }
        }

        public static void WriteTextFile(String filePath, String text) => File.WriteAllText(filePath, text);

        public static String ReadTextFile(String filePath) => File.Exists(filePath) ? File.ReadAllText(filePath) : null;
    }

    public static class JsonHelpers
    {
        public static Boolean TryDeserializeAnyObject<T>(String json, out T obj)
        {
            try
            {
                obj = JsonConvert.DeserializeObject<T>(json ?? String.Empty);
                return obj != null;
            }
            catch (JsonException)
            {
                obj = default;
                return false;
            }
        }

        public static Boolean TryDeserializeObject<T>(String json, out T obj) => TryDeserializeAnyObject(json, out obj);

        public static T DeserializeAnyObject<T>(String json) => TryDeserializeAnyObject(json, out T obj) ? obj : default;
    }

    public static class StringExtensions
    {
        public static Boolean EqualsNoCase(this String text, String other) => String.Equals(text, other, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The start of a long text, for traces.
        /// </summary>
        public static String GetExtract(this String text) => text.Length > 200 ? text.Substring(0, 200) + "..." : text;

        public static String FirstCharToUpper(this String text) => String.IsNullOrEmpty(text) ? text : Char.ToUpper(text[0]) + text.Substring(1);
    }

    public static class SocketExtensions
    {
        public static Int32 GetLocalPort(this Socket socket) => (socket.LocalEndPoint as IPEndPoint)?.Port ?? -1;

        public static Int32 GetRemotePort(this Socket socket) => (socket.RemoteEndPoint as IPEndPoint)?.Port ?? -1;
    }

    public static class ArrayExtensions
    {
        public static Int32 IndexOf<T>(this T[] array, Predicate<T> match) => Array.FindIndex(array, match);
    }

    /// <summary>
    /// Files in a folder are the resources whose logical name starts with that folder and a '/'.
    /// </summary>
    public static class AssemblyExtensions
    {
        public static String[] GetFilesInFolder(this Assembly assembly, String folder) =>
            assembly.GetManifestResourceNames().Where(name => name.StartsWith(folder + "/")).ToArray();

        public static void ExtractFile(this Assembly assembly, String resourceName, String filePath)
        {
            IoHelpers.EnsureFileDirectoryExists(filePath);
            using var resource = assembly.GetManifestResourceStream(resourceName);
            using var file = File.Create(filePath);
            resource.CopyTo(file);
        }
    }

    /// <summary>
    /// Writes to standard error, and to a log file in the log folder while the environment variable
    /// ZALBEVAN_LOG_TO_FILE is 1.
    /// </summary>
    public static class Tracer
    {
        private static readonly Object fileLock = new Object();

        public static Boolean IsLogFileEnabled() => Environment.GetEnvironmentVariable("ZALBEVAN_LOG_TO_FILE") == "1";

        public static String GetLogFileDirectory() => Path.Combine(Helpers.GetZalbevanDataDirectory(), "Logs");

        public static String GetDateTime() => DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");

        public static void Trace(String message) => Write("trace", message);

        public static void Trace(String message, Exception exception) => Write("trace", message, exception);

        public static void Trace(Exception exception, String message) => Write("trace", message, exception);

        public static void Verbose(String message) => Write("verbose", message);

        public static void Verbose(Exception exception, String message) => Write("verbose", message, exception);

        public static void Warning(String message) => Write("warning", message);

        public static void Warning(String message, Exception exception) => Write("warning", message, exception);

        public static void Warning(Exception exception, String message) => Write("warning", message, exception);

        public static void Error(Exception exception, String message) => Write("error", message, exception);

        private static void Write(String level, String message, Exception exception = null)
        {
            var line = $"[{level}] {message}" + (exception == null ? "" : $" ({exception.GetType().Name}: {exception.Message})");
            Console.Error.WriteLine(line);
            if (IsLogFileEnabled())
            {
                lock (fileLock)
                {
                    Directory.CreateDirectory(GetLogFileDirectory());
                    File.AppendAllText(Path.Combine(GetLogFileDirectory(), "Zalbevan.log"), line + Environment.NewLine);
                }
            }
        }
    }

    /// <summary>
    /// The host's translations are not here: every text is its own translation.
    /// </summary>
    public class LocalizationEngine
    {
        public const String DefaultLanguage = "en";

        public String CurrentLanguage { get; private set; } = DefaultLanguage;

        public Boolean SetCurrentLanguage(String language)
        {
            if (String.IsNullOrEmpty(language))
            {
                return false;
            }

            this.CurrentLanguage = language;
            return true;
        }

        public String GetString(String text) => text;
    }

    public class NativeGui
    {
        public void OpenConfigurationWindow() => Console.WriteLine("[host] open configuration window");
    }
}
