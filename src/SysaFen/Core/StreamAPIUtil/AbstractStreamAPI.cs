using System.Collections.Generic;
using System.Threading.Tasks;

namespace SysaFen.Core.StreamAPIUtil {
    /// <summary>
    /// Base for platform REST lookups of user info, avatars, roles and viewer count.
    /// </summary>
    public abstract class AbstractStreamAPI {
        protected IEngineHelper engineHelper;

        // Platform dependent initialize and cleanup.
        internal abstract Task<bool> Initialize();

        // Public StreamAPI interaction

        // Return the userInfo from our API Wrapper
        internal abstract Task<UserInfo> GetUserInfo(string nickName);

        // get the avatar of the specific user. Returns null if the user has no avatar or is not found.
        internal abstract Task<WebRequestTextureResponse> GetAvatar(string nickName);

        // get the fallback avatar image. (Just get the avatar of MelraVia) This should be used when GetAvatar return no avatar.
        internal abstract Task<WebRequestTextureResponse> GetFallbackAvatar();

        internal abstract Task<IList<string>> GetRoles(string nickName);

        public AbstractStreamAPI(IEngineHelper engineHelper) {
            this.engineHelper = engineHelper;
        }

        // Dispose gets called when object gets destroyed so we don't call the delegates afterwards anymore
        internal Task<bool> Dispose() {
            // After this every call that uses engineHelper fails, so Dispose must come last.
            this.engineHelper = null;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Implementations may return 0 when the lookup fails.
        /// </summary>
        internal abstract Task<int> GetCurrentViewers();
    }
}
