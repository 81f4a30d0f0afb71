/*
 * Groups enums naming sound effects, music tracks, and building and character sounds. Every enum
 * has None as its zero value, so an unset field of any of these types equals None.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace SysaFen.Game.ViewerTown {
   [System.Serializable]
   public static class Sound {
      public enum SFX {
         None,
         NewDistrict,
         ButtonClick,
         ButtonHover,
         Popup_Addon,
         Popup_Click,
         NewHighlight,
         HideHighlight

      };
      public enum Music {
         None,
         Track01
      }
      public enum Building {
         None,
         Spawn,
         Select
      }
      public enum Character {
         None,
         Spawn,
         Select,
         Wave,
         Step,
         StepRight
      }
   }
}
