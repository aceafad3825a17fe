/*
 * Holds the signed-in player's session: the auth token and the Authorization header built from it,
 * user and avatar ids, guest and email-confirmed flags, name, email, energy and coins, and the
 * large server config. SetLoggedState fills it from a login response and saves it to PlayerPrefs
 * under "_payload_" keys. IsUserPersisted reads the same keys back on a later launch, and
 * ResetPersistentUser deletes them and clears the token. In dev mode, a non-empty
 * "test_auth_token" config value replaces the token on both the login and restore paths.
 */
#pragma warning disable 0168
#pragma warning disable 0219

using System;
using Assets.Scripts.Helpers;
using System.Collections.Generic;
using UnityEngine;
using Welsano.Audio;
using Welsano.Helpers;
using ThirdParty.Notifications;

public class GameData {


	/// <summary>
	/// Built only by SetLoggedState and IsUserPersisted and set to null by ResetPersistentUser.
	/// buildAuthDict hands out this same dictionary, which is null before any login.
	/// </summary>
	private Dictionary<string,string> authTokenHeader;

	public bool IsGuestUser { get; private set; }

	public string AuthToken {
		get;
		private set;
	}
	private bool isEmailConfirmed;

	private int avatarId;
	private int userId;

    public int EnergyDaily { get; private set; }
    public int EnergyPremium { get; private set; }
    public int Coins { get; private set; }

    private int energyDaily, energyPremium;

    private string username;
    public string EmailId { get; private set; }

    /// <summary>
    /// Stays null until SetBigConfig runs, and GetTheme reads through it without a check.
    /// </summary>
    private ConfigBig.RootObject bigConfig = null;

    public int GetAvatarId()
    {
        return avatarId;
    }

    public int GetUserId()
    {
        return userId;
    }

    public string Username
    {
        get { return username; }
        set
        {
            // A null name (a user without one) is taken as empty. The trimmed name is saved to
            // PlayerPrefs and sent as a notification tag.
            username = (value ?? string.Empty).Trim();
            PlayerPrefs.SetString("_payload_username", username);
            ThirdParty.Notifications.OneSignalManager.SharedInstance.AddTag("username", username);
        }
    }

    public int ChangePAPrice { get; set; }

    public void SetBigConfig(ConfigBig.RootObject pBigConfig)
    {
        bigConfig = pBigConfig;

        // Only a non-null appCacheVersion is saved. A null one leaves the last saved value in
        // PlayerPrefs.
        if (pBigConfig.payload.game.appCacheVersion != null)
        {
            PlayerPrefs.SetString("_payload_appCacheVersion", pBigConfig.payload.game.appCacheVersion);
        }
    } 
        
    public ConfigBig.RootObject GetBigConfig()
    {
        return bigConfig;
    }

	public Dictionary<string,string> buildAuthDict() {

		return authTokenHeader;

	}

    public void UpdateEnergyInfo(int energyDaily, int energyPremium, int coins)
    {



        EnergyDaily = energyDaily;
        EnergyPremium = energyPremium;
        Coins = coins;

        // The values are stored first and then pushed to the menu screen, so MenuScreen.instance
        // must exist when this runs.
        MenuScreen.instance.UpdatePlayerInfo(energyDaily, energyPremium, coins);
    }

	public bool SetLoggedState(LoginResponse.RootObject lr) {

        // Expired session, logout and server errors are checked in that order. Each shows a
        // message and returns false before any field changes.
        if (lr.session != null && lr.session.expired)
        {
            InfoPanel.instance.ShowErrorMessage("Session is expired!!!");
            return false;
        }

        if (lr.failback != null && lr.failback.logout)
        {
            InfoPanel.instance.ShowErrorMessage("Session is logged out!!!");
            return false;
        }

        if (lr.errors != null && lr.errors.Count > 0)
        {
            InfoPanel.instance.ShowErrorMessage("Error occured while authing!!!\n" + lr.errors[0]);
            return false;
        }


        AuthToken = lr.payload.token;

        // The dev override runs after the server token is stored, so it always wins when set.
        if (Assets.Scripts.Api.Config.GetConfigBool("devMode")
            && !string.IsNullOrEmpty(Assets.Scripts.Api.Config.GetConfigString("test_auth_token")))
        {
        	AuthToken = Assets.Scripts.Api.Config.GetConfigString("test_auth_token");
        }

        // A response without a user gives userId 0.
        userId = lr.payload.user != null ? lr.payload.user.id : 0;

        // For example, the token "abc" gives the header value "Bearer abc".
        authTokenHeader = new Dictionary<string, string>
        {
        { "Authorization", "Bearer " + AuthToken }
        };

        if (lr.payload.user != null)
        {
            IsGuestUser = lr.payload.user.guest;
            // Only user state 1 counts as a confirmed email.
            isEmailConfirmed = (lr.payload.user.state == 1) ? true : false;
            Username = lr.payload.user.username;
            EmailId = lr.payload.user.email;
        }
        else
        {
            IsGuestUser = false;
            isEmailConfirmed = false;
            Username = string.Empty;
            EmailId = string.Empty;
        }
       
      
        // The avatar check comes last. A missing or zero avatar id returns false after the token,
        // header and user fields have already been replaced, and nothing is saved to PlayerPrefs.
        if (lr.session != null && lr.session.avatar != null && lr.session.avatar.id != 0)
        {
            avatarId = lr.session.avatar.id;
        }
        else
        {
            InfoPanel.instance.ShowErrorMessage("Avatar from server is NULL!!!");
            Debug.Log("Avatar from server is NULL!!!");
            return false;
        }
        SaveToPersistency();
        return true;
	}

	private void SaveToPersistency() {
		PlayerPrefs.SetString ("_payload_auth_token",AuthToken);
		PlayerPrefs.SetInt ("_payload_is_guest", (IsGuestUser?1:0));
		PlayerPrefs.SetInt ("_payload_is_email_confirmed", (isEmailConfirmed?1:0)); 

		PlayerPrefs.SetInt ("_payload_avatarId", avatarId);
		PlayerPrefs.SetInt ("_payload_getUserId", userId);
        PlayerPrefs.SetString("_payload_username", Username);
        PlayerPrefs.SetString("_payload_email", EmailId);
	}

	/// <summary>
	/// The result is discarded, so any fields restored before a missing key stay set.
	/// </summary>
	public void LoadUserIfPersisted() {
		IsUserPersisted ();
        
	}

	/// <summary>
	/// Keys are read in a fixed order, and the first missing key returns false. Fields read before
	/// it keep their new values, and the header is rebuilt only when every key is present. A stored
	/// avatarId of 0 still returns false, but only after the header has been built.
	/// </summary>
	public bool IsUserPersisted() {


		if (PlayerPrefs.HasKey ("_payload_auth_token")) {
			AuthToken = PlayerPrefs.GetString("_payload_auth_token");
		} else {
			return false;
		}

		if (Assets.Scripts.Api.Config.GetConfigBool("devMode")
            && !string.IsNullOrEmpty(Assets.Scripts.Api.Config.GetConfigString("test_auth_token")))
		{
			AuthToken = Assets.Scripts.Api.Config.GetConfigString("test_auth_token");
		}

		if (PlayerPrefs.HasKey ("_payload_is_guest")) {
			IsGuestUser = (PlayerPrefs.GetInt("_payload_is_guest") == 1);
		} else {
			return false;
		}

		if (PlayerPrefs.HasKey ("_payload_is_email_confirmed")) {
			isEmailConfirmed = (PlayerPrefs.GetInt("_payload_is_email_confirmed") == 1);
		} else {
			return false;
		}

		if (PlayerPrefs.HasKey ("_payload_avatarId")) {
			avatarId = PlayerPrefs.GetInt("_payload_avatarId");
		} else {
			return false;
		}

		if (PlayerPrefs.HasKey ("_payload_getUserId")) {
			userId = PlayerPrefs.GetInt("_payload_getUserId");
		} else {
			return false;
		}

        if (PlayerPrefs.HasKey("_payload_username"))
        {
            // Goes through the Username setter, which trims the name, saves it again and updates
            // the notification tag.
            Username = PlayerPrefs.GetString("_payload_username");
        }
        else
        {
            return false;
        }

        if (PlayerPrefs.HasKey("_payload_email"))
        {
            EmailId = PlayerPrefs.GetString("_payload_email");
        }
        else
        {
            return false;
        }


		authTokenHeader = new Dictionary<string, string>
		{
			{ "Authorization", "Bearer " + AuthToken }
		};

		if (avatarId == 0) {
			return false;
		}
		
		return true;
	}

	public void ResetPersistentUser(bool notifyServer) {

		if (notifyServer)
        {
            // The request's headers are read from buildAuthDict when the request is built, before
            // the header is cleared below. The local keys are deleted without waiting for the
            // server reply.
            ClientServerManager.SendServerCall<string>(new CSRequestHelper
                    {
                        Uri = Assets.Scripts.Api.RestApi.getAPI_deleteAuth_Logout(),
                        Method = "DELETE",
                        Headers = Welsano.GameManager.Instance.getGameData().buildAuthDict()
                    }, delegate (string response)
                    {
                        var res = JsonUtility.FromJson<poco.BaseRootObject>(response);

                        if (res.status != "success")
                        {
                            // A failed logout only shows the errors and stays on the current
                            // screen.
                            Welsano.GameManager.Instance.Response_ShowErrors("getAPI_deleteAuth_Logout", res, false);
                        }
                    });
        }

        PlayerPrefs.DeleteKey ("_payload_auth_token");
		PlayerPrefs.DeleteKey ("_payload_is_guest");
		PlayerPrefs.DeleteKey ("_payload_is_email_confirmed");
		PlayerPrefs.DeleteKey ("_payload_avatarId");
		PlayerPrefs.DeleteKey ("_payload_getUserId");
        PlayerPrefs.DeleteKey("_payload_username");
        PlayerPrefs.DeleteKey("_payload_email");

		// Only the token and header are cleared. The user id, avatar id, name and email stay in
		// memory.
		AuthToken = null;
		authTokenHeader = null;

	}

	public bool IsUserLoggedIn() {
		// A null or empty token both count as logged out.
		return AuthToken != null && AuthToken.Length > 0;
	}

	public ConfigBig.Theme GetTheme() {
		return GetBigConfig().payload.ui.theme;
	}

}
