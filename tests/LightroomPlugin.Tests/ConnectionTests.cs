/*
 * Checks the plug-in's link to Lightroom from both ends. Three tests load the plug-in through the
 * host against the Lightroom process that LightroomSession starts. One test opens two loopback
 * listeners and plays Lightroom's side itself. Requests go out as "id$payload" lines on one
 * socket, and replies, errors and notifications come back as lines on the other. Notifications,
 * and requests that await no reply, use id 0. Each session's Dispose unloads the plug-in, stops
 * Lightroom and restores the environment.
 */
namespace LightroomPlugin.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using Newtonsoft.Json;

    using Zalbevan;
    using Zalbevan.LightroomPlugin;

    using Xunit;

    public class ConnectionTests
    {
        [Fact]
        public void LoadConnectsAndReadsLightroomThenUnloadMovesItsLog()
        {
            // The variable is set before the session loads the plug-in and cleared in finally, so
            // later tests do not log to a file.
            Environment.SetEnvironmentVariable("ZALBEVAN_LOG_TO_FILE", "1");
            try
            {
                // The log file placed here before load is what unload must move: afterwards the
                // folder is gone and exactly one "Lightroom Logging *.txt" file sits in the
                // tracer's log directory.
                using var session = new LightroomSession(prepareHome: home =>
                {
                    Directory.CreateDirectory(Path.Combine(home, ".config", "Zalbevan"));
                    File.WriteAllText(Path.Combine(home, ".config", "Zalbevan", "Lightroompluginlogging.txt"), "log");
                });

                // Whole-string matches carry the "0$" of a request that awaited no reply; the rest
                // are matched by substring because their ids rise.
                var requests = session.AllRequests;
                Assert.Contains("0$loccommand setLoggingMode on", requests);
                Assert.Contains(requests, request => request.Contains("locSCRIPT return LrApplication.versionTable()"));
                Assert.Contains("0$locSCRIPT LrDialogs.showBezel(\"Connected with Zalbevan\", 2)", requests);
                Assert.Contains(requests, request => request.Contains("locSCRIPT return LrApplicationView.getLocale()"));
                Assert.Contains(requests, request => request.Contains("locSCRIPT getcurrentmodulename"));
                Assert.Contains(requests, request => request.Contains("LrApplication.developPresetFolders()"));
                Assert.Equal("300", File.ReadAllText(Path.Combine(Helpers.GetZalbevanDataDirectory(), "PluginData", "LightroomPlugin", "DebounceInMs.txt")));

                // An idle link sends a PING that wants no answer.
                session.WaitForRequest("0$PING", timeout: 5000);

                session.Unload();
                var count = session.AllRequests.Count;
                // After unload a command must reach Lightroom no more: the request count taken
                // before it stays the same once 300 ms have given a late request time to arrive.
                session.Run("run lr_zoomin");
                Thread.Sleep(300);
                Assert.Equal(count, session.AllRequests.Count);
                Assert.False(Directory.Exists(Path.Combine(session.Home, ".config", "Zalbevan")));
                Assert.Single(Directory.GetFiles(Tracer.GetLogFileDirectory(), "Lightroom Logging *.txt"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("ZALBEVAN_LOG_TO_FILE", null);
            }
        }

        [Fact]
        public void WhenLightroomGoesAwayValuesAreClearedAndThePluginReconnects()
        {
            using var session = new LightroomSession();
            session.Run("run lr_keyboardshortcuthelper");
            void SelectAPhotoAndStopLightroom()
            {
                session.Notify("loc_newphotoselected", "");
                session.Notify("developsettingschanged", "{\"Exposure\":0.5}");
                session.WaitFor(() => session.Run("value Exposure") == "0.5");

                session.StopLightroom();
                session.WaitFor(() => session.Run("value Exposure") == "none");
            }

            SelectAPhotoAndStopLightroom();
            session.RestartLightroom();

            // Unload while Lightroom is away ends the waiting: the plug-in no longer connects
            // when Lightroom is back, until it is loaded again.
            SelectAPhotoAndStopLightroom();
            session.Unload();
            // ActionsChangedCount counts "plug-in actions changed" lines, one per connection, so
            // an unchanged count 1.5 s after Lightroom is back shows the unloaded plug-in stayed
            // away.
            var connections = session.ActionsChangedCount;
            session.StartLightroom();
            Thread.Sleep(1500);
            Assert.Equal(connections, session.ActionsChangedCount);
            // Loading again resumes connecting; the final quit is needed because Unload has
            // already set its flag, so Dispose would not quit this second load.
            session.Host.Load();
            session.WaitFor(() => session.ActionsChangedCount > connections, 15000, "the plug-in to connect");
            session.Run("quit");
        }

        [Fact]
        public void ApplicationRecognisesLightroomAndReportsItsVersion()
        {
            using var session = new LightroomSession(load: false, prepareHome: home =>
            {
                // Two Lightroom Classic builds and one other product: the expected 13.1 is the
                // higher Lightroom build, and Photoshop's 26.0 is passed over though it is larger.
                var products = new[]
                {
                    new AdobeProduct { Name = "Adobe Lightroom Classic", BuildVersion = "12.5" },
                    new AdobeProduct { Name = "Adobe Lightroom Classic", BuildVersion = "13.1" },
                    new AdobeProduct { Name = "Adobe Photoshop", BuildVersion = "26.0" }
                };
                IoHelpers.EnsureFileDirectoryExists(AdobeProducts.FilePath);
                File.WriteAllText(AdobeProducts.FilePath, JsonConvert.SerializeObject(products));
            });
            var application = new LightroomApplication();

            Assert.True(application.IsRunning());
            Assert.Equal("13.1", application.GetInstalledApplicationVersion());
            Assert.Equal("13.1", application.GetActiveApplicationVersion());

            session.StopLightroom();
            Assert.False(application.IsRunning());
        }

        /// <summary>
        /// The test plays Lightroom's side of the link itself; the stand-in only runs so that
        /// Lightroom counts as running.
        /// </summary>
        [Fact]
        public async Task ConnectionFramesRepliesErrorsAndNotifications()
        {
            using var session = new LightroomSession(load: false);
            var requestListener = new TcpListener(IPAddress.Loopback, 0);
            var notificationListener = new TcpListener(IPAddress.Loopback, 0);
            requestListener.Start();
            notificationListener.Start();
            // Port 0 lets the system choose; the request port is written bare and the notification
            // port with a trailing newline, and the connection must read both.
            File.WriteAllText(LightroomHelpers.GetPortFilePath("LDSynchronizeServer"), ((IPEndPoint)requestListener.LocalEndpoint).Port.ToString());
            File.WriteAllText(LightroomHelpers.GetPortFilePath("Zalbevan"), ((IPEndPoint)notificationListener.LocalEndpoint).Port + "\n");

            var connection = new RecordingConnection();
            var connected = new ManualResetEventSlim();
            connection.Connected += (sender, e) => connected.Set();
            var errors = new List<String>();
            connection.ErrorOccurred += (sender, e) => errors.Add(e.ErrorMessage);
            connection.Connect(new LightroomApplication());
            using var requestSocket = requestListener.AcceptSocket();
            using var notificationSocket = notificationListener.AcceptSocket();
            var requests = new StreamReader(new NetworkStream(requestSocket), Encoding.UTF8);
            Assert.True(connected.Wait(5000));

            // Skips request lines until one ends with "$" and the payload, then returns the number
            // before the first "$": "7$question" gives 7.
            Int64 IdOf(String payload)
            {
                String line;
                while (!(line = requests.ReadLine()).EndsWith("$" + payload))
                {
                }

                return Int64.Parse(line.Substring(0, line.IndexOf('$')));
            }

            void Answer(String text) => notificationSocket.Send(Encoding.UTF8.GetBytes(text));

            // Two notifications, a line that is no message, and a reply longer than the receive
            // buffer arrive in one piece.
            var answer = Task.Run(() => connection.SendAndReceive("question"));
            var questionId = IdOf("question");
            // One write holds two notifications, a line without "$" that yields nothing, and the
            // reply matched by id; an empty parameter still gives "Refresh=".
            Answer($"0$first$a b\ngarbage\n0$Refresh$\n{questionId}$an answer longer than thirty-two bytes\n");
            Assert.Equal("an answer longer than thirty-two bytes", await answer);
            Assert.Equal(new[] { "first=a b", "Refresh=" }, connection.Notifications);

            // An error for a request carries its id negated, and ends the wait with an empty reply.
            var failing = Task.Run(() => connection.SendAndReceive("fails"));
            var failingId = IdOf("fails");
            Assert.True(failingId > questionId);
            // A negated id marks an error: the waiting call returns "", and the message becomes
            // LastErrorMessage and is raised once through ErrorOccurred.
            Answer($"-{failingId}$broken\n");
            Assert.Equal("", await failing);
            Assert.Equal("broken", connection.LastErrorMessage);
            Assert.Equal(new[] { "broken" }, errors);

            // A character cut at the receive buffer's end, and a line that arrives in two pieces,
            // come out whole.
            Answer($"0$accent${new String('a', 22)}é\n0$split$");
            // "0$accent$" is 9 bytes and 22 'a's bring it to 31, so with the 32-byte receive
            // buffer that the earlier reply outgrows, é's two UTF-8 bytes fall either side of the
            // cut; this pause makes "half\n" arrive in a later read than "0$split$".
            Thread.Sleep(200);
            Answer("half\n");
            session.WaitFor(() => connection.Notifications.Count == 4);
            Assert.Equal(new[] { $"accent={new String('a', 22)}é", "split=half" }, connection.Notifications.Skip(2));

            // A four-byte character cut after its third byte decodes to two chars with the next
            // piece, which then yields one char more than the receive buffer holds bytes.
            Answer($"0$emoji${new String('a', 21)}😀{new String('b', 31)}\n");
            session.WaitFor(() => connection.Notifications.Count == 5);
            Assert.Equal($"emoji={new String('a', 21)}😀{new String('b', 31)}", connection.Notifications[4]);

            connection.Send("note");
            Assert.Equal(0, IdOf("note"));
            // With nobody answering, SendAndReceive gives up after the 200 ms passed to it and
            // throws TimeoutException.
            Assert.Throws<TimeoutException>(() => connection.SendAndReceive("silent", 200));

            connection.Disconnect();
            requestListener.Stop();
            notificationListener.Stop();
        }

        private sealed class RecordingConnection : LightroomConnection
        {
            public List<String> Notifications { get; } = new List<String>();

            protected override void OnMessageReceived(String name, String parameter) => this.Notifications.Add(name + "=" + parameter);
        }
    }
}
