/*
 * Serves the ad assets listed in the registered AdsConfig. One call hands out the id-to-URL map,
 * and another fetches a single asset as a texture through the engine helper. The lifecycle
 * overrides do nothing and report success. The config is read from the registry on every call
 * rather than held.
 */
using SysaFen.Core.Config;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SysaFen.Core.Ads
{
    public class AdsManager : Module, IAdsManager
    {
        public AdsManager(IEngineHelper engineHelper) : base(engineHelper)
        {
        }

        internal override Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        internal override Task<bool> Destroy()
        {
            return Task.FromResult(true);
        }

        internal override Task<bool> Reinitialize()
        {
            return Task.FromResult(true);
        }

        public Dictionary<string, string> GetAdRessources()
        {
            AdsConfig config = MelraVia.ConfigRegistry.GetConfig<AdsConfig>();

            // Returns a copy, so callers can edit the map without touching the config's Assets.
            return new Dictionary<string, string>(config.Assets);
        }

        public async Task<WebRequestTextureResponse> GetAdTextureRaw(string id)
        {
            AdsConfig config = MelraVia.ConfigRegistry.GetConfig<AdsConfig>();
            // Indexing throws KeyNotFoundException when id is not a key in Assets.
            string url = config.Assets[id];

            return await engineHelper.MakeWebRequestTexture(url, null, "GET", null);
        }
    }
}
