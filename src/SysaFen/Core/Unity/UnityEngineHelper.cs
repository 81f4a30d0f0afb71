/*
 * Unity implementation of the engine helper, plus extension methods that turn the core's raw
 * texture responses into Texture2D. Web requests and delays run as coroutines on this
 * MonoBehaviour. The task-returning overloads wrap the callback ones with a TaskCompletionSource
 * that the callback completes. Unity's per-frame Update raises OnUpdate, which drives MelraVia's
 * module updates. Because coroutines need an active component, requests and delays only progress
 * while this object is alive and enabled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace SysaFen.Core.Unity
{
    /// <summary>
    /// Each extension awaits or calls the module's raw texture API and converts the result with
    /// ExtractTexture, so callers receive a Texture2D or null.
    /// </summary>
    public static class CoreExtensions
    {
        public static async Task<Texture2D> GetAvatar(this StreamAPIUtil.IStreamAPI manager, string nickName)
        {
            return UnityEngineHelper.ExtractTexture(await manager.GetAvatarRaw(nickName));
        }

        public static async Task<Texture2D> GetAvatar(this PlayerManagement.IStreamPlayer player)
        {
            return UnityEngineHelper.ExtractTexture(await player.GetAvatarRaw());
        }

        public static async Task<Texture2D> GetAdTexture(this Ads.IAdsManager manager, string id)
        {
            return UnityEngineHelper.ExtractTexture(await manager.GetAdTextureRaw(id));
        }

        /// <summary>
        /// Callback form: the bool returned by the raw call is passed straight through, and the
        /// callback receives the converted texture.
        /// </summary>
        public static bool GetAvatar(this StreamAPIUtil.IStreamAPI manager, string nickName, System.Action<Texture2D> callback)
        {
            return manager.GetAvatarRaw(nickName, (response) =>
            {
                callback(UnityEngineHelper.ExtractTexture(response));
            });
        }

        public static bool GetAvatar(this PlayerManagement.IStreamPlayer player, UnityAvatarCallback callback)
        {
            return player.GetAvatarRaw((p, response) =>
            {
                callback(p, UnityEngineHelper.ExtractTexture(response));
            });
        }
    }

    public class UnityEngineHelper : MonoBehaviour, IEngineHelper
    {
        public event OnUpdateDelegate OnUpdate;

        public float Time
        {
            get { return UnityEngine.Time.time; }
        }

        public void Log(object message)
        {
            Debug.Log(message);
        }

        public void LogWarning(object message)
        {
            Debug.LogWarning(message);
        }

        public void LogError(object message)
        {
            Debug.LogError(message);
        }

        public void MakeWebRequest(string url, Dictionary<string, string> headers, string method, string body, WebRequestResponseDelegate callback)
        {
            StartCoroutine(MakeWebRequestCo(url, headers, method, body, callback));
        }

        /// <summary>
        /// Completes the task from the callback. It therefore resolves on Unity's main thread, when
        /// the coroutine finishes.
        /// </summary>
        public Task<WebRequestResponse> MakeWebRequest(string url, Dictionary<string, string> headers = null, string method = "GET", string body = null)
        {
            var requestTask = new TaskCompletionSource<WebRequestResponse>();

            MakeWebRequest(url, headers, method, body, (WebRequestResponse response) =>
            {
                requestTask.SetResult(response);
            });

            return requestTask.Task;
        }

        IEnumerator MakeWebRequestCo(string url, Dictionary<string, string> headers, string method, string body, WebRequestResponseDelegate callback)
        {
            // Only "GET" and "POST" are recognised, and they are compared case-sensitively.
            if (method == "GET")
            {
                using (UnityWebRequest request = UnityWebRequest.Get(url))
                {
                    // Headers
                    if (headers != null)
                    {
                        foreach (var header in headers)
                        {
                            request.SetRequestHeader(header.Key, header.Value);
                        }
                    }

                    // The coroutine resumes once the request finishes. The callback is built from
                    // the response code, the error string (null on success) and the downloaded
                    // text.
                    yield return request.SendWebRequest();

                    // Callback
                    callback(new WebRequestResponse()
                    {
                        statusCode = System.Convert.ToInt32(request.responseCode),
                        statusMessage = request.error,
                        body = request.downloadHandler.text
                    });
                }
            }
            else if (method == "POST")
            {
                // Put uploads the body as raw data, and changing the method afterwards sends that
                // same upload as a POST.
                using (UnityWebRequest request = UnityWebRequest.Put(url, body))
                {
                    request.method = "POST"; // For some reason there is no POST, so we overwrite it
                    // Headers
                    if (headers != null)
                    {
                        foreach (var header in headers)
                        {
                            request.SetRequestHeader(header.Key, header.Value);
                        }
                    }

                    yield return request.SendWebRequest();

                    // Callback
                    callback(new WebRequestResponse()
                    {
                        statusCode = System.Convert.ToInt32(request.responseCode),
                        statusMessage = request.error,
                        body = request.downloadHandler.text
                    });
                }
            }
            else
            {
                Debug.LogWarning("[UnityEngineHelper] Unknown WebRequest method: " + method);
            }
        }

        public void MakeWebRequestTexture(string url, Dictionary<string, string> headers, string method, string body, WebRequestTextureResponseDelegate callback)
        {
            StartCoroutine(MakeWebRequestTextureCo(url, headers, method, body, callback));
        }

        public Task<WebRequestTextureResponse> MakeWebRequestTexture(string url, Dictionary<string, string> headers = null, string method = "GET", string body = null)
        {
            var requestTask = new TaskCompletionSource<WebRequestTextureResponse>();

            MakeWebRequestTexture(url, headers, method, body, (WebRequestTextureResponse response) =>
            {
                requestTask.SetResult(response);
            });

            return requestTask.Task;
        }

        IEnumerator MakeWebRequestTextureCo(string url, Dictionary<string, string> headers, string method, string body, WebRequestTextureResponseDelegate callback)
        {
            // The method and body parameters are not used: this always issues a texture GET.
            using (var request = UnityWebRequestTexture.GetTexture(url))
            {
                // Headers
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        request.SetRequestHeader(header.Key, header.Value);
                    }
                }

                yield return request.SendWebRequest();

                // Only a 200 response yields a texture; any other code, including 0 when no
                // response arrived, gives null while still reporting the code and error.
                var texture = (request.responseCode == 200) ? DownloadHandlerTexture.GetContent(request) : null;

                // Callback
                callback(new WebRequestTextureResponse()
                {
                    statusCode = System.Convert.ToInt32(request.responseCode),
                    statusMessage = request.error,
                    texture = texture
                });
            }
        }

        /// <summary>
        /// Returns null for a null response, otherwise casts the stored object back to Texture2D.
        /// </summary>
        public static Texture2D ExtractTexture(WebRequestTextureResponse response)
        {
            if (response == null)
                return null;
            return (Texture2D)response.texture;
        }

        /// <summary>
        /// Both timer methods throw NotSupportedException on every call.
        /// </summary>
        public int StartTimer(float seconds, TimerDelegate callback)
        {
            throw new System.NotSupportedException("Timers are not supported by UnityEngineHelper");
        }

        public void StopTimer(int timerId)
        {
            throw new System.NotSupportedException("Timers are not supported by UnityEngineHelper");
        }

        /// <summary>
        /// Passes UnityEngine.Time.time, the seconds since startup, rather than the time since the
        /// last frame. Subscribers receive it as their elapsed argument.
        /// </summary>
        public void Update()
        {
            if (OnUpdate != null)
            {
                OnUpdate(UnityEngine.Time.time);
            }
        }

        /// <summary>
        /// Runs Unity's WaitForSeconds in a coroutine and completes the task with true once it
        /// resumes, so it follows Unity's scaled game time.
        /// </summary>
        public Task WaitForSeconds(float seconds)
        {
            var tct = new TaskCompletionSource<bool>();
            StartCoroutine(WaitForSecondsCo(seconds, tct));
            return tct.Task;
        }

        IEnumerator WaitForSecondsCo(float seconds, TaskCompletionSource<bool> tct)
        {
            yield return new WaitForSeconds(seconds);
            tct.SetResult(true);
        }
    }
}
