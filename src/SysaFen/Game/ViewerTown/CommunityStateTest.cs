using System;
using Newtonsoft.Json;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class CommunityStateTest : MonoBehaviour
    {

        private ICommunityStateAPI communityState;

        private void Start()
        {
            // Needs a CommunityStateTwitch component on the same object.
            communityState = GetComponent<CommunityStateTwitch>();
            communityState.OnViewerUpdate += (json) => { Debug.Log(json); };
            communityState.OnViewerMessage += (nick, msg) => 
            { 
                Debug.Log(nick + ": " + msg); 
            };
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.I))
            {
                Init();
            }
        }

        private async void Init()
        {
            try
            {
                var json = await communityState.FetchInitialData();
                Debug.Log(json);
            } 
            catch (Exception e)
            {
                Debug.LogWarning("Exception occured for inital fetch");
                Debug.LogException(e);
            }
        }
    }
}
