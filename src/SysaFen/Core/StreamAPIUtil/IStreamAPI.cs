/*
 * Stream platform lookup contract: user info, avatar and roles by nickname, and the channel's
 * current viewer count. Most calls come as both a callback overload returning bool and a Task
 * overload; user info is Task-only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace SysaFen.Core.StreamAPIUtil {

   /// <summary>
   /// A value type with public fields; a default instance has id, name and avatarUrl all null.
   /// </summary>
   public struct UserInfo {
      public string id;
      public string name;
      public string avatarUrl;
   }

   public interface IStreamAPI {
      #region User
      Task<UserInfo> GetUserInfo(string nickName);

      bool GetAvatarRaw(string nickName, Action<WebRequestTextureResponse> callback);

      Task<WebRequestTextureResponse> GetAvatarRaw(string nickName);

      bool GetRoles(string nickName, Action<IList<string>> callback);

      Task<IList<string>> GetRoles(string nickName);
      #endregion
      #region Channel
      bool GetCurrentViewers(Action<int> callback);

      Task<int> GetCurrentViewers();
      #endregion
   }
}
