/*
 * Keeps a Lidgren client connection to the game server and turns its status changes into events.
 * Awake subscribes to NetworkCore's Initialized event, and Update does nothing until that event
 * has fired. After that, each frame it pumps incoming messages and compares the client's
 * connection status with the previous frame's to call OnConnected or OnDisconnected. Connect and
 * DoReconnection each arm a single timeout through TimeService, which reaching Connected cancels.
 * An expired timeout either reports ConnectionTimeout or counts a failed retry and tries again
 * until connectRetry attempts are spent. currentState decides which event a success raises:
 * Connected after Connecting, Reconnected after Reconnecting.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Reflection;

using Lidgren.Network;
using Gravity.ColorRoad;

public class ConnectionController : MonoBehaviour
{
    /// <summary>
    /// Logger tagged with this class's type, found by reflection.
    /// </summary>
    private static readonly Gravity.ILogger logger = new Gravity.UnityLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Connecting is set only by Connect, Reconnecting by Reconnect and DoReconnection, Connected
    /// only by OnConnected; Disconnect, OnDisconnected and both timeout handlers set Disconnected.
    /// </summary>
    public enum NetworkState
    {
        Disconnected = 0,
        Connected,
        Connecting,
        Reconnecting,
    }

    //Config 
    public float connectTimeout = 5.0f;

    /// <summary>
    /// Attempts allowed after a drop: counter starts at 0 and each expired attempt adds one, so
    /// with 3 the attempts run at counter 0, 1 and 2, and the third expiry (counter 3) raises
    /// ReconnectionFailed; with the defaults that is up to three 5-second tries.
    /// </summary>
    public int connectRetry = 3;

    public event Action Connected;

    public event Action Disconnected;

    public event Action Reconnected;

    public event Action ConnectionTimeout;

    public event Action ReconnectionFailed;

    public NetworkState CurrentState
    {
        get { return currentState; }
    }

    /// <summary>
    /// True only while Connect has enabled reconnecting, Disconnect has not cleared it, and fewer
    /// than connectRetry attempts have timed out.
    /// </summary>
    public bool RetryConnection
    {
        get { return enableReconnect && (counter < connectRetry); }
    }

    public SessionController SessionController
    {
        get { return sessionController; }
    }

    /// <summary>
    /// Checked only by Reconnect; Connect ignores it.
    /// </summary>
    public bool DisableNetwork
    {
        get { return disableNetwork; }
        set { disableNetwork = value; }
    }

    private static ConnectionController instance;

    private SessionController sessionController;

    private IEnumerator timeoutTask;
    private IEnumerator waitNetworkTask;

    /// <summary>
    /// Status seen on the previous Update, so each change raises its handler once rather than every
    /// frame.
    /// </summary>
    private NetConnectionStatus lastStatus;
    private NetClient netClient;

    private int counter = 0;
    private bool enableReconnect;
    private bool connectedFlag;
    private bool initialized;
    private bool disableNetwork;

    private NetworkState currentState;

    /// <summary>
    /// Falls back to a scene search when the static is empty, for example after OnDisable cleared
    /// it; logs and returns null if no instance exists.
    /// </summary>
    public static ConnectionController Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType(typeof(ConnectionController)) as ConnectionController;
                if (!instance)
                {
                    Debug.Log("Can not find ConnectionController instance");
                }
            }
            return instance;
        }
    }

    #region Unity State Cycles

    private void OnDisable()
    {
        instance = null;
    }

    private void Awake()
    {
        instance = this;

        sessionController = GetComponent<SessionController>();
        // Kept across scene loads so the connection outlives the scene that created it.
        DontDestroyOnLoad(gameObject);

        // netClient is only set by this handler, which is why Update waits for it.
        NetworkCore.Instance.Initialized += OnNetworkInitialized;
    }

    void Update()
    {
        if (!initialized)
            return;

        // Incoming messages are dispatched before the status check on the same frame.
        NetworkCore.Instance.GetMessage();

        NetConnectionStatus newStatus = netClient.ConnectionStatus;
        // Only changes into Connected or Disconnected call a handler; other statuses just update
        // lastStatus.
        if (newStatus != lastStatus)
        {
            if (newStatus == NetConnectionStatus.Connected)
            {
                OnConnected();
            }
            else if (newStatus == NetConnectionStatus.Disconnected)
            {
                OnDisconnected();
            }
        }

        lastStatus = netClient.ConnectionStatus;

        // Losing reachability forces a disconnect; when the status later turns Disconnected,
        // OnDisconnected raises the event but starts no retry, since currentState is no longer
        // Connected.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            if (lastStatus != NetConnectionStatus.Disconnected)
            {
                Disconnect();
            }
        }
    }

    #endregion

    /// <summary>
    /// Returns false without touching any state when the internet is unreachable; true only means
    /// an attempt began. Its timeout reports ConnectionTimeout and never retries.
    /// </summary>
    public bool Connect()
    {
        logger.Info("Connect to server");

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            logger.Debug("Internet is not reachable");
            return false;
        }

        // Reset so the first Connected status Update sees counts as a change.
        lastStatus = NetConnectionStatus.Disconnected;
        currentState = NetworkState.Connecting;
        enableReconnect = true;

        NetworkCore.Instance.Start();
        NetworkCore.Instance.Connect();

        StartTimeout(() => { OnConnectionTimeout(); });

        return true;
    }

    /// <summary>
    /// Clears enableReconnect so RetryConnection becomes false, and shuts the client down, which is
    /// why Connect starts it again.
    /// </summary>
    public void Disconnect()
    {
        logger.Info("Disconnect from server");

        currentState = NetworkState.Disconnected;
        enableReconnect = false;

        NetworkCore.Instance.Disconnect();
        NetworkCore.Instance.Shutdown();
    }

    /// <summary>
    /// If not already disconnected, tears the connection down and raises Disconnected itself before
    /// reconnecting. Setting Reconnecting after a successful Connect makes OnConnected raise
    /// Reconnected, but the timeout is the one Connect armed, so its expiry raises
    /// ConnectionTimeout rather than counting retries.
    /// </summary>
    public void Reconnect()
    {
        if (disableNetwork)
            return;

        if (currentState != NetworkState.Disconnected)
        {
            Disconnect();

            if (Disconnected != null)
            {
                Disconnected();
            }

            NetUtility.Sleep(50);
        }

        bool success = Connect();
        if (success == false)
        {
            if (ReconnectionFailed != null)
            {
                ReconnectionFailed();
            }

            return;
        }

        currentState = NetworkState.Reconnecting;
    }

    private IEnumerator WaitNetworkInitialized()
    {
        logger.Info("WaitNetworkInitialized Started");

        while (netClient.Status == NetPeerStatus.NotRunning)
        {
            logger.Info("WaitNetworkInitialized Waiting...");
            yield return null;
        }

        NetworkCore.Instance.Connect();

        StartTimeout(() => { OnConnectionTimeout(); });

        waitNetworkTask = null;

        logger.Info("WaitNetworkInitialized Ended");
    }

    /// <summary>
    /// Keeps the client running and only cycles the connection. It sets Reconnecting so success
    /// raises Reconnected, and arms OnReconnectionTimeout so an expiry counts as a failed attempt;
    /// counter is raised there, not here.
    /// </summary>
    private void DoReconnection()
    {
        logger.Info("DoReconnection: counter={0}", counter);

        currentState = NetworkState.Reconnecting;

        NetworkCore.Instance.Disconnect();
        NetworkCore.Instance.Connect();

        StartTimeout(() => { OnReconnectionTimeout(); });
    }

    /// <summary>
    /// Stops the timeout first so a late expiry cannot mark a live connection Disconnected. If a
    /// timeout already fired and the connection arrives afterwards, state is Disconnected and
    /// neither event is raised.
    /// </summary>
    private void OnConnected()
    {
        logger.Info("OnConnected");

        StopTimeout();
        connectedFlag = true;
        // A successful connection starts a fresh series of up to connectRetry attempts.
        counter = 0;

        if (currentState == NetworkState.Connecting)
        {
            if (Connected != null)
            {
                Connected();
            }
        }
        else if (currentState == NetworkState.Reconnecting)
        {
            if (Reconnected != null)
            {
                Reconnected();
            }
        }

        currentState = NetworkState.Connected;
    }

    /// <summary>
    /// Raises Disconnected for every change to Disconnected status, failed attempts included.
    /// </summary>
    private void OnDisconnected()
    {
        logger.Info("OnDisconnected");

        // Only a dropped connection starts reconnecting; a failed attempt is left to its running
        // timeout, which counts it and starts the next one.
        bool dropped = currentState == NetworkState.Connected;
        currentState = NetworkState.Disconnected;

        if (Disconnected != null)
        {
            Disconnected();
        }

        // After a drop counter is 0, as OnConnected reset it, so a retry starts unless
        // connectRetry is 0 or less or reconnecting was disabled.
        if (dropped && RetryConnection)
        {
            DoReconnection();
        }
    }

    /// <summary>
    /// Leaves the client attempting; if it connects later, OnConnected finds Disconnected and
    /// raises no event.
    /// </summary>
    private void OnConnectionTimeout()
    {
        logger.Info("OnConnectionTimeout");

        currentState = NetworkState.Disconnected;

        if (ConnectionTimeout != null)
        {
            ConnectionTimeout();
        }

        timeoutTask = null;
    }

    private void OnReconnectionTimeout()
    {
        logger.Info("OnReconnectionTimeout");

        currentState = NetworkState.Disconnected;

        timeoutTask = null;
        // Counts this expired attempt before RetryConnection compares it with connectRetry.
        counter++;

        if (RetryConnection)
        {
            DoReconnection();
        }
        else
        {
            logger.Info("Retry connection ended.");

            if (ReconnectionFailed != null)
            {
                ReconnectionFailed();
            }
        }
    }

    /// <summary>
    /// Runs on every NetworkCore.Init, each of which builds a new client, so the cached reference
    /// is replaced each time.
    /// </summary>
    private void OnNetworkInitialized()
    {
        netClient = NetworkCore.Instance.Client;
        lastStatus = NetConnectionStatus.Disconnected;

        initialized = true;
    }

    private void StartTimeout(Action action)
    {
        // A running timeout is stopped first, so only the new one can fire.
        StopTimeout();

        // One-shot action after connectTimeout seconds; the handle is kept so OnConnected or a
        // newer StartTimeout can cancel it.
        timeoutTask = TimeService.Instance.CreateScheduledAction(action, TimeSpan.FromSeconds(this.connectTimeout));
        TimeService.Instance.StartTask(timeoutTask);
    }

    /// <summary>
    /// Does nothing when no timeout is pending, so it can be called repeatedly.
    /// </summary>
    private void StopTimeout()
    {
        if (timeoutTask != null)
        {
            TimeService.Instance.StopTask(timeoutTask);
            timeoutTask = null;
        }
    }
}
