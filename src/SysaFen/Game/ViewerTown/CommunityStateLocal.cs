/*
 * Runs the Mixer community-state logic against local data, so it can be tested without the live
 * service. Setup is called from the base Awake; it sets channelId to the serialized simulated id
 * and uses one LocalConstellation as both the event source and the chat stream. With mockInitState
 * on, the two initial-state fetches read JSON files from StreamingAssets instead of calling the
 * API. With it off they fall through to the base web requests.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SysaFen.Core;
using SysaFen.Core.Config;
using SysaFen.Core.StreamChatUtil;
using SysaFen.Core.Unity;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace SysaFen.Game.ViewerTown
{
    public class CommunityStateLocal : CommunityStateMixer
    {
        [SerializeField]
        private UnityEngineHelper engineHelper;

        [SerializeField]
        private string channelIdToSimulate = "10000001";

        [SerializeField]
        private bool mockInitState = true;

        private IStreamChat streamChat;

        protected override IEngineHelper EngineHelper
        {
            get
            {
                return engineHelper;
            }
        }

        protected override IStreamChat StreamChat
        {
            get
            {
                return streamChat;
            }
        }

        protected override void Setup()
        {
            // Needed for internal use
            channelId = channelIdToSimulate;
            var localConstellation = new LocalConstellation(channelId, EngineHelper);
            mixerConstellation = localConstellation;
            streamChat = localConstellation;
        }

        protected override async Task<JArray> FetchChannelUsersFromApi(string channelId)
        {
            // Mock data to prevent the overuse of the mixer api and prevent the need
            // for all permissions from the streamers
            if (mockInitState)
            {
                // The path is StreamingAssets/Logdata/<channelId>-init-users.json, so with the
                // default id it reads 10000001-init-users.json; a missing file throws, which
                // FetchInitialData catches and turns into an empty viewer list.
                string initUserData = System.IO.File.ReadAllText(System.IO.Path.Combine(Application.streamingAssetsPath, "Logdata", channelId + "-init-users.json"));
                await engineHelper.WaitForSeconds(0.4f);
                return JArray.Parse(initUserData);
            }
            else
            {
                return await base.FetchChannelUsersFromApi(channelId);
            }
        }

        protected override async Task<JObject> FetchStreamDataFromApi(string userId)
        {
            if (mockInitState)
            {
                // The userId argument is not used here; the file is chosen by the channelId field,
                // as <channelId>-init-stream.json.
                string initStreamData = System.IO.File.ReadAllText(System.IO.Path.Combine(Application.streamingAssetsPath, "Logdata", channelId + "-init-stream.json"));
                await engineHelper.WaitForSeconds(0.2f);
                return JObject.Parse(initStreamData);    
            }
            else
            {
                return await base.FetchStreamDataFromApi(userId);
            }
        }
    }
}
