/*
 * Holds the three scene definitions that TwitchInteractive sends in a single createScenes request
 * once its socket opens. Each sceneId must match a string chosen in its SetScene, namely "arrow",
 * "coordinates" or "default". Control IDs are the raw text that the command parsers later receive.
 * These fields are public, static and not readonly, so replacing or editing one changes what later
 * connections send.
 */
using Newtonsoft.Json.Linq;

namespace SysaFen.Core.InteractiveUtil
{
    public static class TwitchDefaultScenes
    {
        /// <summary>
        /// Each button's controlId is the key ArrowCommandParser reads, for example "w" for Up and
        /// "y" for B. All buttons are 50 by 40. Left, Down and Right sit on the y 200 row at x 448,
        /// 500 and 552, so neighbours are 52 apart and leave a 2-unit gap. Up shares Down's x of
        /// 500 on the y 250 row. X and Y share x 604 on the two rows, which puts them 52 to the
        /// right of Right.
        /// </summary>
        public static JObject ArrowScene = new JObject
        {
            { "sceneId", "arrow" },
            {
                "controls",
                new JArray
                {
                    new JObject
                    {
                        { "controlId", "w" },
                        { "controlType", "button" },
                        { "text", "Up" },
                        {
                            "position", new JObject
                            {
                                { "x", 500 },
                                { "y", 250 }
                            }
                        },
                        {
                            "size", new JObject
                            {
                                { "width", 50 },
                                { "height", 40 }
                            }
                        }
                    },
                    new JObject
                    {
                        { "controlId", "a" },
                        { "controlType", "button" },
                        { "text", "Left" },
                        {
                            "position", new JObject
                            {
                                { "x", 448 },
                                { "y", 200 }
                            }
                        },
                        {
                            "size", new JObject
                            {
                                { "width", 50 },
                                { "height", 40 }
                            }
                        }
                    },
                    new JObject
                    {
                        { "controlId", "s" },
                        { "controlType", "button" },
                        { "text", "Down" },
                        {
                            "position", new JObject
                            {
                                { "x", 500 },
                                { "y", 200 }
                            }
                        },
                        {
                            "size", new JObject
                            {
                                { "width", 50 },
                                { "height", 40 }
                            }
                        }
                    },
                    new JObject
                    {
                        { "controlId", "d" },
                        { "controlType", "button" },
                        { "text", "Right" },
                        {
                            "position", new JObject
                            {
                                { "x", 552 },
                                { "y", 200 }
                            }
                        },
                        {
                            "size", new JObject
                            {
                                { "width", 50 },
                                { "height", 40 }
                            }
                        }
                    },
                    new JObject
                    {
                        { "controlId", "x" },
                        { "controlType", "button" },
                        { "text", "X" },
                        {
                            "position", new JObject
                            {
                                { "x", 604 },
                                { "y", 250 }
                            }
                        },
                        {
                            "size", new JObject
                            {
                                { "width", 50 },
                                { "height", 40 }
                            }
                        }
                    },
                    new JObject
                    {
                        { "controlId", "y" },
                        { "controlType", "button" },
                        { "text", "Y" },
                        {
                            "position", new JObject
                            {
                                { "x", 604 },
                                { "y", 200 }
                            }
                        },
                        {
                            "size", new JObject
                            {
                                { "width", 50 },
                                { "height", 40 }
                            }
                        }
                    }
                }
            }
        };

        /// <summary>
        /// One control with ID "screen". ParseMessage turns a click on it into text such as
        /// "s0012,0345" from its x and y coordinates. That text is what a coordinate parser
        /// receives.
        /// </summary>
        public static JObject Coordinates = new JObject
        {
            { "sceneId", "coordinates" },
            {
                "controls",
                new JArray
                {
                    new JObject
                    {
                        { "controlId", "screen" },
                        { "controlType", "screen" },
                        { "clickTimeout", 1 }
                    }
                }
            }
        };

        /// <summary>
        /// A scene with an empty controls array. SetScene falls back to it for any mode other than
        /// Coordinates or Arrow.
        /// </summary>
        public static JObject Default = new JObject
        {
            { "sceneId", "default" },
            {
                "controls",
                new JArray()
            }
        };
    }
}
