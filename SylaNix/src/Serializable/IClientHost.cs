/*
 * Contract for a client host that is told about loading and reloads with user info.
 */
using SylaNix.Serializable.Types;

namespace SylaNix.Serializable {
    public interface IClientHost {
        void OnLoading();
        void OnReload(UserInfo userInfo);
        bool IsLoaded { get; }
    }
}
