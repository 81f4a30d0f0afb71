using System.Collections.Generic;
using SysaFen.Core;
using SysaFen.Core.Unity;
using Xunit;

namespace SysaFen.Tests
{
    public class AdsTests
    {
        [Fact]
        public void AdResourcesComeFromAdsJsonAndTheirImagesDownload()
        {
            using (var sandbox = new CoreSandbox())
            using (var services = new StandInServices(sandbox, "twitch"))
            {
                sandbox.StartCore(CoreSandbox.Settings());

                var resources = MelraVia.Ads.GetAdRessources();
                Assert.Equal(new[] { "banner", "poster" }, resources.Keys);
                Assert.Equal("https://cdn.ads.example/ads/poster.png", resources["poster"]);
                // Removing an entry from the returned dictionary leaves the next call at two
                // entries, so each call hands out its own dictionary.
                resources.Remove("poster");
                Assert.Equal(2, MelraVia.Ads.GetAdRessources().Count);

                var texture = MelraVia.Ads.GetAdTexture("banner");
                Assert.True(StandInServices.Until(() => texture.IsCompleted));
                Assert.Equal(64, texture.Result.width);
                Assert.Equal(16, texture.Result.height);
                Assert.True(services.WaitFor("[Routes] GET /ads/banner.png -> 200"));
                // A name absent from the resources ends in KeyNotFoundException.
                Assert.ThrowsAsync<KeyNotFoundException>(() => MelraVia.Ads.GetAdTextureRaw("nope")).Wait();
            }
        }
    }
}
