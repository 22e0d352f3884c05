// Stand-in for Unity (UnityEngine.U2D, UnityEngine.Playables, UnityEngine.Assertions): namespaces the game names only in a `using`.
namespace UnityEngine.U2D
{
    public partial class SpriteAtlas : Object { }
}

namespace UnityEngine.Playables
{
    public partial class PlayableDirector : Behaviour { }
}

namespace UnityEngine.Assertions
{
    public static partial class Assert { }
}
