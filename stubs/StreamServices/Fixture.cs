// Stand-in platforms' data (no original): the channel and users of fixture.json, changed by what is typed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StreamServices
{
    /// <summary>
    /// One channel and its users, served by both platforms: Twitch ids are the user ids as strings, Twitch
    /// logins the lower-case names. A name typed on the console that is not in the file becomes a new user.
    /// </summary>
    public static class Fixture
    {
        public class Channel
        {
            public long id;
            public string owner;
            public bool live;
            public int viewers;
        }

        public class Viewer
        {
            public long id;
            public string name;
            public string avatar;
            public DateTimeOffset? follows;
            public DateTimeOffset? subscriber;
            public string tier;
            public int months;
            public DateTimeOffset? moderator;

            public string Login => name.ToLowerInvariant();
            public string AvatarUrl => avatar == null ? null : BaseUrl + "/avatars/" + avatar;
        }

        private class Data
        {
            public string token;
            public Channel channel;
            public List<Viewer> users;
        }

        private static Data data;

        public static string BaseUrl { get; private set; }
        public static string Token => data.token;
        public static Channel Stream => data.channel;
        public static Viewer Owner => Find(data.channel.owner);

        public static void Load(string path, string baseUrl)
        {
            BaseUrl = baseUrl;
            data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(path));
        }

        public static bool Authorized(string authorizationHeader)
        {
            return authorizationHeader == "Bearer " + data.token;
        }

        /// <summary>A snapshot of the users, safe to walk while the console adds one.</summary>
        public static List<Viewer> Users()
        {
            lock (data)
            {
                return data.users.ToList();
            }
        }

        /// <summary>The user with this name, compared without case, or null.</summary>
        public static Viewer Find(string name)
        {
            return Users().FirstOrDefault(u => string.Equals(u.name, name, StringComparison.OrdinalIgnoreCase));
        }

        public static Viewer FindId(string id)
        {
            return Users().FirstOrDefault(u => u.id.ToString() == id);
        }

        /// <summary>The typed name's user; a new one (next free id, no avatar) when the fixture lacks it.</summary>
        public static Viewer User(string name)
        {
            lock (data)
            {
                var viewer = Find(name);
                if (viewer == null)
                {
                    viewer = new Viewer { id = data.users.Max(u => u.id) + 1, name = name };
                    data.users.Add(viewer);
                    Console.WriteLine($"[Fixture] new user {name} ({viewer.id})");
                }
                return viewer;
            }
        }

        /// <summary>Items <c>[offset, offset + count)</c> of a list, with the offset of the next page or null at the end.</summary>
        public static JArray Page(IList<JObject> all, int offset, int count, out int? next)
        {
            var page = new JArray(all.Skip(offset).Take(count));
            next = offset + count < all.Count ? offset + count : (int?)null;
            return page;
        }
    }
}
