/*
 * Runs the login scene. It fetches a JSON document from the master server, shows any notice, sets
 * the lobby server address and port, checks the app version against the minimum, then uses a
 * stored Google identity or a guest identity and connects to the lobby. After the connection,
 * OnConnected sends the login and OnLogin stores the user's level and loads the Game scene. A
 * network failure offers a retry, and an old version offers a store link. Meanwhile Update spawns
 * a spot particle on the loading panel about every half second.
 */
using Peldaro;
using Kernys.Bson;
using UnityEngine;

public class Login : Peldaro.MonoBehaviour
{
    private LobbyPopupManager _popupManager;
    private bool _ignoreNoticeFlag = false;

    private float _particleAt;
    private float _particleInterval = 0.5f;
    private GameObject _loadingPanelGo;

    public GameObject[] SpotParticles;

    private UILabel _statusLabel;

    void Start()
    {
        _popupManager = GameObject.Find("Popups").GetComponent<LobbyPopupManager>();
        _loadingPanelGo = GameObject.Find("LoadingPannel");
        _statusLabel = GameObject.Find("StatusLabel").GetComponent<UILabel>();
        _particleAt = Time.time;
        GameObject.Find("VersionLabel").GetComponent<UILabel>().text = "v"+new TrackedBundleVersion().current.version;

        // The build phase label is filled only outside production.
        if (PeldaroSettings.Phase != PeldaroSettings.PeldaroPhase.Production)
        {
            GameObject.Find("BuildPhaseLabel").GetComponent<UILabel>().text = PeldaroSettings.Phase.ToString();
        }

        CheckMasterServer();



        _statusLabel.text = "Loading...";
        PeldaroTweenManager.tweenAlpha(_statusLabel.gameObject,1f, 0, UITweener.Style.Loop, UITweener.Method.EaseInOut, 0.1f, null);

    }

    void Update()
    {
        if (_particleAt + _particleInterval < Time.time)
        {
            GameUtils.GenSpotParticle(
                _loadingPanelGo.transform,
                (GameObject)Instantiate(SpotParticles[Random.Range(0, SpotParticles.Length)]),
                GameUtils.GetScreenUnit());

            _particleAt = Time.time;
        }
    }

    private void RetryCheckMasterServer()
    {
        CheckMasterServer();
    }

    private void CheckMasterServer()
    {
        // The platform query is added only for Android, iOS and the macOS editor; other platforms
        // ask without it.
        string url = "https://" + PeldaroSettings.MasterServerAddress + "/satellite.json";

        switch(Application.platform)
        {
            case RuntimePlatform.Android:
                url += "?os=android";
            break;
            case RuntimePlatform.IPhonePlayer:
            case RuntimePlatform.OSXEditor:
                url += "?os=ios";
            break;
        }

        StartCoroutine(parseMasterInfo(new WWW(url)));
    }

    private System.Collections.IEnumerator parseMasterInfo(WWW res)
    {
        yield return res;
        // WWW reports success with a null error.
        if (res.error == null)
        {
            Debug.Log("masterInfo: "+res.text);

            var json = SimpleJSON.JSON.Parse(res.text);

            var noticeTitle = (string)json["title"];
            if(!string.IsNullOrEmpty(noticeTitle))
            {
                var message = (string)json["message"];
                // A notice stops the login here, unless it is marked with this tag.
                _ignoreNoticeFlag = message.Contains("#PASSTHROUGH#");
                _popupManager.showOneButtonPopup(message, "Close", new EventDelegate(ReloadScene));
                // Without the tag the coroutine ends here, and closing the popup reloads the
                // scene.
                if (!_ignoreNoticeFlag) yield break;
            }

            PeldaroNetwork.LobbyServerIpAddress = json["ipAddress"];
            // The port comes as a string; a value that is not a number makes Convert.ToInt32
            // throw.
            PeldaroNetwork.LobbyServerPort = System.Convert.ToInt32((string)json["sslPort"]);

            var storeUrl = (string)json["storeUrl"];

            // CompareAppVersion returns true when the current version is at least minVersion.
            if(!CompareAppVersion(json["minVersion"], new TrackedBundleVersion().current.version))
            {
                Debug.Log("Min version is bigger than current");

                // The callback is found by method name and carries the store URL as its one
                // parameter.
                var callback = new EventDelegate(this, "MoveToStore");
                callback.parameters[0].value = storeUrl;

                _popupManager.showOneButtonPopup("업데이트가 필요합니다.", "Update", callback);
            }
            else
            {
                //google login
                SocialOrGuestLogin();
            }

        }
        else
        {
            _popupManager.showOneButtonPopup("Please check network connection.","OK", new EventDelegate(RetryCheckMasterServer));
            Debug.Log("WWW Error: " + res.error);
        }
    }

    private void ReloadScene()
    {
        Application.LoadLevel("Login");
    }

    private void MoveToStore(string storeUrl) 
    {
        Application.OpenURL(storeUrl);
    }

    /// <summary>
    /// Compares the first three dot-separated parts as integers, with missing or non-numeric parts
    /// counting as 0, and the first part that differs decides. "1.2" against "1.10.0" is true
    /// because 2 &lt; 10; "2.0" against "1.9.9" is false; equal versions are true.
    /// </summary>
    private bool CompareAppVersion(string required, string current)
    {
        Debug.Log("required :"+required+", current: "+current);
        var requiredList = required.Split('.');
        var currentList = current.Split('.');

        for(int i=0; i < 3; i++)
        {
            int requiredPart, currentPart;
            if(i < requiredList.Length)
            {
                if(!int.TryParse(requiredList[i], out requiredPart))
                {
                    requiredPart = 0;
                }
            }
            else
            {
                requiredPart = 0;
            }

            if (i < currentList.Length)
            {
                if (!int.TryParse(currentList[i], out currentPart))
                {
                    currentPart = 0;
                }
            }
            else
            {
                currentPart = 0;
            }

            if (requiredPart > currentPart)
            {
                return false;
            }
            else if (requiredPart < currentPart)
            {
                return true;
            }
        }
        return true;
    }

    private string GenerateGuid()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    private void SetupGuestIdAndName()
    {
        PeldaroNetwork.isGuest = true;
        var guestID = PlayerPrefs.GetString("GuestID");
        var guestName = PlayerPrefs.GetString("GuestName");

        // The guest ID and name are made once and kept in PlayerPrefs, so later launches reuse
        // them. Random.Range with ints excludes the top, so names run from Guest1 to Guest9999.
        if(string.IsNullOrEmpty(guestID))
        {
            guestID = GenerateGuid();
            PlayerPrefs.SetString("GuestID", guestID);

            guestName = "Guest" + Random.Range(1, 10000);
            PlayerPrefs.SetString("GuestName", guestName);
            
        }

        // Guest keys get a "Temp" prefix and Google keys get "G".
        PeldaroNetwork.metaKey = "Temp" + guestID;
        PeldaroNetwork.userName = guestName;
    }

    private void SocialOrGuestLogin()
    {
        PeldaroNetwork.isGuest = false;
        var googleID = PlayerPrefs.GetString("GoogleID");
        // A stored Google ID takes priority; without one, the guest identity is used.
        if(!string.IsNullOrEmpty(googleID))
        {
            PeldaroNetwork.metaKey = "G" + googleID;
            PeldaroNetwork.userName = PlayerPrefs.GetString("GoogleName");
        }
        else
        {
            //Guest Login
            SetupGuestIdAndName();
        }

        //이미지 URL
        PeldaroNetwork.profileImageUrl = string.Empty;

        ConnectToLobbyServer();
    }

    private void ConnectToLobbyServer()
    {
        PeldaroNetwork.ConnectToLobbyServer();
    }


    private void MoveToGame()
    {
        Application.LoadLevel("Game");
    }



    private void OnLogin(BSONObject obj)
    {
        // The level is read from the nested "user" object of the login reply.
        var jUserInfo = (BSONObject)obj["user"];
        GameManager.CurrentLevel = (int)jUserInfo["level"];

        MoveToGame();
    }

    void OnConnected(ServerConnection type)
    {
        Debug.Log("OnConnected: " + type);

        // Only a lobby server connection triggers the login request.
        switch(type)
        {
            case ServerConnection.LobbyServer:
                PeldaroNetwork.Login();
                break;
        }
    }
}
