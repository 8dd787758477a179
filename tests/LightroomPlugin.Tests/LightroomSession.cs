// Every test points HOME at its own folder and starts its own Lightroom stand-in, so they run
// one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace LightroomPlugin.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using Newtonsoft.Json;

    using PluginHost;

    using Xunit;

    /// <summary>
    /// One test's world: HOME and the XDG folders in a temporary folder, the Lightroom stand-in
    /// running as its own process, and the plug-in created and loaded by the example host.
    /// </summary>
    public sealed class LightroomSession : IDisposable
    {
        public const String MasksJson =
            "[{\"Id\":\"m1\",\"Name\":\"Sky\",\"Tools\":[{\"Id\":\"t1\",\"Name\":\"Brush 1\"},{\"Id\":\"t2\",\"Name\":\"Gradient 1\"}]}," +
            "{\"Id\":\"m2\",\"Name\":\"Person\",\"Tools\":[{\"Id\":\"t3\",\"Name\":\"People 1\"}]}," +
            "{\"Id\":\"m3\",\"Name\":\"Background\",\"Tools\":[{\"Id\":\"t4\",\"Name\":\"Brush 2\"}]}]";

        private static readonly String[] environmentNames = { "HOME", "XDG_CONFIG_HOME", "XDG_DATA_HOME", "XDG_CACHE_HOME" };

        private readonly Dictionary<String, String> savedEnvironment;
        private readonly String savedDirectory;
        private readonly TextWriter savedOut;
        private readonly StringWriter output = new StringWriter();
        private readonly List<String> requests = new List<String>();
        private readonly Dictionary<String, String> replies = new Dictionary<String, String>
        {
            { "versionTable", "13.1" },
            { "getLocale", "English" },
            { "getcurrentmodulename", "develop" },
            { "developPresetFolders", "[{\"FolderName\":\"Portrait\",\"Name\":\"Warm\",\"UUID\":\"uuid-warm\"},{\"FolderName\":\"Portrait\",\"Name\":\"Cold\",\"UUID\":\"uuid-cold\"}]" },
            { "LOC_mask_lrdata", MasksJson }
        };

        private Process lightroom;
        private Boolean unloaded;

        static LightroomSession()
        {
            // Each loaded plug-in holds a pool thread for its connection, and one unloaded while
            // Lightroom is away holds it a moment longer. On two cores the pool would grow too
            // slowly for the stand-in's output readers, and the tests' timing would drift.
            ThreadPool.SetMinThreads(16, 16);
        }

        public LightroomSession(Dictionary<String, String> replies = null, Action<String> prepareHome = null, Boolean load = true)
        {
            this.savedEnvironment = environmentNames.ToDictionary(name => name, Environment.GetEnvironmentVariable);
            this.savedDirectory = Environment.CurrentDirectory;
            this.Home = Directory.CreateTempSubdirectory("lightroom-test-").FullName;
            Environment.SetEnvironmentVariable("HOME", this.Home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", this.ConfigDirectory);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(this.Home, ".local", "share"));
            Environment.SetEnvironmentVariable("XDG_CACHE_HOME", Path.Combine(this.Home, ".cache"));
            Directory.CreateDirectory(this.ConfigDirectory);
            Directory.CreateDirectory(Path.Combine(this.Home, ".local", "share"));
            // Paths that the plug-in builds from an empty folder are relative; they land here.
            Environment.CurrentDirectory = this.Home;

            foreach (var reply in replies ?? new Dictionary<String, String>())
            {
                this.replies[reply.Key] = reply.Value;
            }

            prepareHome?.Invoke(this.Home);

            this.savedOut = Console.Out;
            Console.SetOut(TextWriter.Synchronized(this.output));

            this.StartLightroom();
            this.Host = new Host();
            if (load)
            {
                this.Host.Load();
                this.WaitForOutput("plug-in actions changed", 15000);
            }
        }

        public String Home { get; }

        /// <summary>
        /// The user's application data folder, as Environment.SpecialFolder.ApplicationData finds it.
        /// </summary>
        public String ConfigDirectory => Path.Combine(this.Home, ".config");

        public Host Host { get; }

        public String Output
        {
            get
            {
                lock (this.output)
                {
                    return this.output.ToString();
                }
            }
        }

        /// <summary>
        /// How often the plug-in has told the host that its actions changed.
        /// </summary>
        public Int32 ActionsChangedCount => this.Output.Split("plug-in actions changed").Length - 1;

        public List<String> AllRequests
        {
            get
            {
                lock (this.requests)
                {
                    return this.requests.ToList();
                }
            }
        }

        public void StartLightroom()
        {
            var repliesFile = Path.Combine(this.Home, "replies.json");
            File.WriteAllText(repliesFile, JsonConvert.SerializeObject(this.replies));
            var listening = new ManualResetEventSlim();
            var startInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "Lightroom.Bin.x86_64"), repliesFile)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            this.lightroom = new Process { StartInfo = startInfo };
            this.lightroom.OutputDataReceived += (sender, e) =>
            {
                if (e.Data?.StartsWith("request: ") == true)
                {
                    lock (this.requests)
                    {
                        this.requests.Add(e.Data.Substring("request: ".Length));
                    }
                }
                else if (e.Data?.Contains("listening") == true)
                {
                    listening.Set();
                }
            };
            this.lightroom.ErrorDataReceived += (sender, e) => { };
            this.lightroom.Start();
            this.lightroom.BeginOutputReadLine();
            this.lightroom.BeginErrorReadLine();
            Assert.True(listening.Wait(15000), "The Lightroom stand-in did not start");
        }

        /// <summary>
        /// Starts Lightroom again and waits until the plug-in has connected to it and told the host.
        /// </summary>
        public void RestartLightroom()
        {
            var connections = this.ActionsChangedCount;
            this.StartLightroom();
            this.WaitFor(() => this.ActionsChangedCount > connections, 15000, "the plug-in to connect");
        }

        /// <summary>
        /// Closing its standard input ends the stand-in, which then removes its port files.
        /// </summary>
        public void StopLightroom()
        {
            this.lightroom.StandardInput.Close();
            if (!this.lightroom.WaitForExit(10000))
            {
                this.lightroom.Kill();
            }

            this.lightroom.WaitForExit();
        }

        public void Notify(String name, String parameter)
        {
            this.lightroom.StandardInput.WriteLine(name + " " + parameter);
            this.lightroom.StandardInput.Flush();
        }

        public String Run(String line) => this.Host.Execute(line);

        /// <summary>
        /// What the host printed while one command line ran.
        /// </summary>
        public String OutputOf(String line)
        {
            var start = this.Output.Length;
            this.Host.Execute(line);
            return this.Output.Substring(start);
        }

        /// <summary>
        /// The requests, without their ids, that reached the stand-in while one command line ran. A
        /// mask selection sent after it marks the end, since the link keeps the order.
        /// </summary>
        public List<String> RequestsOf(String line)
        {
            var start = this.AllRequests.Count;
            this.Host.Execute(line);
            this.Host.Plugin.RunCommand("lr_selectMask_end", "END");
            var end = this.WaitForRequest("selectMask('END')", start);
            var all = this.AllRequests;
            return all.Skip(start).Take(all.IndexOf(end, start) - start)
                .Select(request => request.Substring(request.IndexOf('$') + 1))
                .Where(request => request != "PING").ToList();
        }

        public String WaitForRequest(String text, Int32 start = 0, Int32 timeout = 5000)
        {
            String found = null;
            this.WaitFor(() => (found = this.AllRequests.Skip(start).FirstOrDefault(request => request.Contains(text))) != null, timeout, "request " + text);
            return found;
        }

        public void WaitForOutput(String text, Int32 timeout = 5000) => this.WaitFor(() => this.Output.Contains(text), timeout, "output " + text);

        public void WaitFor(Func<Boolean> condition, Int32 timeout = 5000, String what = "condition")
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < timeout, "Timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }

        public void Unload()
        {
            if (!this.unloaded)
            {
                this.unloaded = true;
                this.Host.Execute("quit");
            }
        }

        public void Dispose()
        {
            this.Unload();
            if (!this.lightroom.HasExited)
            {
                this.StopLightroom();
            }

            Console.SetOut(this.savedOut);
            Environment.CurrentDirectory = this.savedDirectory;
            foreach (var variable in this.savedEnvironment)
            {
                Environment.SetEnvironmentVariable(variable.Key, variable.Value);
            }

            Directory.Delete(this.Home, true);
        }
    }
}
