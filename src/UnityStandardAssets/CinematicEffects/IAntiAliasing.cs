/*
 * Contract for an anti-aliasing technique that receives its AntiAliasing owner on enable, then
 * disable, pre-cull, post-render and render-image calls.
 */
using UnityEngine;

namespace UnityStandardAssets.CinematicEffects {

    public interface IAntiAliasing {

        void OnEnable(AntiAliasing owner);

        void OnDisable();

        void OnPreCull(Camera camera);

        void OnPostRender(Camera camera);

        void OnRenderImage(Camera camera, RenderTexture source, RenderTexture destination);
    }
}
