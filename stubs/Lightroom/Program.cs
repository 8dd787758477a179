// Stand-in for Adobe Lightroom Classic and its side of the plug-in link. Lightroom can't run here.
// This program listens on two loopback ports and writes their numbers into the port files that
// LightroomHelpers.GetPortFilePath names. It prints every request that arrives on the first port
// and answers it on the second from a JSON file of replies: the reply whose key text the request
// contains, or empty when none does. Each line typed on standard input, "name parameter", goes out
// as a notification. It runs no Lua and keeps no other state.
namespace Lightroom
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    using Newtonsoft.Json;

    using Zalbevan.LightroomPlugin;

    public static class Program
    {
        private static readonly List<Socket> notificationClients = new List<Socket>();
        private static Dictionary<String, String> replies = new Dictionary<String, String>();

        public static void Main(String[] args)
        {
            if (args.Length > 0)
            {
                replies = JsonConvert.DeserializeObject<Dictionary<String, String>>(File.ReadAllText(args[0]));
            }

            var requestListener = Listen("LDSynchronizeServer");
            var notificationListener = Listen("Zalbevan");
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => DeletePortFiles();
            Console.CancelKeyPress += (sender, e) => DeletePortFiles();

            new Thread(() => AcceptRequests(requestListener)) { IsBackground = true }.Start();
            new Thread(() => AcceptNotificationClients(notificationListener)) { IsBackground = true }.Start();
            Console.WriteLine("Lightroom stand-in is listening");

            // Each typed line "name parameter" is sent as the notification "0$name$parameter".
            String line;
            while ((line = Console.ReadLine()) != null)
            {
                var space = line.IndexOf(' ');
                var name = space < 0 ? line : line.Substring(0, space);
                var parameter = space < 0 ? String.Empty : line.Substring(space + 1);
                if (name.Length > 0)
                {
                    SendToPlugin($"0${name}${parameter}");
                }
            }
        }

        private static TcpListener Listen(String portName)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var portFile = LightroomHelpers.GetPortFilePath(portName);
            Directory.CreateDirectory(Path.GetDirectoryName(portFile));
            File.WriteAllText(portFile, ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            return listener;
        }

        private static void DeletePortFiles()
        {
            File.Delete(LightroomHelpers.GetPortFilePath("LDSynchronizeServer"));
            File.Delete(LightroomHelpers.GetPortFilePath("Zalbevan"));
        }

        private static void AcceptNotificationClients(TcpListener listener)
        {
            while (true)
            {
                var client = listener.AcceptSocket();
                lock (notificationClients)
                {
                    notificationClients.Add(client);
                }
            }
        }

        private static void AcceptRequests(TcpListener listener)
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => ReadRequests(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Requests are "id$payload" lines. Id 0 wants no answer; PING is answered PONG.
        /// </summary>
        private static void ReadRequests(TcpClient client)
        {
            using var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
            String request;
            while ((request = ReadLineOrNull(reader)) != null)
            {
                Console.WriteLine("request: " + request);
                var separator = request.IndexOf('$');
                if (separator < 1 || !Int64.TryParse(request.Substring(0, separator), out var id) || id == 0)
                {
                    continue;
                }

                var payload = request.Substring(separator + 1);
                var reply = payload == "PING" ? "PONG" : replies.FirstOrDefault(pair => payload.Contains(pair.Key)).Value ?? String.Empty;
                SendToPlugin($"{id}${reply}");
            }
        }

        private static String ReadLineOrNull(StreamReader reader)
        {
            try
            {
                return reader.ReadLine();
            }
            catch (IOException)
            {
                return null;
            }
        }

        private static void SendToPlugin(String message)
        {
            var data = Encoding.UTF8.GetBytes(message + "\n");
            lock (notificationClients)
            {
                foreach (var client in notificationClients.ToList())
                {
                    try
                    {
                        client.Send(data);
                    }
                    catch (SocketException)
                    {
                        notificationClients.Remove(client);
                    }
                }
            }
        }
    }
}
