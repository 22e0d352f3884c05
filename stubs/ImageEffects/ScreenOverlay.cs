// Stand-in for Unity Standard Assets image effects (UnityStandardAssets.ImageEffects): the screen overlay keeps its texture.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public partial class ScreenOverlay : MonoBehaviour
    {
        public Texture2D texture;
    }
}
