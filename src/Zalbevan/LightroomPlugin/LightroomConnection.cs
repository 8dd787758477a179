/*
 * Keeps a line-based text link with Lightroom over two loopback TCP sockets, whose ports are read
 * from port files: one socket only sends, the other only receives. Connect starts a background
 * thread that waits for the application to run, opens both sockets, raises Connected, and then
 * blocks until the receive side reports a lost connection, after which it cleans up and
 * reconnects. Each message is a UTF-8 line "id$payload": id 0 carries a notification or needs no
 * reply, a positive id answers a request, and a negative id marks an error for that request.
 * Replies go into a locked table keyed by id, and a shared manual-reset event wakes SendAndReceive
 * callers so they can look for their own id. Disconnect sets a stop flag and closes the sockets,
 * which ends the receive loop and lets the thread exit.
 */
namespace Zalbevan.LightroomPlugin
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Timers;

    using static Helpers;
    using static StringExtensions;

    using Timer = System.Timers.Timer;

    public class LightroomConnection
    {
        #region Fields

        /// <summary>
        /// Connected to the port in the "Zalbevan" port file and used only for receiving;
        /// CloseSockets sets it to null, which the receive callback then treats as a lost
        /// connection.
        /// </summary>
        private Socket _serverSocket;
        /// <summary>
        /// Connected to the port in the "LDSynchronizeServer" port file and used only by
        /// InternalSend; while it is null every send throws.
        /// </summary>
        private Socket _clientSocket;
        /// <summary>
        /// Fires every 2 seconds, but each send restarts it, so a PING goes out only after two
        /// seconds without any other message.
        /// </summary>
        private readonly Timer _pingTimer;
        /// <summary>
        /// Set by ParseMessage when a reply or error arrives and reset by SendAndReceive before
        /// each request; it starts signalled.
        /// </summary>
        private readonly ManualResetEvent _responseEvent;
        private bool _isConnected;
        /// <summary>
        /// Remote port of the sending socket; it is -1 after CloseSockets and 0 before the first
        /// connection.
        /// </summary>
        private int _clientPort;
        private int _serverPort;
        private String _lastErrorMessage = "";

        private LightroomApplication _application;
        /// <summary>
        /// Signalled while no connecting thread runs: Connect resets it and the thread sets it on
        /// exit, so only one connecting thread is started at a time.
        /// </summary>
        private readonly ManualResetEvent _connectingDisconnecting;
        /// <summary>
        /// Reset once both sockets are up and set by the receive callback when the connection ends;
        /// the connecting thread waits on it. CloseSockets also uses it as its lock object.
        /// </summary>
        private readonly ManualResetEvent _disconnectingFinished;

        /// <summary>
        /// Read by the connecting thread before each wait or retry; Connect clears it and
        /// Disconnect sets it.
        /// </summary>
        private Boolean _stopConnecting;

        private readonly Byte[] _receivingBuffer;
        private readonly Char[] _receivingChars;
        private readonly Decoder _receivingDecoder;
        private readonly StringBuilder _receivingStringBuilder;
        /// <summary>
        /// Payloads of replies keyed by message id, with error replies under the negated request
        /// id; SendAndReceive removes the entry it collects. Guarded by a lock because the receive
        /// callback and senders run on different threads.
        /// </summary>
        private readonly Dictionary<Int64, String> _receivedMessages;
        /// <summary>
        /// Last request id handed out; Interlocked.Increment makes the first request id 1 and keeps
        /// ids unique across threads.
        /// </summary>
        private Int64 _sentMessageId;

        #endregion

        #region Properties

        public Boolean IsConnected
        {
            get
            {
                return _isConnected;
            }
            private set
            {
                _isConnected = value;
            }
        }

        public Int32 ClientPort
        {
            get
            {
                return _clientPort;
            }
            private set
            {
                _clientPort = value;
            }
        }

        public Int32 ServerPort
        {
            get
            {
                return _serverPort;
            }
            private set
            {
                _serverPort = value;
            }
        }

        public String LastErrorMessage
        {
            get
            {
                return _lastErrorMessage;
            }
            private set
            {
                _lastErrorMessage = value;
            }
        }

        #endregion

        #region Events

        public event EventHandler<EventArgs> Connected;

        public event EventHandler<EventArgs> Disconnected;

        public event EventHandler<LightroomErrorOccurredEventArgs> ErrorOccurred;

        #endregion

        #region OnEvents

        protected virtual void OnConnected()
        {
        }

        /// <summary>
        /// Receives the name and parameter of each notification (message id 0); the base class does
        /// nothing with them.
        /// </summary>
        protected virtual void OnMessageReceived(String name, String parameter)
        {
        }

        protected virtual void OnDisconnected()
        {
        }

        #endregion

        #region Constructors & Destructor

        /// <summary>
        /// Both reset events start signalled, which means no connecting thread is running and no
        /// reply is pending.
        /// </summary>
        public LightroomConnection()
        {
            _pingTimer = new Timer();
            _responseEvent = new ManualResetEvent(true);

            _pingTimer.AutoReset = true;
            _pingTimer.Elapsed += this.PingTimerElapsed;
            _pingTimer.Interval = 2000.0;

            _connectingDisconnecting = new ManualResetEvent(true);
            _disconnectingFinished = new ManualResetEvent(true);

            _sentMessageId = 0;
            _receivingBuffer = new Byte[32];
            // A character whose first bytes came with the last chunk adds one char to the chunk's
            // own, so the decoder needs room for one more char than there are bytes.
            _receivingChars = new Char[Encoding.UTF8.GetMaxCharCount(_receivingBuffer.Length)];
            _receivingDecoder = Encoding.UTF8.GetDecoder();
            _receivingStringBuilder = new StringBuilder();
            _receivedMessages = new Dictionary<Int64, String>();
        }

        #endregion

        #region Methods

        #region Connect/Disconnect

        /// <summary>
        /// The application is stored even when a thread is already running; that thread reads it on
        /// each wait, so the new one takes effect at the next reconnect. If a thread is already
        /// running, the call only writes a trace.
        /// </summary>
        public void Connect(LightroomApplication app)
        {
            _application = app;
            if (_connectingDisconnecting.WaitOne(0) == true)
            {
                _ = _connectingDisconnecting.Reset();
                // The stop flag is cleared before the thread starts, so a Disconnect that comes
                // before the thread runs still stops it.
                _stopConnecting = false;
                _ = StartNewTask(this.ConnectingThread);
                return;
            }

            Tracer.Trace("Connect()");
        }

        /// <summary>
        /// Does not wait for the connecting thread. Closing the receiving socket ends the pending
        /// receive, which signals the thread so it can leave its wait and exit.
        /// </summary>
        public void Disconnect()
        {
            _stopConnecting = true;
            this.CloseSockets();
        }

        /// <summary>
        /// Removes both port files. Failures are only traced.
        /// </summary>
        public static void DeletePortFiles()
        {
            DeletePortFile("LDSynchronizeServer");
            DeletePortFile("Zalbevan");
        }

        #endregion

        #region Connecting

        private void ConnectingThread()
        {
            // This closes any sockets left from an earlier run.
            this.CloseSockets();

            Tracer.Trace("Start connecting thread");

            // Each pass makes one full connection lifetime. The loop reconnects after every loss
            // until Disconnect sets the stop flag, which also ends the waits and retries below.
            while (_stopConnecting == false)
            {
                do
                {
                    // Polls every 100 ms until the application runs, then tries the sending
                    // socket, and retries every 100 ms while no port file or listener is found.
                    while (_application.IsRunning() == false && _stopConnecting == false)
                    {
                        Thread.Sleep(100);
                    }

                    _clientSocket = _stopConnecting ? null : ConnectToPort("LDSynchronizeServer", "plug-in");
                    if (_clientSocket is not null)
                    {
                        // ClientPort records the remote port, which is the port read from the port
                        // file.
                        ClientPort = (_clientSocket.RemoteEndPoint as IPEndPoint).Port;
                        break;
                    }

                    Thread.Sleep(100);
                }
                while (_stopConnecting == false);

                // Short pause before the receiving side is tried; that side then retries every 300
                // ms.
                Thread.Sleep(300);

                while (_stopConnecting == false)
                {
                    _serverSocket = ConnectToPort("Zalbevan", "Lightroom");
                    if (_serverSocket is not null)
                    {
                        ServerPort = (_serverSocket.RemoteEndPoint as IPEndPoint).Port;
                        break;
                    }

                    Thread.Sleep(300);
                }

                // A socket connected after Disconnect closed the others is closed here.
                if (_stopConnecting == true)
                {
                    this.CloseSockets();
                    break;
                }

                // Reset comes before BeginReceive because the callback may signal a closed socket
                // at once; a reset after it would erase that signal and the wait below would never
                // end.
                _disconnectingFinished.Reset();

                _serverSocket.BeginReceive(_receivingBuffer, 0, _receivingBuffer.Length, SocketFlags.None, this.ReceiveCallback, this);

                // Runs a single PING round trip in the background to check the new link; its
                // result is only traced.
                _ = StartNewTask(this.PingThread);
                IsConnected = true;

                this.OnConnected();
                Connected?.Invoke(this, new EventArgs());
                _pingTimer.Start();

                Tracer.Trace("Waiting for disconnection");
                // Blocks for the whole lifetime of the connection, until the receive callback
                // reports a close or a failure.
                _disconnectingFinished.WaitOne();
                Tracer.Trace("Connection has been lost");

                // After the loss, both sockets are closed and the timer stopped before
                // Disconnected is raised, so handlers see IsConnected false and no further pings
                // are sent.
                this.CloseSockets();
                _pingTimer.Stop();

                IsConnected = false;
                this.OnDisconnected();
                Disconnected?.Invoke(this, new EventArgs());
            }

            Tracer.Trace("Finish connecting thread");
            // Lets a later Connect start a new thread.
            _ = _connectingDisconnecting.Set();
        }

        #endregion

        #region Receiving

        private void ReceiveCallback(IAsyncResult ar)
        {
            if ((ar.AsyncState as LightroomConnection) != this)
            {
                Tracer.Warning($"Own socket connection mismatched");
                return;
            }

            var received = 0;
            var available = 0;
            try
            {
                // When CloseSockets has already set the field to null, the null-conditional yields
                // 0 and the callback reports a lost connection.
                received = _serverSocket?.EndReceive(ar) ?? 0;
                Tracer.Trace($"Number of received bytes: {received}");
                // Available is read right after EndReceive. A non-zero value means more bytes are
                // queued, so parsing waits for the following chunks.
                available = _serverSocket?.Available ?? 0;
            }
            catch (Exception e)
            {
                Tracer.Warning(e, "Receiving data failed");
                received = 0;
            }

            // Zero bytes means the peer closed the socket or the receive failed; both end the
            // current connection.
            if (received == 0)
            {
                Tracer.Warning($"Socket has been closed");
                _ = _disconnectingFinished.Set();
                return;
            }

            // Data arrives in chunks of at most 32 bytes and collects here until nothing more is
            // waiting on the socket. The decoder keeps the bytes of a character cut at a chunk's
            // end until the rest arrives.
            _ = _receivingStringBuilder.Append(_receivingChars, 0, _receivingDecoder.GetChars(_receivingBuffer, 0, received, _receivingChars, 0));

            // Only text up to the last newline is parsed, and any partial line stays buffered.
            // Example: buffered "5$OK\n0$Sel" gives lineEnd 5, so "5$OK" is parsed and "0$Sel"
            // stays. With no newline, lineEnd is 0 and nothing is parsed or removed.
            if ((ar.IsCompleted == true) && (available == 0))
            {
                var bufferedString = _receivingStringBuilder.ToString();
                var lineEnd = bufferedString.LastIndexOf('\n') + 1;
                var receivedString = bufferedString.Substring(0, lineEnd).TrimEnd('\n');
                Tracer.Trace("Received data: " + receivedString.GetExtract());
                _ = _receivingStringBuilder.Remove(0, lineEnd);

                // RemoveEmptyEntries drops blank lines, so "\n\n" produces no messages.
                var receivedStrings = receivedString.Split('\n', StringSplitOptions.RemoveEmptyEntries);
                for (var i = 0; i < receivedStrings.Length; i++)
                {
                    var requestMessage = receivedStrings[i];

                    try
                    {
                        // Each line is parsed on its own, so an exception thrown for one message
                        // does not drop the ones after it.
                        this.ParseMessage(requestMessage);
                    }
                    catch (Exception exception)
                    {
                        Tracer.Error(exception, $"The message <{requestMessage}> has been ignored");
                    }
                }
            }

            // The next receive is posted only after parsing, so callbacks never overlap. A socket
            // that Disconnect closed meanwhile counts as a lost connection.
            try
            {
                _serverSocket.BeginReceive(_receivingBuffer, 0, _receivingBuffer.Length, SocketFlags.None, this.ReceiveCallback, this);
            }
            catch (Exception e)
            {
                Tracer.Warning(e, "Receiving data failed");
                _ = _disconnectingFinished.Set();
            }
        }
        private void ParseMessage(String message)
        {
            Tracer.Trace($"Received message: {message.GetExtract()}");

            // An index below 1 rejects a message with no '$' (-1) and one whose id is empty ('$'
            // at 0).
            var index = message.IndexOf('$');
            if (index < 1)
            {
                Tracer.Warning("Invalid message");
                return;
            }

            var messageIdString = message.Substring(0, index);
            var payload = message.Substring(index + 1);
            // The id may be negative. "-7$Oops" gives id -7 and payload "Oops".
            if (!(Int64.TryParse(messageIdString, out var messageId)))
            {
                Tracer.Warning("Invalid id in message");
                return;
            }

            if (messageId == 0)
            {
                // Notification
                index = payload.IndexOf('$');
                if (index < 1)
                {
                    Tracer.Warning($"Invalid Notification message");
                    return;
                }

                // Only the first '$' splits name from parameter: "0$Sel$a$b" gives name "Sel" and
                // parameter "a$b".
                var name = payload.Substring(0, index);
                var parameter = payload.Substring(index + 1);

                this.OnMessageReceived(name, parameter);
                return;
            }

            // A negative id is an error for the request with the matching positive id. The error
            // is stored under the negative key, where SendAndReceive for request 7 looks for -7.
            var isError = messageId < 1;
            payload = payload ?? "";

            if (isError)
            {
                Tracer.Trace($"Message is error <{payload}>");
                _lastErrorMessage = payload;
                this.ErrorOccurred?.Invoke(this, new LightroomErrorOccurredEventArgs(payload));
            }

            lock (_receivedMessages)
            {
                // For a duplicate id the first payload is kept and the later one is only traced.
                if (_receivedMessages.ContainsKey(messageId) is true)
                {
                    Tracer.Warning($"The Message with id {messageId} has really been received");
                }
                else
                {
                    _receivedMessages.Add(messageId, payload);
                }
            }

            // The event is set only if it is not set already. Setting it wakes every waiting
            // SendAndReceive, and each one then checks the table for its own id.
            if (_responseEvent.WaitOne(0) == true)
            {
                return;
            }

            _ = _responseEvent.Set();
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// The lock serializes closing between Disconnect on a caller's thread and the connecting
        /// thread. Because each socket's field is set to null after closing, a second call finds
        /// nothing to do.
        /// </summary>
        private void CloseSockets()
        {
            lock (_disconnectingFinished)
            {
                if (_clientSocket is not null)
                {
                    ClientPort = -1;
                    try
                    {
                        // Shutdown and Disconnect run only on a connected socket, and their
                        // exceptions are only traced, so Close and the reset to null still happen.
                        if (_clientSocket.Connected == true)
                        {
                            _clientSocket.Shutdown(SocketShutdown.Both);
                            _clientSocket.Disconnect(false);
                        }
                    }
                    catch (Exception e)
                    {
                        Tracer.Verbose(e, "Closing connection to server in connecting thread");
                    }

                    _clientSocket.Close();
                    _clientSocket = null;
                    Tracer.Trace($"Closed client connection");
                }

                if (_serverSocket is not null)
                {
                    ServerPort = -1;
                    try
                    {
                        if (_serverSocket.Connected == true)
                        {
                            _serverSocket.Shutdown(SocketShutdown.Both);
                            _serverSocket.Disconnect(false);
                        }
                    }
                    catch (Exception e)
                    {
                        Tracer.Verbose(e, $"Closing connection to client in connecting thread");
                    }

                    _serverSocket.Close();
                    _serverSocket = null;
                    Tracer.Trace($"Closed server connection");
                }
            }
        }

        #endregion

        #region Sending

        /// <summary>
        /// The id is 0 when no reply is wanted. Otherwise it is the next counter value, so a third
        /// request for "GetX" is sent as "3$GetX\n".
        /// </summary>
        private Int64 InternalSend(String message, Boolean wantsResponse)
        {
            if (_clientSocket is null)
            {
                throw new Exception("The connection to the server is not established");
            }

            var messageId = wantsResponse ? Interlocked.Increment(ref _sentMessageId) : 0;
            message = $"{messageId}${message}";

            try
            {
                Tracer.Trace($"Try to send message <{message}> from port {_clientSocket.GetLocalPort()}");

                var dataBytes = Encoding.UTF8.GetBytes(message + "\n");

                _ = _clientSocket.Send(dataBytes);

                Tracer.Trace($"Message has length {dataBytes.Length}");

                // Restarting the timer after every successful send keeps pings away from a link
                // that is already busy.
                _pingTimer.Stop();
                _pingTimer.Start();
            }
            catch (Exception e)
            {
                Tracer.Trace($"Sending failed", e);
                // The exception is traced and then rethrown, so Send and SendAndReceive callers
                // see the failure.
                throw;
            }

            return messageId;
        }

        public void Send(String message)
        {
            this.InternalSend(message, false);
        }

        /// <summary>
        /// Returns the reply payload for this request. An error reply returns an empty string, with
        /// its text already stored in LastErrorMessage and raised through ErrorOccurred. A
        /// TimeoutException is thrown when no reply comes in time.
        /// </summary>
        public String SendAndReceive(String message, Int32 millisecondsTimeout = 5000)
        {
            // The reset comes before sending so that the wait below blocks until a reply arrives
            // after this request rather than returning on an earlier signal.
            _responseEvent.Reset();
            var messageId = this.InternalSend(message, true);
            var errorMessageId = -messageId;
            var remainingTimeout = millisecondsTimeout;
            var startTime = DateTime.Now;

            // The loop runs again whenever the event was set by a reply for another id. The
            // remaining time shrinks on each pass. Another sender's reset can clear the wake-up
            // for this reply, so the table is checked once more before a timeout is reported.
            while (true)
            {
                var signalled = _responseEvent.WaitOne(remainingTimeout);

                lock (_receivedMessages)
                {
                    if (_receivedMessages.ContainsKey(messageId))
                    {
                        var result = _receivedMessages[messageId];
                        _ = _receivedMessages.Remove(messageId);
                        return result;
                    }

                    if (_receivedMessages.ContainsKey(errorMessageId))
                    {
                        _ = _receivedMessages.Remove(errorMessageId);
                        return "";
                    }
                }

                if (signalled == false)
                {
                    ThrowTimeoutException();
                }

                // Timing is measured from the send: with a timeout of 5000 and 1200 ms elapsed,
                // the next wait gets 3800 ms.
                remainingTimeout = millisecondsTimeout - Convert.ToInt32((DateTime.Now - startTime).TotalMilliseconds);
                if (remainingTimeout < 0)
                {
                    ThrowTimeoutException();
                }
            }

            // The message names the request id and the full timeout, not the time that remained.
            void ThrowTimeoutException()
            {
                var errorMessage = $"Response to message {messageId} was not received within {millisecondsTimeout} ms";
                Tracer.Trace(errorMessage);
                throw new TimeoutException(errorMessage);
            }
        }

        /// <summary>
        /// Failures are traced and not thrown, so an exception does not escape the timer callback.
        /// </summary>
        private void SendPing()
        {
            try
            {
                this.Send("PING");
            }
            catch (Exception e)
            {
                Tracer.Trace(e, "Sending PING failed");
            }
        }

        #endregion

        #region Ping

        private void PingTimerElapsed(Object sender, ElapsedEventArgs e)
        {
            this.SendPing();
        }

        /// <summary>
        /// Uses a 100 ms timeout. A wrong reply or a timeout is only logged and leaves the
        /// connection open.
        /// </summary>
        private void PingThread()
        {
            try
            {
                var response = this.SendAndReceive("PING", 100);

                if (response.EqualsNoCase("PONG") is false)
                {
                    Tracer.Warning($"Checking connection failed");
                }
            }
            catch (Exception exception)
            {
                Tracer.Warning($"Checking connection failed", exception);
            }
        }

        #endregion

        #region Static Methods

        internal static void DeletePortFile(String appName)
        {
            try
            {
                // A missing file is skipped, and any error while deleting is only traced.
                var portFile = LightroomHelpers.GetPortFilePath(appName);
                if (File.Exists(portFile))
                {
                    File.Delete(portFile);
                }
            }
            catch (Exception exception)
            {
                Tracer.Trace("The port file could not be deleted: " + appName, exception);
            }
        }

        /// <summary>
        /// Returns -1 when the file is missing or its trimmed text is not an integer; "54321\n"
        /// reads as 54321. Errors from reading the file are not caught here, but ConnectToPort
        /// catches them.
        /// </summary>
        internal static Int32 ReadPortNumber(String appName)
        {
            var portFile = LightroomHelpers.GetPortFilePath(appName);
            if (!File.Exists(portFile))
            {
                return -1;
            }

            if (!int.TryParse(File.ReadAllText(portFile).Trim(), out var port))
            {
                return -1;
            }

            return port;
        }

        internal static Socket ConnectToPort(String remoteAppName, String localAppName)
        {
            Socket socket = null;
            try
            {
                var port = ReadPortNumber(remoteAppName);
                // A port below 1 covers both the -1 from ReadPortNumber and a file that holds 0.
                if (port < 1)
                {
                    Tracer.Verbose("Trying to connect " + localAppName + ": no port found");
                    return null;
                }

                Tracer.Trace($"Trying to connect {localAppName} to port {port}");

                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Connects to IPv4 loopback only.
                socket.Connect(new IPEndPoint(IPAddress.Loopback, port));

                Tracer.Trace($"Trying to connect {localAppName}: connected to port {socket.GetRemotePort()} from port {socket.GetLocalPort()}");

                return socket;
            }
            catch (Exception e)
            {
                Tracer.Trace(e, "Trying to connect " + localAppName + " failed");
                // On any failure the half-made socket is closed and null is returned, so the
                // connecting thread simply retries.
                socket?.Close();
            }

            return null;
        }

        #endregion

        #endregion
    }
}
