// Stand-in for Unity's rendering objects: nothing is drawn. Cameras project with a plain
// perspective or orthographic model; textures keep their pixels; sprites, materials and
// shaders are plain holders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Falls back to any camera when none is tagged MainCamera, unlike Unity, which then gives
        /// null.
        /// </summary>
        public static Camera main => FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.gameObject.tag == "MainCamera") ?? FindAnyObjectByType<Camera>();
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public Color backgroundColor { get; set; } = Color.black;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        private float? _aspect;
        /// <summary>Width over height: the target's unless set (ResetAspect goes back to the target's).</summary>
        public float aspect { get => _aspect ?? (float)pixelWidth / pixelHeight; set => _aspect = value; }

        private float HalfHeightAt(float depth) => orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            var local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float hh = HalfHeightAt(local.z), hw = hh * aspect;
            if (hh == 0) return new Vector3(pixelWidth / 2f, pixelHeight / 2f, local.z);
            return new Vector3((local.x / hw * 0.5f + 0.5f) * pixelWidth, (local.y / hh * 0.5f + 0.5f) * pixelHeight, local.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            float hh = HalfHeightAt(screen.z), hw = hh * aspect;
            var local = new Vector3((screen.x / pixelWidth - 0.5f) * 2f * hw, (screen.y / pixelHeight - 0.5f) * 2f * hh, screen.z);
            return transform.position + transform.rotation * local;
        }
        /// <summary>
        /// The ray starts at the camera's own position (perspective) or on the camera's plane
        /// (orthographic), unlike Unity, where it starts on the near clip plane.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 screen)
        {
            if (orthographic)
            {
                var o = ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0f));
                return new Ray(o, transform.forward);
            }
            var p = ScreenToWorldPoint(new Vector3(screen.x, screen.y, 1f));
            return new Ray(transform.position, p - transform.position);
        }
    }

    /// <summary>A texture keeps its pixels (row by row from the bottom, as Unity stores them).</summary>
    public class Texture : Object
    {
        internal Color[] pixels = new Color[0];
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;

        /// <summary>
        /// Coordinates outside the texture are always clamped to the edge, whatever wrapMode says,
        /// and GetPixelBilinear samples through this too, unlike Unity, which repeats them when
        /// wrapMode is Repeat.
        /// </summary>
        internal Color Pixel(int x, int y) => pixels.Length == 0 ? Color.clear : pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        internal Color Bilinear(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            return Color.Lerp(Color.Lerp(Pixel(x0, y0), Pixel(x0 + 1, y0), fx), Color.Lerp(Pixel(x0, y0 + 1), Pixel(x0 + 1, y0 + 1), fx), fy);
        }
    }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAFloat = 20 }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height; this.format = format;
            pixels = new Color[width * height];
        }
        public Color GetPixel(int x, int y) => Pixel(x, y);
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public Color32[] GetPixels32() => pixels.Select(c => (Color32)c).ToArray();
        /// <summary>
        /// The mip level is ignored because only one full-size level is kept, unlike Unity, where a
        /// higher level gives the smaller mip's pixels.
        /// </summary>
        public Color32[] GetPixels32(int miplevel) => GetPixels32();
        public void SetPixels32(Color32[] colors) => pixels = colors.Select(c => (Color)c).ToArray();
        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(colors);
        public Color GetPixelBilinear(float u, float v) => Bilinear(u, v);
        public void Apply() { }

        /// <summary>Copies the rect of RenderTexture.active (the screen, black, when none) to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, src != null ? src.Pixel((int)source.x + x, (int)source.y + y) : Color.black);
        }
    }

    public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, Default = 7, DefaultHDR = 9 }

    public class RenderTexture : Texture
    {
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool useMipMap { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; pixels = new Color[width * height]; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        public static RenderTexture active { get; set; }
        public bool Create() => true;
        public void Release() { }
    }

    public static class Graphics
    {
        /// <summary>Copies the source's pixels into the destination, resampled (bilinear) to its size.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (source == null || dest == null) return;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.pixels[y * dest.width + x] = source.Bilinear((x + 0.5f) / dest.width, (y + 0.5f) / dest.height);
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>A blank placeholder sprite standing for missing art.</summary>
        public static Sprite Blank(string name) => new Sprite { name = name, texture = new Texture2D(1, 1), rect = new Rect(0, 0, 100, 100) };
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Always gives a new shader under the name asked for, unlike Unity, which gives null when
        /// no shader has that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public void SetFloat(string n, float f) => _props[n] = f;
        public float GetFloat(string n) => _props.TryGetValue(n, out var v) ? (float)v : 0f;
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type) { var o = (ScriptableObject)Activator.CreateInstance(type, true); o.name = type.Name; return o; }
    }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        private Bounds? _localBounds;
        /// <summary>The box the renderer draws in, in its own space: as set, else its MeshFilter's mesh bounds (a mesh renderer), else a unit cube.</summary>
        public Bounds localBounds
        {
            get => _localBounds ?? (this is MeshRenderer && GetComponent<MeshFilter>()?.sharedMesh is Mesh m ? m.bounds : new Bounds(Vector3.zero, Vector3.one));
            set => _localBounds = value;
        }
        public Bounds bounds
        {
            get
            {
                var lb = localBounds;
                var b = new Bounds(transform.TransformPoint(lb.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(lb.center + new Vector3((i & 1) == 0 ? -lb.extents.x : lb.extents.x, (i & 2) == 0 ? -lb.extents.y : lb.extents.y, (i & 4) == 0 ? -lb.extents.z : lb.extents.z)));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }
}
