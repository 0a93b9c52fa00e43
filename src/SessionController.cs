using System;
using UnityEngine;
using Gravity.ColorRoad;

/// <summary>
/// Logs in to the game server with the device id as login token and reports the session from
/// the server's login and logout replies; logs in again after a reconnect and counts a failed
/// reconnection as logged out.
/// </summary>
public class SessionController : MonoBehaviour
{
    public event Action LoggedIn;

    public event Action LoggedOut;

    void Awake()
    {
        ClientNetworkService.Instance.ReplyLoginEvent += OnReplyLogin;
        ClientNetworkService.Instance.ReplyLogoutEvent += OnReplyLogout;
    }

    void Start()
    {
        var connection = GetComponent<ConnectionController>();
        connection.Reconnected += Login;
        connection.ReconnectionFailed += OnReconnectionFailed;
    }

    void OnDestroy()
    {
        ClientNetworkService.Instance.ReplyLoginEvent -= OnReplyLogin;
        ClientNetworkService.Instance.ReplyLogoutEvent -= OnReplyLogout;
    }

    public void Login()
    {
        ClientNetworkService.Instance.ServerService.Login(SystemInfo.deviceUniqueIdentifier);
    }

    private void OnReplyLogin(LoginResult result, LoginReplyMessage reply)
    {
        Debug.LogFormat("Login {0}", result);
        if (result == LoginResult.Success && LoggedIn != null)
        {
            LoggedIn();
        }
    }

    private void OnReconnectionFailed()
    {
        if (LoggedOut != null)
        {
            LoggedOut();
        }
    }

    private void OnReplyLogout(LoginResult result)
    {
        if (result == LoginResult.Success && LoggedOut != null)
        {
            LoggedOut();
        }
    }
}
