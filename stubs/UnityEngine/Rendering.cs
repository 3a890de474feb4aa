// Stand-in for Unity's rendering types: they hold what the scripts set and draw nothing.
namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }

        public int height { get; }

        /// <summary>
        /// The encoded picture last loaded into the texture (kept as it is; nothing is decoded).
        /// </summary>
        public byte[] bytes { get; internal set; }

        public override string ToString() => $"Texture2D {width}x{height}, {bytes?.Length ?? 0} bytes";
    }

    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            tex.bytes = data;
            return data != null && data.Length > 0;
        }
    }

    public class Sprite : Object
    {
        public override string ToString() => name;
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;

        public Texture mainTexture { get; set; }

        public override string ToString() => $"color {color}, texture {mainTexture?.ToString() ?? "none"}";
    }

    public class Renderer : Component
    {
        public Material material { get; } = new Material();

        public Material[] materials => new[] { material };
    }

    public class MeshRenderer : Renderer
    {
    }

    public struct Ray
    {
    }

    public struct RaycastHit
    {
    }
}
