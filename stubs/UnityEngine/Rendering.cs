// Stand-in for Unity's renderer: textures keep pixels and cameras project points, but no geometry
// is drawn; a camera's render is its background colour passed through its OnRenderImage effects.
// Also Material, Shader, Mesh, MeshFilter, Renderer, ParticleSystem, Gradient and AudioListener.
using System;
using System.Collections.Generic;
using System.Linq;
using BigGustave;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { RGB24, RGBA32 }

    public class Texture : Object
    {
        public int width, height;
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
        // Rows run bottom-up: pixel (x, y) is at y * width + x.
        internal Color[] pixels;

        internal Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        internal void Fill(Color color) { Array.Fill(pixels, color); }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public int depth, antiAliasing;
        public bool autoGenerateMips, useMipMap;
        public RenderTexture(int width, int height, int depth) : base(width, height) { this.depth = depth; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : base(width, height) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : base(width, height) { }
        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        public Color GetPixel(int x, int y) { return pixels[y * width + x]; }

        public void Apply()
        {
        }

        /// <summary>
        /// Copies the rectangle of RenderTexture.active to (destX, destY).
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            for (var y = 0; y < (int)source.height; y++)
            {
                for (var x = 0; x < (int)source.width; x++)
                {
                    SetPixel(destX + x, destY + y, src.pixels[((int)source.y + y) * src.width + (int)source.x + x]);
                }
            }
        }

        /// <summary>
        /// RGB24 bytes, rows bottom-up.
        /// </summary>
        public byte[] GetRawTextureData()
        {
            return pixels.SelectMany(p => { Color32 c = p; return new[] { c.r, c.g, c.b }; }).ToArray();
        }

        public byte[] EncodeToPNG()
        {
            var png = PngBuilder.Create(width, height, false);
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    Color32 c = GetPixel(x, y);
                    png.SetPixel(c.r, c.g, c.b, x, height - 1 - y);
                }
            }
            return png.Save();
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Copies src into dest, scaled to its size; a shader's work is not done.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat = null)
        {
            if (dest == null) return;
            for (var y = 0; y < dest.height; y++)
            {
                for (var x = 0; x < dest.width; x++)
                {
                    dest.pixels[y * dest.width + x] = source.pixels[y * source.height / dest.height * source.width + x * source.width / dest.width];
                }
            }
        }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            if (clearColor && RenderTexture.active != null) RenderTexture.active.Fill(backgroundColor);
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public Color backgroundColor = Color.black;
        public RenderTexture targetTexture;
        // Without a target texture the camera draws to a 1920x1080 screen.
        public int pixelWidth { get { return targetTexture ? targetTexture.width : 1920; } }
        public int pixelHeight { get { return targetTexture ? targetTexture.height : 1080; } }

        /// <summary>
        /// x and y from 0 to 1 across the view, z the distance in front of the camera.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var p = transform.worldToLocalMatrix.MultiplyPoint(position);
            var h = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2) * p.z;
            return new Vector3(0.5f + p.x / (2 * h * pixelWidth / pixelHeight), 0.5f + p.y / (2 * h), p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        /// <summary>
        /// Renders the background colour, passes it through the OnRenderImage of each behaviour
        /// on the camera's object, each into a new texture, and copies the result to the target.
        /// </summary>
        public void Render()
        {
            if (!targetTexture) return;
            var src = new RenderTexture(targetTexture.width, targetTexture.height, 0);
            src.Fill(backgroundColor);
            foreach (var effect in gameObject.components.OfType<Behaviour>().Where(b => b.active).ToList())
            {
                if (Player.Method(effect.GetType(), "OnRenderImage") == null) continue;
                var dest = new RenderTexture(src.width, src.height, 0);
                Player.Send(effect, "OnRenderImage", src, dest);
                src = dest;
            }
            Graphics.Blit(src, targetTexture);
        }
    }

    public class AudioListener : Behaviour
    {
    }

    public class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    /// <summary>
    /// Keeps the properties set on it; a scene's material asset is made with its shader's
    /// properties set.
    /// </summary>
    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; }
        public bool HasProperty(string name) { return properties.ContainsKey(name); }
        public void SetFloat(string name, float value) { properties[name] = value; }
        public float GetFloat(string name) { return (float)properties[name]; }
        public void SetColor(string name, Color value) { properties[name] = value; }
        public Color GetColor(string name) { return (Color)properties[name]; }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
        public Texture GetTexture(string name) { return (Texture)properties[name]; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public int[] triangles = new int[0];

        /// <summary>
        /// Each vertex gets the normalized sum of the normals of the triangles that hold it.
        /// </summary>
        public void RecalculateNormals()
        {
            var sums = new System.Numerics.Vector3[vertices.Length];
            for (var i = 0; i + 2 < triangles.Length; i += 3)
            {
                var a = vertices[triangles[i]].N;
                var n = System.Numerics.Vector3.Cross(vertices[triangles[i + 1]].N - a, vertices[triangles[i + 2]].N - a);
                for (var k = 0; k < 3; k++) sums[triangles[i + k]] += n;
            }
            normals = sums.Select(n => Vector3.From(n == System.Numerics.Vector3.Zero ? n : System.Numerics.Vector3.Normalize(n))).ToArray();
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystem : Component
    {
        Particle[] particles = new Particle[0];

        public struct Particle
        {
            public Vector3 position;
            public float startSize;
            public Color32 startColor;
            public float remainingLifetime;
        }

        public void SetParticles(Particle[] particles, int size) { this.particles = particles.Take(size).ToArray(); }

        public int GetParticles(Particle[] particles)
        {
            var n = Math.Min(particles.Length, this.particles.Length);
            Array.Copy(this.particles, particles, n);
            return n;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];

        /// <summary>
        /// Blends linearly between the keys around time; before the first and after the last the
        /// end colour holds.
        /// </summary>
        public Color Evaluate(float time)
        {
            var keys = colorKeys.OrderBy(k => k.time).ToArray();
            if (keys.Length == 0) return new Color(1, 1, 1);
            if (time <= keys[0].time) return keys[0].color;
            for (var i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    return Color.Lerp(keys[i - 1].color, keys[i].color, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
                }
            }
            return keys[keys.Length - 1].color;
        }
    }
}
