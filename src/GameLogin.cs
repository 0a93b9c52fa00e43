/*
 * Runs the networked login step of startup as an ITask that reports Progress and IsDone. StartTask
 * launches the Login coroutine, which sets the master config to gameServer and gameServerPort,
 * initialises the network, requests data one frame apart and then connects. After that, events
 * drive the flow. Connected asks for the server version, and a matching version triggers a login.
 * An unknown token creates an account and logs in again, and a successful login asks for the
 * tutorial flag, whose reply marks the task done. Failures, timeouts and the offline choice all go
 * through ChangeToOffline, which also marks the task done.
 */
using UnityEngine;
using System;
using Gravity.ColorRoad;
using System.Collections;
using System.Collections.Generic;
using Gravity;
using Gravity.DataBinding;

public class GameLogin : BindableMonoBehaviour, ITask
{
	static readonly ILogger logger = new UnityLogger (System.Reflection.MethodBase.GetCurrentMethod ().DeclaringType);

	public int clientVersion = 1;
	public float chooseServerTime = 2.0f;
	public List<string> serverList;
	public GameObject store;
	public SceneLoadingTask loadingTask;
	public string messageBoxName = "MessageBoxYesNoPanel";
	public string gameServer = "203.0.113.10";
	public int gameServerPort = 3214;

	IEnumerator timeoutTask;
	int serverIndex;
	bool enableServerList;
	State currentState;
	float progress;
	bool done;
	enum State { ChooseServer, ConnectToServer, CheckVersion, TryLogin, CreateAccount, EnterGame }
	/// <summary>
	/// StateCount matches the six members of State, so the state alone takes progress only up to
	/// 5/6 at EnterGame; only the tutorial flag reply sets it to 1.
	/// </summary>
	const int StateCount = 6;
	const float NetworkTimeout = 10f;

	State CurrentState {
		get { return currentState; }
		set {
			currentState = value;
			// Progress is the state's position over StateCount, e.g. CheckVersion (2) gives 2/6 ≈
			// 0.33.
			this.progress = (int)currentState / (float)StateCount;
		}
	}

	public int ServerIndex {
		get { return serverIndex; }
		// Each change is also written to PlayerPrefs after SetProperty has stored it, so the
		// choice is kept between runs.
		set { SetProperty (ref serverIndex, value); PlayerPrefs.SetInt ("ChuanYue.ServerIndex", this.serverIndex); }
	}

	public List<string> ServerList {
		get { return serverList; }
		set { SetProperty (ref serverList, value); }
	}

	public bool EnableServerList {
		get { return enableServerList; }
		set { SetProperty (ref enableServerList, value); }
	}

	public float Progress {
		get { return progress; }
	}

	public bool IsDone {
		get { return done; }
	}

	// Use this for initialization
	void Start ()
	{
		ClientNetworkService.Instance.ReplyLoginEvent += Instance_ReplyLoginEvent;
        ClientNetworkService.Instance.ReplyCreateAccountEvent += Instance_ReplyCreateAccountEvent;
		ClientNetworkService.Instance.ReplyGetServerVersionEvent += Instance_ReplyGetServerVersionEvent;
		ClientService.Instance.ReplyGetTutorialFlagEvent += Instance_ReplyGetTutorialFlagEvent;
        ConnectionController.Instance.ConnectionTimeout += OnConnectionTimeout;
        ConnectionController.Instance.Connected += OnConnected;
		var bm = BindingManager.Instance;
		bm.AddSource (this, "GameLogin");
		this.EnableServerList = false;
	}

	void OnDestroy ()
	{
		var bm = BindingManager.Instance;
		if (bm != null) {
			bm.RemoveSource (this);
		}

		ClientNetworkService.Instance.ReplyLoginEvent -= Instance_ReplyLoginEvent;
		ClientNetworkService.Instance.ReplyCreateAccountEvent -= Instance_ReplyCreateAccountEvent;
		ClientNetworkService.Instance.ReplyGetServerVersionEvent -= Instance_ReplyGetServerVersionEvent;
		ClientService.Instance.ReplyGetTutorialFlagEvent -= Instance_ReplyGetTutorialFlagEvent;
		if (ConnectionController.Instance != null) {
			ConnectionController.Instance.ConnectionTimeout -= OnConnectionTimeout;
			ConnectionController.Instance.Connected -= OnConnected;
		}
	}

	void ChangeToOffline ()
	{
		// Every failure path ends here, so IsDone becomes true and the startup queue moves on with
		// the network disabled and no network timeout left running.
		StopTimeout ();
		CurrentState = State.EnterGame;
        LocalServerService.Instance.BeginGame();
        ConnectionController.Instance.DisableNetwork = true;
		ConnectionController.Instance.Disconnect ();
        done = true;
	}

	void OnNetworkTimeout ()
	{
		logger.Info ("Network Timeout");
		ChangeToOffline ();
	}

	void OnConnectionTimeout ()
	{
		logger.Info ("Connection Timeout");
		ChangeToOffline ();
	}

	void OnConnected ()
	{
		// The version request gets a NetworkTimeout (10 s) guard; a successful login, the version
		// box or the switch to offline stops it.
		CurrentState = State.CheckVersion;
		ClientNetworkService.Instance.ServerService.GetServerVersion ();
		StartTimeout (() => OnNetworkTimeout ());
	}

	void Instance_ReplyLoginEvent (LoginResult result, LoginReplyMessage message)
	{
		// InvalidLoginToken is handled as "no account for this device": an account is created with
		// the device's unique identifier, and the create-account reply logs in again.
		if (result == LoginResult.InvalidLoginToken) {
			var deviceID = SystemInfo.deviceUniqueIdentifier;
			Debug.LogFormat ("Create new account {0}", deviceID);
			CurrentState = State.CreateAccount;
			ClientNetworkService.Instance.ServerService.CreateAccount (new AccountArgs () { deviceID = deviceID });

		} else if (result != LoginResult.Success) {
			Debug.LogFormat ("Login failed {0}", result);
			ChangeToOffline ();

		} else {
			//通知服务器平台信息
			var platformInfo = new PlatformInfo ();
			// Only iOS is told apart; every other runtime, the editor included, is reported as
			// Android.
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				platformInfo.devicePlatform = DevicePlatform.iOS;
			} else {
				platformInfo.devicePlatform = DevicePlatform.Android;
			}

			ClientNetworkService.Instance.ServerService.SetPlatformInfo (platformInfo);



			// On success the state reaches EnterGame; done is set by the tutorial flag reply.
			CurrentState = State.EnterGame;
			LocalServerService.Instance.BeginGame ();

			// The timeout started in OnConnected is cancelled only here, so the version check,
			// account creation and login retries all share that one window.
			StopTimeout ();
			ClientService.Instance.ServerService.GetTutorialFlag ();
		}
	}

	void Instance_ReplyCreateAccountEvent (AccountResult result)
	{
		if (result != AccountResult.Success) {
			Debug.LogFormat ("Create account failed {0}", result);
			ChangeToOffline ();

		} else {
			CurrentState = State.TryLogin;
			ConnectionController.Instance.SessionController.Login ();
		}
	}

	void Instance_ReplyGetTutorialFlagEvent(uint flag)
	{
		// The flag value is not used. Any reply points loadingTask at MainMenu and completes this
		// task at full progress.
		loadingTask.sceneName = "MainMenu";
        done = true;
        progress = 1;
	}

	void Instance_ReplyGetServerVersionEvent (int serverVersion)
	{
		// Any mismatch, older or newer, opens the prompt; the network flow and its timeout stop
		// here until the player answers.
		if (clientVersion != serverVersion) {
			StopTimeout ();
			var args = new MessageBoxManager.MessageBoxArgs ();
			args.titleText = "版本更新提示";
			args.messageText = "请更新游戏到最新版本";
			args.noText = "退出游戏";
			args.yesText = "离线模式";
			args.resultCallback = OnMessageBox;
			MessageBoxManager.Instance.Open (messageBoxName, args);
		} else {
			CurrentState = State.TryLogin;
			ConnectionController.Instance.SessionController.Login ();
		}
	}

	void OnMessageBox (MessageBoxResult result)
	{
		// No quits the application; any other result continues offline. The box is closed in both
		// cases.
		if (result == MessageBoxResult.No) {
			Application.Quit ();
		} else {
			ChangeToOffline ();
		}
		MessageBoxManager.Instance.Close (messageBoxName, true);
	}

	public void StartTask ()
	{
		if (store) {
			store.SetActive (true);
		}
		StartCoroutine (Login ());
	}

	IEnumerator Login ()
	{
		// The config is overwritten on every run, so values set in MasterServer.Awake are replaced
		// by the gameServer and gameServerPort settings.
		MasterServer.Instance.currentConfig =  new MasterServer.Config() { enableGameServer = true, gameServer = this.gameServer, gameServerPort = this.gameServerPort };
		var config = MasterServer.Instance.currentConfig;
		CurrentState = State.ConnectToServer;

		if (config.enableGameServer) {
			// As built above, enableGameServer is true, so Init receives the configured address
			// and port.
			NetworkCore.Instance.Init (config.gameServer, config.gameServerPort);
		} else {
			NetworkCore.Instance.Init ();
		}

		// Each yield return null waits one frame, so creating the data manager and the three data
		// requests happen in separate frames.
		yield return null;

		GameDataManager.GetInstance ();

		yield return null;

        var svc = ClientService.Instance.ServerService;
        svc.GetInventoryData();

		yield return null;

        svc.GetPlayerData();

        yield return null;

        svc.GetStateData();

        yield return null;

		if (config.enableGameServer) {
			// If Connect returns false, the flow goes offline at once; otherwise the outcome
			// arrives later through the Connected or ConnectionTimeout event.
			var connect = ConnectionController.Instance.Connect ();
			if (!connect) {
				ChangeToOffline ();
			}
		} else {
			ChangeToOffline ();
		}
	}

	void StartTimeout (Action action)
	{
		logger.Info ("StartTimeout");

		// If a timeout is already tracked, an error is logged and the field is replaced by the new
		// task, which is the one StopTimeout will cancel.
		if (timeoutTask != null) {
			logger.Error ("Task is already started");
		}

		timeoutTask = TimeService.Instance.CreateScheduledAction (action, TimeSpan.FromSeconds (NetworkTimeout));
		TimeService.Instance.StartTask (timeoutTask);
	}

	void StopTimeout ()
	{
		logger.Info ("StopTimeout");

		// Clearing the field means later calls do nothing, because several paths call this,
		// ChangeToOffline among them.
		if (timeoutTask != null) {
			TimeService.Instance.StopTask (timeoutTask);
			timeoutTask = null;
		}
	}

}
