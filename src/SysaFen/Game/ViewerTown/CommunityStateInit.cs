/*
 * Picks which community-state backend a scene uses and exposes it together with a matching engine
 * helper. On Awake, when MelraVia is constructed, the configured platform decides whether the
 * Mixer or the Twitch child object is activated and its ICommunityStateAPI component taken.
 * Otherwise the local object supplies both the API and the engine helper. Consumers should read
 * CommunityState and EngineHelper only after Awake has run.
 */
using UnityEngine;
using Newtonsoft.Json;
using SysaFen.Core;

namespace SysaFen.Game.ViewerTown
{
    public class CommunityStateInit : MonoBehaviour
    {
        [SerializeField]
        private GameObject communityStateTwitch;
        [SerializeField]
        private GameObject communityStateMixer;
        [SerializeField]
        private GameObject communityStateLocal;

        public IEngineHelper EngineHelper { get; private set; }
        /// <summary>
        /// Assigned only in Awake, so it is null before then.
        /// </summary>
        private ICommunityStateAPI activeCommunityState;
        public ICommunityStateAPI CommunityState
        {
            get
            {
                return activeCommunityState;
            }
        }

        private void Awake()
        {
            // Without a constructed MelraVia, local sample data is used instead of a live
            // platform.
            if (MelraVia.IsConstructed)
            {
                switch (MelraVia.ConfigRegistry.GetConfig<Core.Config.MainConfig>().CurrentPlatform)
                {
                    case Core.Config.MainConfig.Platform.Mixer:
                        communityStateMixer.SetActive(true);
                        activeCommunityState = communityStateMixer.GetComponent<ICommunityStateAPI>();
                        break;
                    case Core.Config.MainConfig.Platform.Twitch:
                        communityStateTwitch.SetActive(true);
                        activeCommunityState = communityStateTwitch.GetComponent<ICommunityStateAPI>();
                        break;
                    // For any other platform no object is activated and CommunityState stays null,
                    // though EngineHelper is still taken from MelraVia below.
                    default:
                        Debug.LogError("Invalid platform configuration");
                        break;
                }
                EngineHelper = MelraVia.EngineHelper;
            }
            else
            {
                communityStateLocal.SetActive(true);
                activeCommunityState = communityStateLocal.GetComponent<ICommunityStateAPI>();
                EngineHelper = communityStateLocal.GetComponent<IEngineHelper>();
            }
        }
    }
}
