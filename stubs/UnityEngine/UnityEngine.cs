// A plain stand-in for the Unity engine: only the members that src/ and example/ call, so that their code really runs outside Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// The stand-in loads no scenes, so there is nothing to keep
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        public GameObject(string name)
        {
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            return new T();
        }
    }

    public class MonoBehaviour : Object
    {
        /// <summary>
        /// Runs the coroutine to its end, sleeping through each WaitForSeconds
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                if (routine.Current is WaitForSeconds wait)
                    Thread.Sleep(TimeSpan.FromSeconds(wait.Seconds));
            }
        }
    }

    public class WaitForSeconds
    {
        public readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get { return Environment.MachineName; }
        }
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork,
    }

    public static class Application
    {
        public static string version = Assembly.GetEntryAssembly()?.GetName().Version.ToString();
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    public class WWWForm
    {
        public readonly List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            Fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }
    }

    /// <summary>
    /// Posts the form url-encoded to the URL; isDone once it has been answered or has failed, with the failure in error
    /// </summary>
    public class WWW : IDisposable
    {
        static readonly HttpClient _client = new HttpClient();
        readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        readonly Task<string> _request;

        public WWW(string url, WWWForm form)
        {
            _request = Post(url, new FormUrlEncodedContent(form.Fields));
        }

        async Task<string> Post(string url, HttpContent content)
        {
            using (HttpResponseMessage response = await _client.PostAsync(url, content, _cancel.Token).ConfigureAwait(false))
                return await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Why the request failed, or null
        /// </summary>
        public string error
        {
            get { return _request.IsFaulted ? _request.Exception.GetBaseException().Message : null; }
        }

        public bool isDone
        {
            get { return _request.IsCompleted; }
        }

        public string text
        {
            get { return _request.Status == TaskStatus.RanToCompletion ? _request.Result : ""; }
        }

        public void Dispose()
        {
            _cancel.Cancel();
            _cancel.Dispose();
        }
    }

    public class Texture2D : Object
    {
        SKBitmap _bitmap;

        public Texture2D(int width, int height)
        {
            _bitmap = new SKBitmap(width, height);
        }

        /// <summary>
        /// Decodes PNG or JPEG bytes into the texture
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            SKBitmap decoded = SKBitmap.Decode(data);
            if (decoded == null)
                return false;
            _bitmap.Dispose();
            _bitmap = decoded;
            return true;
        }

        public byte[] EncodeToJPG()
        {
            using (SKData data = _bitmap.Encode(SKEncodedImageFormat.Jpeg, 75))
                return data.ToArray();
        }
    }
}
