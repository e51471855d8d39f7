using System;
using System.Collections.Generic;
using WebSocketSharp;

/// <summary>
/// Manages a persistent web socket connection.
/// Handles request queuing, response dispatching, keep-alive pings and fail over to alternative server URLs.
/// </summary>
public sealed partial class ManagedSocket : Mineria.Data.DisposableObject {
    #region Public Fields

    /// <summary>
    /// The number of seconds to wait for a connection before timing out.
    /// </summary>
    public static int ConnectTimeoutSeconds = 30;

    /// <summary>
    /// The number of seconds to wait for a timely response before timing out.
    /// </summary>
    public static int IdleTimeoutSeconds = 60;

    /// <summary>
    /// The number of seconds between keep-alive ping messages.
    /// </summary>
    public static int PingIntervalSeconds = 120;

    /// <summary>
    /// Indicates how many milliseconds an in-transit message may wait for its response before the connection state is flagged.
    /// </summary>
    public static int LatencyLimitMs = 1000;

    #endregion

    #region Private Data

    // -------------------------------------------------------------------------------------

    private int _nextMessageId;
    private string _label;
    private string _token;
    private string[] _urls;

    /// <summary>
    /// The current URL index of the WebSocket object.
    /// </summary>
    private int _currentUrl;

    private WebSocket _webSocket;
    private bool _isTimingOut;
    private DateTime _lastPingUTC;
    private DateTime _lastResponse;
    private System.Threading.Thread _messageThread;
    private System.Threading.ManualResetEvent _QueueSignal;
    private System.Threading.ManualResetEvent _ResponseSignal;
    private System.Threading.ManualResetEvent[] _signals;
    private List<PendingRequest> _messageQueue;
    private List<ReceivedMessage> _responseQueue;
    private Dictionary<int, PendingRequest> _inTransitMessages;
    private Dictionary<int, ResponseHandler> _handlers;
    private bool _isOnline;
    private string _tag;
    private int _majorVersion = 1;
    private int _minorVersion = 1;

    private static ManagedSocket _instance;
    private static event ErrorHandler MessageErrorCallback;
    private static Dictionary<String, ManagedSocket> _activeConnections = new Dictionary<string, ManagedSocket>();
    private static bool _pingSuspended = false;
    private static bool _idleDetectionEnabled = false;
    private static LatencyTracker _LatencyRecorder = new LatencyTracker();

    #endregion

    #region Public Methods

    // -------------------------------------------------------------------------------------

    /// <summary>
    /// Initializes a new instance of the <see cref="ManagedSocket"/> class.
    /// </summary>
    /// <param name='urls'>
    /// Server URL's.
    /// </param>
    public ManagedSocket(string[] urls) {
        _nextMessageId = 0;
        _label = StringTable.igx(-474623264);
        _urls = urls;
        _currentUrl = 0;
        _webSocket = null;
        _lastPingUTC = DateTime.UtcNow;
        _lastResponse = DateTime.MinValue;
        _QueueSignal = new System.Threading.ManualResetEvent(false);
        _ResponseSignal = new System.Threading.ManualResetEvent(false);
        _signals = new System.Threading.ManualResetEvent[] { _QueueSignal, _ResponseSignal };
        _messageQueue = new List<PendingRequest>();
        _responseQueue = new List<ReceivedMessage>();
        _inTransitMessages = new Dictionary<int, PendingRequest>();
        _handlers = new Dictionary<int, ResponseHandler>();
    }

    /// <summary>
    /// The currently active URL that this web socket object is connected to.
    /// </summary>
    public string CurrentUrl() {
        // Clamps the index so a fail over that has stepped past the last URL, or an empty list
        // start, still reads a valid entry; with three URLs and _currentUrl of 5 this returns the
        // third.
        return _urls[Math.Max(0, Math.Min(_urls.Length - 1, _currentUrl))];
    }

    public bool IsOnline() {
        return _isOnline;
    }

    /// <summary>
    /// Updates the flag and notifies the handler registered for code -3 when it changes.
    /// </summary>
    private void SetOnline(bool value) {
        // Fires the -3 handler only on a change of state, so repeated calls with the same value
        // from the ping pump do not notify again.
        if (_isOnline != value) {
            _isOnline = value;
            if (_handlers.ContainsKey(-3)) {
                _handlers[-3]().Handle(this);
            }
        }
    }

    /// <summary>
    /// The connection state of the WebSocket object.
    /// </summary>
    /// <remarks>
    /// A missing socket maps to WebSocketState.Closed
    /// </remarks>
    public WebSocketState ReadyState() {
        if (_webSocket != null) {
            return _webSocket.ReadyState;
        } else {
            return WebSocketState.Closed;
        }
    }

    public string Label() {
        return _label;
    }

    public void SetLabel(string value) {
        _label = value;
    }

    public int MajorVersion() {
        return _majorVersion;
    }

    public void SetMajorVersion(int value) {
        _majorVersion = value;
    }

    public int MinorVersion() {
        return _minorVersion;
    }

    public void SetMinorVersion(int value) {
        _minorVersion = value;
    }

    public string Token() {
        return _token;
    }

    public void SetToken(string value) {
        _token = value;
    }

    public string Tag() {
        return _tag;
    }

    public void SetTag(string value) {
        _tag = value;
    }

    /// <summary>
    /// Queues a request for delivery and starts the event thread if it isn't running yet.
    /// </summary>
    public void Enqueue(IItemHandler handler) {
        lock (_messageQueue) {
            // The ID is taken and incremented under the queue lock so Send and Enqueue on
            // different threads never hand out the same message ID.
            _messageQueue.Add(new PendingRequest(handler, _nextMessageId++, this));
            _QueueSignal.Set();
            // The event thread is started lazily by the first queued request and is never
            // restarted here; it runs until the socket is disposed.
            if (_messageThread == null) {
                _messageThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(OnReceiveMessage));
                _messageThread.Start();
            }
        }
    }

    /// <summary>
    /// Sends a request right away when the socket is open, otherwise queues it.
    /// </summary>
    public void Send(IItemHandler handler) {
        if (ReadyState() == WebSocketState.Open) {
            PendingRequest message = null;
            lock (_messageQueue) {
                // Only the ID assignment is locked; the send itself happens outside the queue lock
                // so a slow socket write does not block other callers from queuing.
                message = new PendingRequest(handler, _nextMessageId++, this);
            }
            OnSendMessage(message);
        } else {
            Enqueue(handler);
        }
    }

    /// <summary>
    /// Closes the socket. If it was still connecting and another URL is left, the next URL is tried;
    /// otherwise all pending messages are terminated.
    /// </summary>
    public void FailOver() {
        DebugLog.Append(StringTable.igx(-474623248), new object[] { Tag(), ReadyState() });
        // The state must be read before OnDisconnect, which nulls the socket and would make
        // ReadyState report Closed.
        WebSocketState state = ReadyState();
        // A connect attempt that timed out may leave the socket in a state other than Connecting,
        // so the timing-out flag forces it to count as a connect failure and move on to the next
        // URL.
        if (_isTimingOut) {
            state = WebSocketState.Connecting;
        }
        OnDisconnect();
        // Only a failure while connecting advances to the next URL; a drop from an open
        // connection, or running out of URLs, terminates every pending message instead.
        if (state == WebSocketState.Connecting && _currentUrl + 1 < _urls.Length) {
            _currentUrl++;
            TryConnecting();
        } else {
            ClearAllMessages();
        }
    }

    /// <summary>
    /// Closes out the WebSocket object.
    /// </summary>
    private void OnDisconnect() {
        lock (this) {
            if (_webSocket != null) {
                try {
                    // Handlers are removed before closing so the close and error events of this
                    // socket cannot re-enter FailOver or ClearAllMessages.
                    _webSocket.OnError -= OnNotifyError;
                    _webSocket.OnClose -= OnNotifyClose;
                    _webSocket.OnMessage -= OnNotifyMessage;
                    _webSocket.CloseAsync();
                } catch (Exception e) {
                    DebugLog.Append(StringTable.igx(-474623327), new object[] { Tag(), ReadyState() });
                    DebugLog.LogException(e);
                }
                // Cleared even when closing throws, so TryConnecting sees no socket and can build
                // a new one.
                _webSocket = null;
            }
        }
    }

    /// <summary>
    /// Handles event notification in the case of a websocket error. This will initiate a fail over.
    /// </summary>
    /// <param name="target">Event sender</param>
    /// <param name="error">Error event parameters</param>
    private void OnNotifyError(object target, ErrorEventArgs error) {
        // Events from a socket that has already been replaced are ignored, so a late error cannot
        // fail over the new connection.
        if (target == _webSocket) {
            DebugLog.Write(StringTable.igx(-474623127), new object[] { Tag(), error.Exception.ToString(), error.Exception.StackTrace });
            OnDisconnected();
        }
    }

    /// <summary>
    /// Handles event notification in the case of a websocket close event.
    /// This method terminates all pending messages.
    /// </summary>
    /// <param name="target">Event sender.</param>
    /// <param name="data">Close event parameters</param>
    void OnNotifyClose(object target, CloseEventArgs data) {
        if (target == _webSocket) {
            DebugLog.Append(StringTable.igx(-474623168), new object[] { Tag(), data.Code, data.Reason, data.WasClean });
            ClearAllMessages();
            OnDisconnect();
        }
    }

    /// <summary>
    /// Passes the incoming message bytes on for queuing.
    /// </summary>
    /// <param name="target">Event sender.</param>
    /// <param name="data">Message bytes.</param>
    private void OnNotifyMessage(object target, MessageEventArgs data) {
        if (target == _webSocket) {
            DateTime notifyTime = DateTime.UtcNow;
            OnMessage(data.RawData, notifyTime);
        }
    }

    /// <summary>
    /// Attempts to connect to the given server URL.
    /// </summary>
    /// <param name="url">Url.</param>
    private void ConnectTo(string url) {
        // Make sure the connection is truly shut down
        OnDisconnect();
        lock (this) {
            SocketConnector connector = new SocketConnector();
            connector.owner = this;
            // Stays set until the socket is seen open; if FailOver runs meanwhile it treats the
            // attempt as still connecting.
            _isTimingOut = true;
            _webSocket = new WebSocket(url);

            // This will set when the WebSocket connect function has returned
            connector.ready = new System.Threading.ManualResetEvent(false);
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(connector.Connect));
            // The connect runs on a pool thread so this wait can give up after
            // ConnectTimeoutSeconds; 30 seconds by default gives a 30000 ms wait.
            connector.ready.WaitOne(ConnectTimeoutSeconds * 1000);
            connector.ready.Close();
            // Event handlers are attached only after the socket is open, so a failed attempt never
            // routes its events into this object.
            if (_webSocket.ReadyState == WebSocketState.Open) {
                _isTimingOut = false;
                _webSocket.OnError += OnNotifyError;
                _webSocket.OnClose += OnNotifyClose;
                _webSocket.OnMessage += OnNotifyMessage;
                OnConnect();
            } else {
                // Called with this lock held; the lock is re-entrant on the same thread, so the
                // nested ConnectTo for the next URL does not deadlock.
                FailOver();
            }
        }
    }

    /// <summary>
    /// Registers a handler for a specific message response.
    /// </summary>
    /// <param name="messageCode">Message code to listen for.</param>
    /// <param name="handler">
    /// The code to handle the passed <code>messageCode</code>.
    /// </param>
    public void RegisterHandler(int messageCode, ResponseHandler handler) {
        lock (_handlers) {
            // Dictionary.Add throws if a handler for the same code is already registered;
            // unregister first to replace one.
            _handlers.Add(messageCode, handler);
        }
    }

    /// <summary>
    /// Unregisters a handler for a specific message response.
    /// </summary>
    /// <param name="messageCode">Message code to unregister the associated handler.</param>
    public void UnregisterHandler(int messageCode) {
        lock (_handlers) {
            _handlers.Remove(messageCode);
        }
    }

    protected override void _DisposeInternal() {
        // Fail over from an open or closed socket terminates all pending messages and clears the
        // handlers.
        FailOver();

        lock (_messageQueue) {
            // Wakes the event thread so it sees the disposed flag and exits instead of waiting out
            // its one-second timeout.
            _QueueSignal.Set();
        }
    }

    private void OnDisconnected() {
        FailOver();
    }

    /// <summary>
    /// Sends a ping if the event thread has been started.
    /// </summary>
    private void PingIfRunning() {
        if (_messageThread != null) {
            HandlePing();
        }
    }

    /// <summary>
    /// Checks the in-transit messages for a response timeout and flags messages waiting longer than <see cref="LatencyLimitMs"/>.
    /// </summary>
    private void OnPingPump() {
        if (_webSocket != null) {
            lock (_inTransitMessages) {
                DateTime time_check;
                bool doCheck = false;
                foreach (PendingRequest message in _inTransitMessages.Values) {
                    time_check = message.SocketSendUTC();
                    // A response to any message counts as activity, so a message is only timed out
                    // if nothing at all has arrived for IdleTimeoutSeconds since it was sent.
                    if (_lastResponse > time_check) {
                        time_check = _lastResponse;
                    }
                    if ((DateTime.UtcNow - time_check).TotalSeconds > IdleTimeoutSeconds) {
                        DebugLog.Append(StringTable.igx(-474623205), new object[] { Tag(), message.ID(), message.SocketSendUTC() });
                        // Stops iterating at once because FailOver clears this dictionary and
                        // further enumeration would throw.
                        FailOver();
                        break;
                    }
                    // Measured from the send time alone; with the default 1000 ms limit, a message
                    // sent 1.5 s ago with no reply sets the flag.
                    if ((DateTime.UtcNow - message.SocketSendUTC()).TotalMilliseconds > LatencyLimitMs) {
                        doCheck = true;
                    }
                }
                // Passes true while any in-transit message is over the latency limit, despite the
                // flag's name; it returns to false once no message is.
                SetOnline(doCheck);
            }
        }
    }

    /// <summary>
    /// Event thread: processes responses, sends queued messages, reconnects and checks for timeouts.
    /// </summary>
    /// <param name="state">Ignored.</param>
    void OnReceiveMessage(object state) {
        DebugLog.Append(StringTable.igx(-474623013), new object[] { Tag() });
        while (!_isDisposed) {
            // The one-second timeout keeps the pump, pings and timeout checks running even when no
            // signal is set.
            System.Threading.WaitHandle.WaitAny(_signals, 1000);
            if (_isDisposed) {
                break;
            }
            if (Mineria.HumanInput.TouchGestureListener.ManualIdleDetection && !IsIdleDetectionEnabled()) {
                Mineria.HumanInput.TouchGestureListener.DetectUserIdle();
            }
            // Responses are handled before sending so handlers see earlier replies before new
            // requests go out.
            CheckQueuedResponseMessages();
            if (ReadyState() == WebSocketState.Open) {
                OnPumpSendMessages();
            } else if (ReadyState() != WebSocketState.Closing) {
                lock (_messageQueue) {
                    // Reset before connecting so the thread does not spin on a queue signal while
                    // the socket is down; OnConnect sets it again.
                    _QueueSignal.Reset();
                }
                TryConnecting();
            }
            OnPingPump();
        }
        DebugLog.Append(StringTable.igx(-474623042), new object[] { Tag() });
    }

    /// <summary>
    /// A message code of -1 from the server triggers a fail over.
    /// </summary>
    private bool IsServerDisconnect(int messageId, int code, byte[] data) {
        bool ret = false;
        if (code == -1) {
            FailOver();
            ret = true;
        }
        return ret;
    }

    /// <summary>
    /// Queues the raw response for the event thread and matches it with the request it answers.
    /// </summary>
    /// <param name="bytes">Byte array that will deserialize into message.</param>
    /// <param name="utc">Time the message arrived.</param>
    void OnMessage(byte[] bytes, DateTime utc) {
        _lastResponse = utc;
        // The first four bytes hold the message ID; an input shorter than four bytes throws here.
        int msgCode = PendingRequest.ConvertToPublicCode(BitConverter.ToInt32(bytes, 0));
        PendingRequest sent = null;
        lock (_inTransitMessages) {
            // A reply that matches no in-transit ID keeps sent null and is treated as a server
            // push.
            if (_inTransitMessages.TryGetValue(msgCode, out sent)) {
                _inTransitMessages.Remove(msgCode);
            }
        }
        lock (_responseQueue) {
            _responseQueue.Add(new ReceivedMessage {
                MessageId = msgCode,
                SendMessage = sent,
                MessageData = bytes,
                UTCRecieved = utc
            });
            // Set inside the lock so the event thread cannot reset it between the add and the
            // signal.
            _ResponseSignal.Set();
        }
    }

    /// <summary>
    /// Hands a response to the request that sent it, or to the handler registered for its message code.
    /// </summary>
    /// <param name="messageId">Message identifier.</param>
    /// <param name="sent">The request the response answers, if any.</param>
    /// <param name="data">Bytes.</param>
    /// <param name="utc">Time the message arrived.</param>
    private void OnResponse(int messageId, PendingRequest sent, byte[] data, DateTime utc) {
        int code;
        if (sent != null) {
            try {
                sent.MessageBytes(data);
                if (sent.Arrival() != null) {
                    _LatencyRecorder.AddSample(sent.SocketSendUTC(),
                                                sent.Arrival().ArrivalTime,
                                                sent.Arrival().DepartureTime,
                                                utc,
                                                sent.Handler().Handle());
                }
            }
            catch (Exception ex) {
                sent.MessageTerminate();
                DebugLog.LogException(ex);
            }
        } else {
            // Server pushes carry their message code in bytes four to seven.
            code = PendingRequest.ConvertToPublicCode(BitConverter.ToInt32(data, 4));
            if (!IsServerDisconnect(messageId, code, data)) {
                lock (_handlers) {
                    ResponseHandler h;
                    if (_handlers.TryGetValue(code, out h)) {
                        try {
                            // A fresh handler is built from the factory for each push, wrapped in
                            // a request carrying the pushed message ID.
                            sent = new PendingRequest(h(), messageId, this);
                            sent.MessageBytes(data);
                        }
                        catch (Exception e) {
                            DebugLog.LogException(e);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Kills all queued and in-transit messages, notifies the handler registered for code -1 and clears all handlers.
    /// </summary>
    void ClearAllMessages() {
        List<PendingRequest> messageLeft = new List<PendingRequest>();

        lock (_messageQueue) {
            // Messages are gathered under each lock and terminated outside them, so termination
            // callbacks can queue new requests without deadlocking.
            messageLeft.AddRange(_messageQueue);
            _messageQueue.Clear();
            _QueueSignal.Reset();
        }

        lock (_inTransitMessages) {
            messageLeft.AddRange(_inTransitMessages.Values);
            _inTransitMessages.Clear();
        }

        foreach (PendingRequest message in messageLeft) {
            message.MessageTerminate();
        }

        lock (_handlers) {
            if (_handlers.ContainsKey(-1)) {
                // The -1 handler runs before the clear so it can react to the termination; all
                // handlers, including -3, must be registered again afterwards.
                _handlers[-1]().Handle(this);
            }

            _handlers.Clear();
        }

        DebugLog.Append(StringTable.igx(-474623076), new object[] { Tag() });
    }

    /// <summary>
    /// Signals the event thread once the socket is connected.
    /// </summary>
    private void OnConnect() {
        lock (_messageQueue) {
            _QueueSignal.Set();
        }
        DebugLog.Append(StringTable.igx(-474622902), new object[] { Tag() });
    }

    /// <summary>
    /// Starts connecting to the current server URL when there is no socket.
    /// </summary>
    private void TryConnecting() {
        lock (this) {
            if (_webSocket == null && !IsDisposed) {
                DebugLog.Append(StringTable.igx(-474622931), new object[] { Tag(), CurrentUrl() });
                ConnectTo(CurrentUrl());
            }
        }
    }

    /// <summary>
    /// Empties the <code>_responseQueue</code> and handles all of the responses.
    /// </summary>
    void CheckQueuedResponseMessages() {
        List<ReceivedMessage> responses = null;

        lock (_responseQueue) {
            if (_responseQueue.Count > 0) {
                responses = new List<ReceivedMessage>();
                responses.AddRange(_responseQueue);

                _responseQueue.Clear();
            }

            // Reset inside the same lock as the drain so a response added after this point sets
            // the signal again and is not missed.
            _ResponseSignal.Reset();
        }

        if (responses != null && responses.Count > 0) {
            foreach (ReceivedMessage response in responses) {
                OnResponse(response.MessageId, response.SendMessage, response.MessageData, response.UTCRecieved);
            }
        }
    }

    /// <summary>
    /// Sends a ping request and remembers when it was sent.
    /// </summary>
    private void HandlePing() {
        _lastPingUTC = DateTime.UtcNow;
        new PingRequest().Send(new Mineria.Network.BaseRequest(), Tag());
    }

    /// <summary>
    /// Sends all queued messages and issues a ping when the ping interval has passed.
    /// </summary>
    void OnPumpSendMessages() {
        List<PendingRequest> messages = null;

        lock (_messageQueue) {
            if (_messageQueue.Count > 0) {
                messages = new List<PendingRequest>();
                messages.AddRange(_messageQueue);
                _messageQueue.Clear();
            }
            // Reset under the queue lock so an Enqueue racing with this drain still leaves the
            // signal set for its new item.
            _QueueSignal.Reset();
        }

        if (messages != null && messages.Count > 0) {
            foreach (PendingRequest message in messages) {
                OnSendMessage(message);
            }
        }

        if (!_pingSuspended) {
            // With the default 120 seconds, a ping is sent once more than two minutes have passed
            // since the last one.
            if ((DateTime.UtcNow - _lastPingUTC).TotalSeconds > PingIntervalSeconds) {
                HandlePing();
            }
        }
    }

    /// <summary>
    /// Marks a message as in transit and writes it to the socket.
    /// </summary>
    private void OnSendMessage(PendingRequest message) {
        // Add this message to in transit
        message.SocketSendUTC(DateTime.MaxValue);
        lock (_inTransitMessages) {
            // Added before writing so a very fast reply can already find its request; a duplicate
            // ID here throws and is handled below.
            _inTransitMessages.Add(message.ID(), message);
        }
        try {
            byte[] data = message.GetMessageData();
            // Sending and recording the time are locked together so the socket is not swapped out
            // by a reconnect between them.
            lock (this) {
                _webSocket.Send(data);
                message.SocketSendUTC(DateTime.UtcNow);
            }
        }
        catch (Exception e) {
            lock (_inTransitMessages) {
                _inTransitMessages.Remove(message.ID());
            }
            message.MessageTerminate();
            DebugLog.Append(StringTable.igx(-474622964), new object[] { Tag(), message.ID() });
            DebugLog.LogException(e);
            // A failed write is treated as a lost connection, after the message itself has been
            // terminated.
            FailOver();
        }
    }

    #endregion

    #region Public Static Members

    // -------------------------------------------------------

    public static bool IsPingSuspended() {
        return _pingSuspended;
    }

    public static void SetPingSuspended(bool value) {
        _pingSuspended = value;
    }

    public static bool IsIdleDetectionEnabled() {
        return _idleDetectionEnabled;
    }

    public static void SetIdleDetectionEnabled(bool value) {
        _idleDetectionEnabled = value;
    }

    public static LatencyTracker LatencyStats() {
        return _LatencyRecorder;
    }

    public static void AddErrorHandler(ErrorHandler cb) {
        MessageErrorCallback += cb;
    }

    public static void RemoveErrorHandler(ErrorHandler cb) {
        MessageErrorCallback -= cb;
    }

    public static void RaiseError(Mineria.Network.ErrorMessage error) {
        if (MessageErrorCallback != null) {
            MessageErrorCallback(error);
        }
    }

    public static void ResetLatencyStats() {
        _LatencyRecorder.Reset();
    }

    /// <summary>
    /// Returns the socket with the given name, creating it for the given URL if needed.
    /// </summary>
    /// <param name="name">Friendly name identifier for this websocket instance.</param>
    /// <param name="url">Server url.</param>
    public static ManagedSocket GetOrCreate(string name, string url) {
        return GetOrCreate(name, new string[] { url });
    }

    /// <summary>
    /// Returns the socket with the given name, creating it if needed.
    /// This override includes an array of alternative server URLs.
    /// </summary>
    /// <param name="name">Friendly name identifier for this websocket instance.</param>
    /// <param name="url">Server url.</param>
    /// <param name="urls">An array of server urls</param>
    public static ManagedSocket GetOrCreate(string name, string url, string[] urls) {
        List<string> servers = new List<string>();
        servers.Add(url);

        if (urls != null) {
            servers.AddRange(urls);
        }

        return GetOrCreate(name, servers.ToArray());
    }

    /// <summary>
    /// Returns the socket with the given name, creating it for the given URLs if needed.
    /// The first socket created becomes the default instance.
    /// </summary>
    /// <param name="name">Friendly name identifier for this websocket instance.</param>
    /// <param name="urls">An array of server urls</param>
    public static ManagedSocket GetOrCreate(string name, string[] urls) {
        ManagedSocket connection = null;

        lock (_activeConnections) {
            if (_activeConnections.ContainsKey(name)) {
                connection = _activeConnections[name];
            } else {
                connection = new ManagedSocket(urls);
                connection.SetTag(name);
                _activeConnections.Add(name, connection);
            }

            // Assign instance
            if (_instance == null) {
                _instance = connection;
            }
        }

        return connection;
    }

    /// <summary>
    /// Fetch a socket by name.
    /// </summary>
    /// <returns>The instance.</returns>
    /// <param name="name">Name given on initialization. If null or empty the default instance is returned.</param>
    public static ManagedSocket Find(string name) {
        ManagedSocket connection = _instance;

        if (!string.IsNullOrEmpty(name)) {
            lock (_activeConnections) {
                // TryGetValue sets connection to null when the name is unknown, so a given but
                // unknown name never falls back to the default.
                _activeConnections.TryGetValue(name, out connection);
            }
        }

        return connection;
    }

    public static ManagedSocket FindDefault() {
        return Find(null);
    }

    /// <summary>
    /// Makes the socket with the given name the default instance.
    /// </summary>
    /// <returns>The socket, or null if none has that name.</returns>
    /// <param name="name">Name.</param>
    public static ManagedSocket Select(string name) {
        ManagedSocket connection = _instance;

        lock (_activeConnections) {
            // An unknown name leaves the default unchanged and returns null.
            if (_activeConnections.TryGetValue(name, out connection)) {
                _instance = connection;
            }
        }

        return connection;
    }

    /// <summary>
    /// Sends a ping on every socket whose event thread is running.
    /// </summary>
    public static void PingAll() {
        lock (_activeConnections) {
            foreach (ManagedSocket socket in _activeConnections.Values) {
                socket.PingIfRunning();
            }
        }
    }

    /// <summary>
    /// Removes and disposes the socket with the given name.
    /// </summary>
    /// <param name="name">Name to reference the connection we wish to close.</param>
    /// <param name="removeTerminationHandler">Unregisters the handler for code -1 before disposing.</param>
    public static void Remove(string name, bool removeTerminationHandler) {
        lock (_activeConnections) {
            ManagedSocket connection;

            if (_activeConnections.TryGetValue(name, out connection)) {
                _activeConnections.Remove(name);

                if (removeTerminationHandler) {
                    // Removing the -1 handler first keeps disposal from notifying the termination
                    // handler.
                    connection.UnregisterHandler(-1);
                }

                if (_instance == connection) {
                    _instance = null;
                }

                ResourceHelper.DestroyAndClear(ref connection);
            }
        }
    }

    /// <summary>
    /// Removes and disposes all sockets.
    /// </summary>
    /// <param name="removeTerminationHandler">Unregisters the handler for code -1 before disposing.</param>
    public static void RemoveAll(bool removeTerminationHandler) {
        lock (_activeConnections) {
            foreach (ManagedSocket socket in _activeConnections.Values) {
                if (removeTerminationHandler) {
                    socket.UnregisterHandler(-1);
                }
                ResourceHelper.DestroyObject(socket);
            }

            // Clearing after the loop avoids changing the dictionary while it is enumerated.
            _activeConnections.Clear();
            _instance = null;
        }
    }

    #endregion

    #region Nested Types

    private sealed partial class SocketConnector {
        internal System.Threading.ManualResetEvent ready;
        internal ManagedSocket owner;

        /// <summary>
        /// Runs on a pool thread: connects the owner's socket, then signals the waiting ConnectTo.
        /// </summary>
        internal void Connect(object state) {
            try {
                owner._webSocket.Connect();
                // ConnectTo closes the event once its wait has timed out.
                ready.Set();
            } catch (Exception e) {
                DebugLog.LogException(e);
            }
        }
    }

    /// <summary>
    /// A request in the socket: framed as message ID and command code (two little-endian int32)
    /// followed by the UTF-8 JSON body; the reply is parsed into the handler's response type.
    /// </summary>
    public sealed class PendingRequest {
        private IItemHandler _handler;
        private int _id;
        private ManagedSocket _socket;
        private DateTime _socketSendUTC;
        private Mineria.Network.BaseResponse _arrival;

        public PendingRequest(IItemHandler handler, int id, ManagedSocket socket) {
            _handler = handler;
            _id = id;
            _socket = socket;
        }

        public int ID() {
            return _id;
        }

        public IItemHandler Handler() {
            return _handler;
        }

        public DateTime SocketSendUTC() {
            return _socketSendUTC;
        }

        public void SocketSendUTC(DateTime value) {
            _socketSendUTC = value;
        }

        /// <summary>
        /// The parsed reply, whose ARR and DPT times feed the latency tracker; null before a reply.
        /// </summary>
        public Mineria.Network.BaseResponse Arrival() {
            return _arrival;
        }

        public byte[] GetMessageData() {
            byte[] body = System.Text.Encoding.UTF8.GetBytes(JsonHelper.SerializeGeneric(_handler.RequestData));
            byte[] data = new byte[8 + body.Length];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32LittleEndian(data, _id);
            System.Buffers.Binary.BinaryPrimitives.WriteInt32LittleEndian(new Span<byte>(data, 4, 4), _handler.ActionCode);
            Buffer.BlockCopy(body, 0, data, 8, body.Length);
            return data;
        }

        public void MessageBytes(byte[] data) {
            object response = JsonHelper.DeserializeAs(System.Text.Encoding.UTF8.GetString(data, 8, data.Length - 8), _handler.ResponseType);
            _arrival = response as Mineria.Network.BaseResponse;
            _handler.Handle(response);
            _handler.Handle(_socket);
        }

        /// <summary>
        /// Ends a message that gets no reply: the handler runs with a null response.
        /// </summary>
        public void MessageTerminate() {
            _handler.Handle((object)null);
            _handler.Handle(_socket);
        }

        public static int ConvertToPublicCode(int code) {
            return code;
        }
    }

    public sealed class PingRequest : ServerRequest<Mineria.Network.BaseRequest, Mineria.Network.BaseResponse> {
        /// <summary>
        /// Uses message code -2; errors are not shown and the ping does not block the caller.
        /// </summary>
        public PingRequest() : base(-2, StringTable.igx(-474623469)) {
            SetShowErrors(false);
            SetAsync(true);
        }
    }

    private sealed class ReceivedMessage {
        public int MessageId;
        public byte[] MessageData;
        public PendingRequest SendMessage;
        public DateTime UTCRecieved;
    }

    public delegate IItemHandler ResponseHandler();

    public delegate void ErrorHandler(Mineria.Network.ErrorMessage error);

    #endregion
}
