// Stand-in for the Zalbevan host SDK: the client application that the host watches for a plug-in,
// the Adobe product list and the Windows registry. Keys are printed instead of sent, and the
// registry finds nothing.
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public class ClientApplicationChangedEventArgs : EventArgs
    {
    }

    public abstract class ClientApplication
    {
        private Int32 watching;
        private Boolean active;

        public event EventHandler<ClientApplicationChangedEventArgs> ApplicationStopped;

        protected virtual Boolean IsProcessNameSupported(String processName) => false;

        public Boolean IsRunning()
        {
            var process = this.FindProcess();
            if (process == null)
            {
                return false;
            }

            // The first time the process is found, a watcher raises ApplicationStopped when it ends.
            if (Interlocked.Exchange(ref this.watching, 1) == 0)
            {
                Helpers.StartNewTask(() => this.WatchProcess(process.Id), TaskCreationOptions.LongRunning);
            }

            return true;
        }

        private Process FindProcess() => Process.GetProcesses().FirstOrDefault(process =>
        {
            try
            {
                return this.IsProcessNameSupported(process.ProcessName);
            }
            catch (InvalidOperationException)
            {
                // The process ended while the list was read.
                return false;
            }
        });

        private static Boolean IsAlive(Int32 processId)
        {
            try
            {
                return !Process.GetProcessById(processId).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private void WatchProcess(Int32 processId)
        {
            while (IsAlive(processId))
            {
                Thread.Sleep(200);
            }

            this.active = false;
            this.watching = 0;
            this.ApplicationStopped?.Invoke(this, new ClientApplicationChangedEventArgs());
        }

        public Boolean IsActive() => this.active;

        public void Activate()
        {
            this.active = true;
            Console.WriteLine("[host] activate client application");
        }

        public void SendKeyboardShortcut(VirtualKeyCode keyCode, ModifierKey modifiers) =>
            Console.WriteLine($"[host] keys: {modifiers}+{keyCode}");

        public void SendKeyboardShortcut(Char key, ModifierKey modifiers) =>
            Console.WriteLine($"[host] keys: {modifiers}+{key}");
    }

    public class AdobeProduct
    {
        public String Name { get; set; }

        public String BuildVersion { get; set; }

        public String InstallationDirectory { get; set; }

        public String ExecutableFilePath { get; set; }
    }

    /// <summary>
    /// Reads the JSON list of installed Adobe products from the host's data folder. The list stands
    /// in for the one that Adobe's installer keeps.
    /// </summary>
    public class AdobeProducts
    {
        private List<AdobeProduct> products = new List<AdobeProduct>();

        public static String FilePath => Path.Combine(Helpers.GetZalbevanDataDirectory(), "AdobeProducts.json");

        public void Read() =>
            this.products = JsonHelpers.DeserializeAnyObject<List<AdobeProduct>>(IoHelpers.ReadTextFile(FilePath)) ?? new List<AdobeProduct>();

        public IEnumerable<AdobeProduct> GetProducts(String name) => this.products.Where(product => product.Name == name);

        public AdobeProduct GetProduct(String name) => this.GetProducts(name).FirstOrDefault();
    }

    public abstract class AdobeClientApplication : ClientApplication
    {
        private readonly String productName;

        protected AdobeClientApplication(String productName) => this.productName = productName;

        public IEnumerable<AdobeProduct> AllInstalledVersions
        {
            get
            {
                var products = new AdobeProducts();
                products.Read();
                return products.GetProducts(this.productName).ToList();
            }
        }

        public AdobeProduct LatestInstalledVersion =>
            this.AllInstalledVersions.OrderByDescending(product => Version.TryParse(product.BuildVersion, out var version) ? version : new Version()).FirstOrDefault();
    }

    public enum Registry64Hive
    {
        ClassesRoot,
        CurrentUser,
        LocalMachine
    }

    public static class Registry64
    {
        /// <summary>
        /// There is no Windows registry here: every value is missing.
        /// </summary>
        public static Object ReadValue(Registry64Hive hive, String keyPath, Object defaultValue) => defaultValue;
    }
}
