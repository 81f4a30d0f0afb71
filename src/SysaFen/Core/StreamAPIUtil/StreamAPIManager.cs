/*
 * Chooses one streaming-platform backend from the main config at Initialize and forwards user
 * info, avatar, role and viewer queries to it. A backend can be missing because the platform
 * matched neither case, Initialize has not run, or Destroy cleared it. In that case each query
 * logs a warning and returns a placeholder: a user info with a "?"-prefixed id, a null avatar,
 * null roles or zero viewers. Each query has a Task form and a callback form. The callback forms
 * start an async void helper and return true before the callback has run.
 */
using SysaFen.Core.Config;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace SysaFen.Core.StreamAPIUtil
{
    /// <summary>
    /// public facade for StreamApi.
    /// 
    /// instantiates and calls the appropriate platform specific API.
    /// </summary>
    public class StreamAPIManager : Module, IStreamAPI
    {
        private AbstractStreamAPI currentAPI = null;

        /// <summary>
        /// Set to true even when no backend was created, so it reports that Initialize finished,
        /// not that a backend is available.
        /// </summary>
        public bool IsInitialized { get; private set; } = false;

        public MainConfig.Platform CurrentPlatform { get; private set; }


        public StreamAPIManager(IEngineHelper engineHelper) : base(engineHelper) { }

        internal override async Task<bool> Initialize()
        {
            var mainConfig = MelraVia.ConfigRegistry.GetConfig<MainConfig>();
            CurrentPlatform = mainConfig.CurrentPlatform;

            switch (CurrentPlatform)
            {
                case MainConfig.Platform.Mixer:
                    currentAPI = new MixerAPI(engineHelper);
                    await currentAPI.Initialize();
                    break;
                case MainConfig.Platform.Twitch:
                    currentAPI = new TwitchAPI(engineHelper);
                    await currentAPI.Initialize();
                    break;
                default:
                    break;
            }

            IsInitialized = true;

            return true;
        }

        internal override async Task<bool> Destroy()
        {
            if (currentAPI != null)
            {
                await currentAPI.Dispose();
            }

            // Cleared after disposal, so later queries take the not-initialized path.
            currentAPI = null;

            return true;
        }

        internal override Task<bool> Reinitialize()
        {
            // Keeps the current backend; only Initialize reads the platform from config.
            return Task.FromResult(true);
        }

        public Task<UserInfo> GetUserInfo(string nickName)
        {
            if (currentAPI == null)
            {
                engineHelper.LogWarning("[API] not initialized");
                // The "?" id prefix matches the marker TwitchAPI uses for unresolved users, so a
                // placeholder can be told apart from a resolved user.
                return Task.FromResult(new UserInfo()
                {
                    id = "?" + nickName,
                    name = nickName,
                    avatarUrl = null,
                });
            }

            return currentAPI.GetUserInfo(nickName);
        }

        public bool GetAvatarRaw(string nickName, Action<WebRequestTextureResponse> callback)
        {
            GetAvatarToCallback(nickName, callback);
            return true;
        }

        private async void GetAvatarToCallback(string nickName, Action<WebRequestTextureResponse> callback)
        {
            var avatar = await GetAvatarRaw(nickName);
            callback(avatar);
        }

        /// <summary>
        /// tries to return the raw avatar, otherwise the fallback avatar
        /// </summary>
        /// <param name="nickName"></param>
        /// <returns>texture response or null</returns>
        public async Task<WebRequestTextureResponse> GetAvatarRaw(string nickName)
        {
            if (currentAPI == null)
            {
                engineHelper.LogWarning("[API] not initialized");
                return null;
            }

            // A null avatar from the backend, such as for an unknown user or a failed download, is
            // replaced by the backend's fallback avatar, which may itself be null.
            var avatar = await currentAPI.GetAvatar(nickName);

            //get fallback avatar
            if (avatar == null)
            {
                return await currentAPI.GetFallbackAvatar();
            }

            return avatar;
        }

        public bool GetRoles(string nickName, Action<IList<string>> callback)
        {
            GetRolesToCallback(nickName, callback);
            return true;
        }

        private async void GetRolesToCallback(string nickName, Action<IList<string>> callback)
        {
            var roles = await GetRoles(nickName);
            callback(roles);
        }

        public Task<IList<string>> GetRoles(string nickName)
        {
            if (currentAPI == null)
            {
                engineHelper.LogWarning("[API] not initialized");
                // Roles are null rather than empty without a backend, so StreamPlayer leaves its
                // cache empty and asks again next time.
                return Task.FromResult((IList<string>)null);
            }

            return currentAPI.GetRoles(nickName);
        }

        public bool GetCurrentViewers(Action<int> callback)
        {
            GetCurrentViewersToCallback(callback);
            return true;
        }

        private async void GetCurrentViewersToCallback(Action<int> callback)
        {
            var viewers = await GetCurrentViewers();
            callback(viewers);
        }

        public Task<int> GetCurrentViewers()
        {
            if (currentAPI == null)
            {
                engineHelper.LogWarning("[API] not initialized");
                return Task.FromResult(0);
            }

            return currentAPI.GetCurrentViewers();
        }
    }
}
