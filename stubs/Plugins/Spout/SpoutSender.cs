// Replacement for Spout's Unity sender (a renderer part that shares textures between programs on Windows):
// a plain stand-in; the camera renders into the texture it makes, and nothing is shared.
using UnityEngine;

namespace Spout
{
    public class SpoutSender : MonoBehaviour
    {
        public RenderTexture texture;
        public void InitailiseTexture(int width, int height)
        {
            texture = new RenderTexture(width, height, 24);
            Camera cam = GetComponent<Camera>();
            if (cam != null) cam.targetTexture = texture;
        }
    }
}
