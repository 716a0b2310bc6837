/*
 * Sends game requests as HTTP form posts to one server URL and reports each outcome to an optional
 * callback. Init must run first: it creates a persistent GameObject hosting the single component,
 * which is needed to run coroutines, and stores the URL. Each request method checks that Init
 * happened, builds a field dictionary with the device identifier and an action name, and hands it
 * to StartRequest. StartRequest either posts the fields and polls the reply in a coroutine or,
 * when the device is offline, answers the callback at once. ParseServerResponse splits an
 * ampersand-joined key=value reply into a dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solrenix.Net
{
    public class NetManager : MonoBehaviour
    {
        /// <summary>
        /// Receives the outcome of one request: Ok responses carry the raw reply text, and Error
        /// responses carry a readable description.
        /// </summary>
        public delegate void ServerSimpleResponse(NetResponse response);

        //PRIVATE
        static NetManager _instance;
        static string _serverURL = "";
        /// <summary>
        /// Seconds the coroutine waits for a reply before treating the request as failed; with 0.1
        /// s steps that is about 50 polls.
        /// </summary>
        static float _timeToRequest = 5.0f;
        static bool _isInit = false;
        const string _debugPrefix = "SolrenixNet.NetManager: ";

        //MANAGER INIT
        public static void Init(string ServerURL)
        {
            // A repeated Init only warns, so the first URL stays in use and no second host object
            // is made.
            if (!_isInit)
            {
                GameObject incubator = new GameObject(typeof(NetManager).Name);
                _instance = incubator.AddComponent<NetManager>();
                // Keeps the host across scene loads so pending request coroutines are not stopped
                // along with it.
                DontDestroyOnLoad(incubator);

                _serverURL = ServerURL;

                _isInit = true;
                Debug.Log(_debugPrefix + "initialized successfully");
            }
            else
            {
                Debug.LogWarning(_debugPrefix + "has been initialized before");
            }
        }

        //PUBLIC CALLS
        /// <summary>
        /// Отправляет прогресс на сервер
        /// </summary>
        public static void SaveProgress(string data, ServerSimpleResponse callback = null)
        {
            // Without Init this returns after logging an error, and the callback is never invoked.
            if (!CheckInit())
                return;

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("imei", SystemInfo.deviceUniqueIdentifier);
            dic.Add("action", "set");
            dic.Add("data", data);

            StartRequest(dic, "save progress result: ", callback);
        }

        /// <summary>
        /// Загружает прогресс с сервера
        /// </summary>
        public static void LoadProgress(ServerSimpleResponse callback = null)
        {
            if (!CheckInit())
                return;

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("imei", SystemInfo.deviceUniqueIdentifier);
            dic.Add("action", "get");

            StartRequest(dic, "load progress result: ", callback);
        }

        /// <summary>
        /// Запрашивает список доступных бонусов
        /// </summary>
        public static void GetBonuses(ServerSimpleResponse callback = null)
        {
            if (!CheckInit())
                return;

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("imei", SystemInfo.deviceUniqueIdentifier);
            dic.Add("action", "everydaybonus");

            StartRequest(dic, "load bonuses result: ", callback);
        }

        /// <summary>
        /// Сбрасывает список ежедневных бонусов
        /// </summary>
        public static void ResetBonuses(ServerSimpleResponse callback = null)
        {
            if (!CheckInit())
                return;

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("imei", SystemInfo.deviceUniqueIdentifier);
            dic.Add("action", "everydaybonusreset");

            StartRequest(dic, "reset bonuses result: ", callback);
        }

        /// <summary>
        /// Проверяет версию приложения
        /// </summary>
        public static void CheckVersion(string OS, ServerSimpleResponse callback = null)
        {
            if (!CheckInit())
                return;

            Dictionary<string, string> dic = new Dictionary<string, string>();

            dic.Add("imei", SystemInfo.deviceUniqueIdentifier);
            dic.Add("action", "version");

            dic.Add("os", OS);
            // Sends the app's own version string alongside the OS name the caller passes.
            dic.Add("version", Application.version);

            StartRequest(dic, "check version result: ", callback);
        }

        /// <summary>
        /// Отправляет скриншот на сервер
        /// </summary>
        public static void UploadScreenshot(Texture2D texture, ServerSimpleResponse callback = null)
        {
            if (!CheckInit())
                return;

            Dictionary<string, string> dic = new Dictionary<string, string>();
            // The texture is JPEG-encoded and then Base64-encoded so it fits in a text form field.
            string base64 = System.Convert.ToBase64String(texture.EncodeToJPG());

            dic.Add("imei", SystemInfo.deviceUniqueIdentifier);
            dic.Add("action", "upload");
            dic.Add("texture", base64);

            StartRequest(dic, "upload screenshot result: ", callback);
        }

        //PRIVATE CORE METHODS
        /// <summary>
        /// Стартует корутину запроса и вызывает переданный каллбак
        /// </summary>
        static void StartRequest(Dictionary<string, string> dic, string debugString, ServerSimpleResponse callback = null)
        {
            // Only the device's own reachability is checked here; an unreachable server is
            // detected later by the coroutine.
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                WWWForm form = new WWWForm();

                foreach (var item in dic)
                {
                    form.AddField(item.Key, item.Value);
                }

                // Passing a form makes WWW send a POST with these fields to the stored URL.
                WWW www = new WWW(_serverURL, form);

                // Coroutines need a MonoBehaviour, so the static call runs the polling on the
                // instance created by Init.
                _instance.StartCoroutine(_instance.StartRequestCoroutine(www, debugString, callback));
            }
            else
            {
                // When offline, the callback runs synchronously inside the calling method, before
                // that method returns.
                if (callback != null)
                    callback(new NetResponse
                    {
                        ResponseType = NetResponseType.Error,
                        ErrorType = NetErrorType.InternetReachability,
                        Text = GetErrorDescription(NetErrorType.InternetReachability)
                    });
            }
        }

        /// <summary>
        /// Преобразует строку ответа сервера в словарь
        /// </summary>
        public static Dictionary<string, string> ParseServerResponse(string s)
        {
            // Example: a=1&b=x=y&c gives a mapped to 1 and b mapped to x=y, because each part
            // splits only at its first '=' and parts without one are dropped. Values are not
            // URL-decoded, and a repeated key makes Dictionary.Add throw.
            Dictionary<string, string> outValue = new Dictionary<string, string>();

            // Trimming drops surrounding whitespace such as a trailing line break, which would
            // otherwise end up in the last value.
            s = s.Trim();

            string[] parts = s.Split(new[] { '&' });
            foreach (var item in parts)
            {
                string[] pair = item.Split(new[] { '=' }, 2);
                if (pair.Length == 2)
                {
                    outValue.Add(pair[0], pair[1]);
                }
            }

            return outValue;
        }

        IEnumerator StartRequestCoroutine(WWW www, string debugString, ServerSimpleResponse callback = null)
        {
            // Polls every 0.1 s and counts down the budget; the loop ends when the request
            // completes or the budget reaches zero, whichever comes first.
            float time = _timeToRequest;
            while (!www.isDone)
            {
                if (time <= 0)
                    break;
                yield return new WaitForSeconds(0.1f);
                time -= 0.1f;
            }

            // A request still pending after the timeout and one that finished with an error both
            // take the ServerReachability path.
            if (www.isDone && string.IsNullOrEmpty(www.error))
            {
                // Success logs the raw reply and passes it on unparsed; callers can run
                // ParseServerResponse on Text.
                Debug.Log(_debugPrefix + debugString + www.text);
                if (callback != null)
                    callback(new NetResponse
                    {
                        ResponseType = NetResponseType.Ok,
                        ErrorType = NetErrorType.NoError,
                        Text = www.text
                    });
            }
            else
            {
                Debug.LogWarning(_debugPrefix + debugString + "error connection");
                if (callback != null)
                    callback(new NetResponse
                    {
                        ResponseType = NetResponseType.Error,
                        ErrorType = NetErrorType.ServerReachability,
                        Text = GetErrorDescription(NetErrorType.ServerReachability)
                    });
            }

            // Releases the request in every case, including one abandoned after the timeout.
            www.Dispose();
        }

        /// <summary>
        /// Возвращает описание ошибки
        /// </summary>
        public static string GetErrorDescription(NetErrorType type)
        {
            // Maps each error to its user-facing Russian message; UnknownError and any unlisted
            // value fall to the generic unknown-error text.
            switch (type)
            {
                case NetErrorType.NoError:
                    return "Ошибки нет";
                case NetErrorType.WrongLoginPassword:
                    return "Неправильный логин/пароль";
                case NetErrorType.LoginExist:
                    return "Пользователь с таким логином уже существует";
                case NetErrorType.EmailExist:
                    return "Пользователь с таким Email уже существует";
                case NetErrorType.EmptyArea:
                    return "Заполнены не все поля";
                case NetErrorType.WrongSignature:
                    return "Неправильная сигнатура";
                case NetErrorType.ClientIDNotExist:
                    return "Переданный Client ID не существует";
                case NetErrorType.WrongParams:
                    return "Переданы не все параметры события";
                case NetErrorType.IncorrectTourneyID:
                    return "Такой турнир не существует";
                case NetErrorType.InternetReachability:
                    return "Отсутствует соединение с Интернет";
                case NetErrorType.ServerReachability:
                    return "Отсутствует соединение с сервером";
                default:
                    return "Неизвестная ошибка";
            }
        }

        /// <summary>
        /// Shared guard for the request methods; logging the error here makes a missing Init
        /// visible without throwing.
        /// </summary>
        static bool CheckInit()
        {
            bool outValue = false;

            if (_isInit)
                outValue = true;
            else
                Debug.LogError("NetManager is not initialized");

            return outValue;
        }
    }
}
