using System.Collections.Generic;
using SysaFen.Core;
using SysaFen.Core.Unity;
using UnityEngine.StandIn;
using Xunit;

namespace SysaFen.Tests
{
    public class AdsTests
    {
        [Fact]
        public void AdResourcesComeFromAdsJsonAndTheirImagesDownload()
        {
            using (var sandbox = new CoreSandbox())
            using (var server = new LocalHttpServer((request, body, response) =>
                LocalHttpServer.Send(response, 200, "image/png", LocalHttpServer.Png(4, 1))))
            {
                sandbox.WriteConfig("ads.json", "{\"assets\": {\"banner\": \"" + server.Url + "/banner.png\", \"logo\": \"" + server.Url + "/logo.png\"}}");
                sandbox.StartCore(CoreSandbox.Settings());

                var resources = MelraVia.Ads.GetAdRessources();
                Assert.Equal(new[] { "banner", "logo" }, resources.Keys);
                Assert.Equal(server.Url + "/logo.png", resources["logo"]);
                resources.Remove("logo");
                Assert.Equal(2, MelraVia.Ads.GetAdRessources().Count);

                var texture = MelraVia.Ads.GetAdTexture("banner");
                Assert.True(Engine.RunUntil(() => texture.IsCompleted, 10f));
                Assert.Equal(4, texture.Result.width);
                Assert.Equal(1, texture.Result.height);
                Assert.Contains("GET /banner.png  ", server.Received);
                Assert.ThrowsAsync<KeyNotFoundException>(() => MelraVia.Ads.GetAdTextureRaw("nope")).Wait();
            }
        }
    }
}
