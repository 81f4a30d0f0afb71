/*
 * Thin wrapper over Unity PlayerPrefs for string, float and int settings. Each Get returns whether
 * the key exists and, if it does not, writes a fallback to the out value. Set writes through, and
 * SaveChanges calls PlayerPrefs.Save.
 */
using UnityEngine;


namespace SysaFen.Game.ViewerTown {
   public static class SaveGame {
      public static class Settings {
         
         public static bool Get(string key, out string value) {
            if (PlayerPrefs.HasKey(key)) {
               value = PlayerPrefs.GetString(key);
               return true;
            }
            // A missing string key yields an empty string, so an empty out value does not by
            // itself mean the key is missing; check the return value.
            value = string.Empty;
            return false;
         }

         public static bool Get(string key, out float value) {
            if (PlayerPrefs.HasKey(key)) {
               value = PlayerPrefs.GetFloat(key);
               return true;
            }
            value = 0f;
            return false;
         }

         public static bool Get(string key, out int value) {
            if (PlayerPrefs.HasKey(key)) {
               value = PlayerPrefs.GetInt(key);
               return true;
            }
            // A missing int key yields -1, unlike 0 for floats, so a stored -1 and a missing key
            // differ only in the return value.
            value = -1;
            return false;
         }

         public static void Set(string key, string value) {
            PlayerPrefs.SetString(key, value);
         }
         
         public static void Set(string key, float value) {
            PlayerPrefs.SetFloat(key, value);
         }
         
         public static void Set(string key, int value) {
            PlayerPrefs.SetInt(key, value);
         }
         
         /// <summary>
         /// Flushes pending Set calls to storage; without this call, Unity writes them when the
         /// application quits.
         /// </summary>
         public static void SaveChanges() {
            PlayerPrefs.Save();
         }
      }
      
   }
}
