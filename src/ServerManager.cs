/*
 * Wraps the game server's HTTP API: each public method builds an optional JSON body, sends it
 * through RequestManager.Instance.Send to a path appended to URI, and maps the returned status
 * code to one of the caller's callbacks. Every call except CheckInternetConnection passes
 * SystemInfo.deviceUniqueIdentifier to Send, and Register sends that same identifier with the
 * player's name. Results arrive only through those callbacks, and which statuses produce a
 * callback differs per method. The nested structs are the request and response shapes that
 * Newtonsoft.Json serializes.
 */
using GameAnalyticsSDK;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

public class ServerManager : MonoBehaviour
{
    /// <summary>
    /// Cached singleton; Instance fills it on first use by finding the scene object named exactly
    /// ServerManager, so renaming that object breaks the lookup.
    /// </summary>
    private static ServerManager _instance;

    public static ServerManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.Find("ServerManager").GetComponent<ServerManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Base address; endpoint paths such as Login or User/ChangeName are appended with plain
    /// concatenation, so the value must end with a slash.
    /// </summary>
    [SerializeField] private string URI = "https://game-api.example/api/info/";

    /// <summary>
    /// Sets the cached instance as soon as Unity constructs the component.
    /// </summary>
    private ServerManager()
    {
        _instance = this;
    }

    private void Start()
    {
        GameAnalytics.Initialize();
    }

    /// <summary>
    /// Returns the first IPv4 address listed for this host, skipping IPv6 entries, and throws when
    /// the host has none.
    /// </summary>
    private string GetLocalIPAddress()
    {

        foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                return ip.ToString();
            }
        }
        throw new System.Exception("No network adapters with an IPv4 address in the system!");
    }

    private void Awake()
    {
        // When another object named ServerManager was found first, this duplicate is destroyed;
        // the kept one survives scene loads via DontDestroyOnLoad.
        if (GameObject.Find("ServerManager") != gameObject)
            Destroy(gameObject);

        DontDestroyOnLoad(gameObject);
    }



    /// <summary>
    /// Only a 200 reaches onSucceed with the deserialized list; any other status ends silently, so
    /// callers must not wait on the callback.
    /// </summary>
    public void GetMyLeaderBoard(System.Action<List<LeaderBoard>> onSucceed)
    {
        RequestManager.Instance.Send(RequestMethod.GET, URI + "MyLeaderboard", (statusCode, response) =>
        {
            if (statusCode == 200)
            {
                onSucceed(JsonConvert.DeserializeObject<List<LeaderBoard>>(response));
            }
        }, SystemInfo.deviceUniqueIdentifier, "");
    }


    /// <summary>
    /// Same handling as GetMyLeaderBoard, against the Leaderboard endpoint.
    /// </summary>
    public void GetLeaderBoard(System.Action<List<LeaderBoard>> onSucceed)
    {
        RequestManager.Instance.Send(RequestMethod.GET, URI + "Leaderboard", (statusCode, response) =>
        {
            if (statusCode == 200)
            {
                onSucceed(JsonConvert.DeserializeObject<List<LeaderBoard>>(response));
            }
        }, SystemInfo.deviceUniqueIdentifier, "");
    }

    /// <summary>
    /// A 200 yields the User and first tags analytics dimension 01, e.g. testGroup 2 becomes
    /// TestGroup(2); a 404 means this device has no account, so the caller is sent to registration;
    /// other statuses get no callback.
    /// </summary>
    public void Login(System.Action<User> onSucceed, System.Action onRegister)
    {
        RequestManager.Instance.Send(RequestMethod.GET, URI + "Login", (statusCode, response) =>
        {
            switch (statusCode)
            {
                case 200:
                    {
                        var user = JsonConvert.DeserializeObject<User>(response);

                        GameAnalytics.SetCustomDimension01(string.Format("TestGroup({0})", user.testGroup));

                        onSucceed(user);
                        break;
                    }
                case 404:
                    onRegister();
                    break;
                default:
                    break;
            }
        }, SystemInfo.deviceUniqueIdentifier, "");
    }

    public void Register(string userName, System.Action onSucceed)
    {
        // The body repeats the device id next to the chosen name, tying that name to the
        // identifier every other call sends.
        var reg = new RegisterStruct()
        {
            name = userName,
            deviceId = SystemInfo.deviceUniqueIdentifier
        };


        // Only 200 counts as success; failures reach no callback.
        RequestManager.Instance.Send(RequestMethod.POST, URI + "Register", (statusCode, response) =>
        {
            switch (statusCode)
            {
                case 200:
                    {
                        onSucceed();
                        break;
                    }
            }
        }, SystemInfo.deviceUniqueIdentifier, JsonConvert.SerializeObject(reg));
    }


    public void SetItem(List<UserItem> userItems, System.Action onSucceed)
    {
        // Wrapping the list gives a JSON object with an items field instead of a bare array;
        // SetTile and SetDeck do the same with userTiles and deck.
        var request = new SetItemStruct()
        {
            items = userItems
        };


        // This and the following Set methods call onSucceed only on 200 and ignore every other
        // status.
        RequestManager.Instance.Send(RequestMethod.POST, URI + "SetItems", (statusCode, response) =>
        {
            switch (statusCode)
            {
                case 200:
                    {
                        onSucceed();
                        break;
                    }
            }
        }, SystemInfo.deviceUniqueIdentifier, JsonConvert.SerializeObject(request));
    }

    public void SetTile(List<UserTile> userTiles, System.Action onSucceed)
    {
        var request = new TilesStruct()
        {
            userTiles = userTiles
        };


        RequestManager.Instance.Send(RequestMethod.POST, URI + "SetTiles", (statusCode, response) =>
        {
            switch (statusCode)
            {
                case 200:
                    {
                        onSucceed();
                        break;
                    }
            }
        }, SystemInfo.deviceUniqueIdentifier, JsonConvert.SerializeObject(request));
    }

    public void SetDeck(List<UnitInfoHolder> units, System.Action onSucceed)
    {
        var request = new Deck()
        {
            deck = units
        };

        RequestManager.Instance.Send(RequestMethod.POST, URI + "ChangeDeck", (statusCode, response) =>
        {
            switch (statusCode)
            {
                case 200:
                    {
                        onSucceed();
                        break;
                    }
            }
        }, SystemInfo.deviceUniqueIdentifier, JsonConvert.SerializeObject(request));
    }

    public void SetCurrency(int currencyType, int amount, System.Action onSucceed)
    {
        // currencyType is sent as a raw int; with the CurrencyType enum, Coin is 0 and Gem is 1.
        var request = new CurrencyStruct()
        {
            currencyType = currencyType,
            amount = amount
        };

        RequestManager.Instance.Send(RequestMethod.POST, URI + "SetCurrency", (statusCode, response) =>
        {
            switch (statusCode)
            {
                case 200:
                    {
                        onSucceed();
                        break;
                    }
            }
        }, SystemInfo.deviceUniqueIdentifier, JsonConvert.SerializeObject(request));
    }

    public void SetUserName(string userName, System.Action onSucceed)
    {
        var request = new ChangeNameStruct()
        {
            name = userName
        };

        RequestManager.Instance.Send(RequestMethod.POST, URI + "User/ChangeName", (statusCode, response) =>
        {
            switch (statusCode)
            {
                case 200:
                    {
                        onSucceed();
                        break;
                    }
            }
        }, SystemInfo.deviceUniqueIdentifier, JsonConvert.SerializeObject(request));
    }

    public void SetCode(string code, System.Action<Gift> onSucceed, System.Action onUsed, System.Action onWrongCode, System.Action onFail)
    {
        var request = new GiftCode()
        {
            code = code
        };
        print("request : " + code);
        RequestManager.Instance.Send(RequestMethod.POST, URI + "User/SetGiftCode", (statusCode, response) =>
        {
            print("response : " + statusCode);
            // Every status reaches exactly one callback: 200 with the decoded Gift, 201 for an
            // already used code, 404 for an unknown code, anything else onFail.
            switch (statusCode)
            {
                case 200:
                    {
                        onSucceed(JsonConvert.DeserializeObject<Gift>(response));
                        break;
                    }
                case 201:
                    {
                        onUsed();

                        break;
                    }
                case 404:
                    {
                        onWrongCode();

                        break;
                    }
                default:
                    {
                        onFail();
                        break;
                    }
            }
        }, SystemInfo.deviceUniqueIdentifier, JsonConvert.SerializeObject(request));
    }


    public void GetShopItems(System.Action<List<Models.ShopPackage>> onSuccess, System.Action onFail)
    {
        print("getting shop");
        RequestManager.Instance.Send(RequestMethod.GET, URI + "Shop", (statusCode, response) =>
        {
            print("shop received => " + response);
            switch (statusCode)
            {
                case 200:
                    {
                        onSuccess(JsonConvert.DeserializeObject<List<Models.ShopPackage>>(response));
                        break;
                    }
                case 404:
                    {
                        // A 404 is treated as an unregistered device: a guest named Guest User
                        // plus a number from 11111 to 99998 is registered, then the shop is
                        // requested again; each further 404 repeats this, and if registration does
                        // not return 200 nothing is called.
                        Register("Guest User" + UnityEngine.Random.Range(11111, 99999), () =>
                        {
                            GetShopItems(onSuccess, onFail);
                        });

                        break;
                    }
                default:
                    {
                        onFail();
                        break;
                    }
            }
        }, SystemInfo.deviceUniqueIdentifier, "");
    }

    public void Purchase(string sku, string token, System.Action onSucceed, System.Action onFailed, System.Action onError)
    {
        var request = new PurchaseStruct()
        {
            shopName = sku,
            token = token
        };

        RequestManager.Instance.Send(RequestMethod.POST, URI + "Shop/Purchase", (statusCode, response) =>
        {
            print("response : " + statusCode);

            // Splits outcomes three ways: 200 to onSucceed, 403 to onFailed, every other status to
            // onError, so a 403 is kept apart from other errors.
            switch (statusCode)
            {
                case 200:
                    {
                        onSucceed();
                        break;
                    }
                case 403:
                    {
                        onFailed();
                        break;
                    }

                default:
                    {
                        onError();
                        break;
                    }
            }
        }, SystemInfo.deviceUniqueIdentifier, JsonConvert.SerializeObject(request));
    }

    public void CheckInternetConnection(System.Action<bool> connection)
    {
        // Sends an empty device id and body; any status other than 200 reports false.
        RequestManager.Instance.Send(RequestMethod.GET, URI + "ConnectionTest", (statusCode, response) =>
        {
            if (statusCode == 200)
            {
                connection(true);
            }
            else
            {
                connection(false);
            }
        }, "", "");
    }


    /// <summary>
    /// Gift.Currency is read from the SetCode response; Newtonsoft maps it from the number 0 or 1
    /// or from the name Coin or Gem.
    /// </summary>
    public enum CurrencyType { Coin, Gem }

    public struct Gift
    {
        public CurrencyType Currency;
        public int Amount;
    }


    /// <summary>
    /// Field names in these request structs are serialized as written and form the JSON keys the
    /// server receives.
    /// </summary>
    public struct RegisterStruct
    {
        public string deviceId;
        public string name;
    }

    public struct SetItemStruct
    {
        public List<UserItem> items;
    }


    public struct TilesStruct
    {
        public List<UserTile> userTiles;
    }


    public struct Deck
    {
        public List<UnitInfoHolder> deck;
    }


    public struct CurrencyStruct
    {
        public int currencyType;
        public int amount;
    }



    public struct ChangeNameStruct
    {
        public string name;
    }


    public struct GiftCode
    {
        public string code;
    }


    public struct PurchaseStruct
    {
        public string shopName;
        public string token;
    }

}
