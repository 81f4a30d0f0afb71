/*
 * Holds fixed values grouped by area: integer layer numbers, string keys for master, music and SFX
 * volume, and the prefix character and command words for player commands.
 */
using UnityEngine;

public static class GameStatics {
    public static class Layer {
        /// <summary>
        /// These are static readonly, not const, so other assemblies read them at run time instead
        /// of copying them in at compile time.
        /// </summary>
        public static readonly int Character = 9;
        public static readonly int District = 10;
        public static readonly int Building = 11;
    }

    public static class Audio {
        public static class Volume {
            public const string Master = "MasterVolume";
            public const string Music = "AmbVol";
            public const string SFX = "SFXVolume";
        }
    }

    public static class Player {
        public static class Command {
            public const char Prefix = '!';
            public const string Goto = "goto";
            public const string Cheer = "cheer";
            public const string Follow = "follow";
        }
    }
}
