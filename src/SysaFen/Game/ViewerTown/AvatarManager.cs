/*
 * Downloads a viewer's avatar image and gives it to the viewer as a sprite. LoadAvatar records the
 * viewer in a set before starting the fire-and-forget download, so repeated calls while one
 * download is in flight start no second request. On success the viewer is removed from the set so
 * a later call can load again. On failure the fallback sprite is applied and the viewer stays in
 * the set.
 */
using SysaFen.Core;
using SysaFen.Core.Unity;
using System.Collections.Generic;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class AvatarManager : Singleton<AvatarManager>
    {
        [SerializeField] private CommunityStateInit helper = null;
        [SerializeField] private Sprite fallbackAvatar = null;

        private HashSet<Viewer> avatarLoadings = new HashSet<Viewer>(); 

        public void LoadAvatar(Viewer viewer)
        {
            if(!avatarLoadings.Contains(viewer))
            {
                avatarLoadings.Add(viewer);
                LoadAvatarTask(viewer);
            }
        }
        
        private async void LoadAvatarTask(Viewer viewer)
        {
            var webResponse = await helper.EngineHelper.MakeWebRequestTexture(viewer.AvatarUrl);

            if (webResponse.statusCode == 200)
            {
                var texture = UnityEngineHelper.ExtractTexture(webResponse);
                
                var sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));

                viewer.UpdateAvatar(sprite);
                avatarLoadings.Remove(viewer);
                
            }
            else
            {
                Debug.LogWarning($"[AvatarManager] Couldn't load avatar. Url: {viewer.AvatarUrl}");
                viewer.UpdateAvatar(fallbackAvatar);
            }
        }
    }
}
