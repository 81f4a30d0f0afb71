using System.Collections.Generic;
using System.Linq;
using System.Text;
using SysaFen.Core;
using SysaFen.Core.Unity;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace SysaFen.Tests
{
    public class EngineHelperTests
    {
        private static LocalHttpServer Server()
        {
            return new LocalHttpServer((request, body, response) =>
            {
                switch (request.Url.AbsolutePath)
                {
                    case "/hello":
                        LocalHttpServer.Send(response, 200, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("hi " + request.HttpMethod));
                        break;
                    case "/avatar.png":
                        LocalHttpServer.Send(response, 200, "image/png", LocalHttpServer.Png(3, 2));
                        break;
                    default:
                        LocalHttpServer.Send(response, 404, "text/plain", Encoding.UTF8.GetBytes("no such thing"));
                        break;
                }
            });
        }

        private static UnityEngineHelper Helper()
        {
            return CoreSandbox.SceneObject("Helper", go => go.AddComponent<UnityEngineHelper>()).GetComponent<UnityEngineHelper>();
        }

        [Fact]
        public void RequestsTexturesWaitsAndTicksThroughTheEngine()
        {
            using (new CoreSandbox())
            using (var server = Server())
            {
                var helper = Helper();
                var ticks = new List<float>();
                helper.OnUpdate += t => ticks.Add(t);

                var get = helper.MakeWebRequest(server.Url + "/hello?q=1", new Dictionary<string, string> { { "X-Test", "yes" } });
                WebRequestResponse posted = null;
                helper.MakeWebRequest(server.Url + "/hello", null, "POST", "{\"a\":1}", r => posted = r);
                var texture = helper.MakeWebRequestTexture(server.Url + "/avatar.png");
                Assert.True(Engine.RunUntil(() => get.IsCompleted && posted != null && texture.IsCompleted, 10f));

                Assert.Equal(200, get.Result.statusCode);
                Assert.Equal("hi GET", get.Result.body);
                Assert.Equal("hi POST", posted.body);
                Assert.Contains("GET /hello?q=1 yes ", server.Received);
                Assert.Contains("POST /hello  {\"a\":1}", server.Received);
                var image = UnityEngineHelper.ExtractTexture(texture.Result);
                Assert.Equal(3, image.width);
                Assert.Equal(2, image.height);

                float start = Time.time;
                var wait = helper.WaitForSeconds(2f);
                Assert.True(Engine.RunUntil(() => wait.IsCompleted, 3f));
                Assert.InRange(Time.time - start, 1.98f, 2.05f);
                Assert.Equal(Time.time, ticks.Last());
                Assert.True(ticks.Count > 100);
            }
        }

        [Fact]
        public void FailedRequestsReportTheirStatusAndUnknownMethodsAreRefused()
        {
            using (new CoreSandbox())
            using (var server = Server())
            {
                var helper = Helper();

                var missing = helper.MakeWebRequest(server.Url + "/nothing");
                var missingTexture = helper.MakeWebRequestTexture(server.Url + "/nothing.png");
                var closed = helper.MakeWebRequest("http://127.0.0.1:1/hello");
                var put = helper.MakeWebRequest(server.Url + "/hello", null, "PUT", "x");
                Assert.True(Engine.RunUntil(() => missing.IsCompleted && missingTexture.IsCompleted && closed.IsCompleted, 10f));
                Engine.StepFrames(5);

                Assert.Equal(404, missing.Result.statusCode);
                Assert.NotNull(missing.Result.statusMessage);
                Assert.Equal("no such thing", missing.Result.body);
                Assert.Equal(404, missingTexture.Result.statusCode);
                Assert.Null(missingTexture.Result.texture);
                Assert.Equal(0, closed.Result.statusCode);
                Assert.NotNull(closed.Result.statusMessage);
                Assert.False(put.IsCompleted);
                Assert.True(CoreSandbox.Logged(LogType.Warning, "[UnityEngineHelper] Unknown WebRequest method: PUT"));
                Assert.DoesNotContain(server.Received, r => r.StartsWith("PUT"));
            }
        }
    }
}
