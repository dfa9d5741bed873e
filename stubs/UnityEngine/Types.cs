// Stand-in for the Unity engine's value types, services and components that the scripts call (not the
// real engine): maths, time, input, logging, the application, resources, textures, renderers, audio,
// particles, colliders, the camera and saved prefs.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0f) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
        public override string ToString() { return "(" + x.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + ", " + y.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + ")"; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1f, 1f, 1f); } }
        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }
    }

    public static class Mathf
    {
        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
        public static float Round(float f) { return (float)Math.Round(f, MidpointRounding.ToEven); }
        public static float Clamp01(float f) { return f < 0f ? 0f : f > 1f ? 1f : f; }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
    }

    public static class Random
    {
        static System.Random random = new System.Random();
        public static int Range(int min, int max) { return random.Next(min, max); }
        /// <summary>
        /// The result always stays below max, because NextDouble is under 1, whereas Unity's float
        /// Range can return max itself.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeScale = 1f;
    }

    public enum KeyCode { Escape }

    public static class Input
    {
        internal static bool down, held;
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        public static bool GetMouseButton(int button) { return button == 0 && held; }
        /// <summary>
        /// Always false: no key input reaches this stub, while Unity reports the frame in which a
        /// key is released.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) { return false; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public enum SystemLanguage { English }

    public static class Application
    {
        /// <summary>
        /// These values are fixed: isEditor is always false, systemLanguage always English and
        /// loadedLevel always 0, whatever the device or scene.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static string persistentDataPath { get; set; }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static int loadedLevel { get { return 0; } }
        /// <summary>
        /// Only logs the address, and no browser opens, unlike Unity.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("[url] open " + url); }
        /// <summary>
        /// The level index is ignored: at the end of the frame the scene is rebuilt through the
        /// builder last given to EngineHost.Load, where Unity would load the numbered level.
        /// </summary>
        public static void LoadLevel(int level) { EngineHost.loadRequested = true; }
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public class Material : Object { }

    public class HideInInspector : Attribute { }

    /// <summary>Reads the Resources folder beside the assembly: .json as TextAsset, .png as Sprite; null when missing.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (typeof(T) == typeof(TextAsset) && File.Exists(file + ".json"))
                return (T)(Object)new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file + ".json") };
            if (typeof(T) == typeof(Sprite) && File.Exists(file + ".png"))
                return (T)(Object)new Sprite(Texture2D.FromPNG(File.ReadAllBytes(file + ".png")), Path.GetFileName(path));
            return null;
        }
    }

    public enum TextureFormat { RGBA32 }

    /// <summary>Pixels bottom row first, as the engine keeps them.</summary>
    public class Texture2D : Object
    {
        public readonly int width, height;
        Color[] pixels;

        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipmap = false)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public Color[] GetPixels() { return (Color[])pixels.Clone(); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(pixels, (y + j) * width + x, block, j * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, width, height, colors); }

        /// <summary>
        /// There is no bounds check, so a block past the right edge wraps into the next row, where
        /// Unity would report the rectangle as out of bounds.
        /// </summary>
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(colors, j * blockWidth, pixels, (y + j) * width + x, blockWidth);
        }

        public void Apply(bool updateMipmaps = true) { }

        public byte[] EncodeToPNG()
        {
            var bytes = new byte[width * height * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                var c = pixels[(height - 1 - i / width) * width + i % width];
                bytes[i * 4] = (byte)Math.Round(Mathf.Clamp01(c.r) * 255);
                bytes[i * 4 + 1] = (byte)Math.Round(Mathf.Clamp01(c.g) * 255);
                bytes[i * 4 + 2] = (byte)Math.Round(Mathf.Clamp01(c.b) * 255);
                bytes[i * 4 + 3] = (byte)Math.Round(Mathf.Clamp01(c.a) * 255);
            }
            var stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(bytes, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        internal static Texture2D FromPNG(byte[] png)
        {
            var image = StbImageSharp.ImageResult.FromMemory(png, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            var texture = new Texture2D(image.Width, image.Height);
            for (int i = 0; i < texture.pixels.Length; i++)
                texture.pixels[(image.Height - 1 - i / image.Width) * image.Width + i % image.Width] = new Color(
                    image.Data[i * 4] / 255f, image.Data[i * 4 + 1] / 255f, image.Data[i * 4 + 2] / 255f, image.Data[i * 4 + 3] / 255f);
            return texture;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Sprite(Texture2D texture, string name) { this.texture = texture; this.name = name; }
    }

    public class Renderer : Component { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class TextMesh : Component
    {
        public string text;
        public Color color = Color.white;
    }

    public class AudioSource : Behaviour
    {
        public bool mute;
        /// <summary>
        /// Play, PlayDelayed and Stop do nothing, so no sound plays, unlike Unity's AudioSource.
        /// </summary>
        public void Play() { }
        public void PlayDelayed(float delay) { }
        public void Stop() { }
    }

    public class ParticleSystem : Component
    {
        public bool enableEmission;
    }

    /// <summary>A circle of the given radius around the object's position.</summary>
    public class Collider2D : Behaviour
    {
        public float radius = 0.5f;
    }

    /// <summary>An orthographic camera on a portrait screen of pixelWidth by pixelHeight.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 8f;
        public int pixelWidth = 720, pixelHeight = 1280;

        public static Camera main
        {
            get
            {
                // The first active, enabled camera in creation order qualifies, while Unity's
                // Camera.main also requires the MainCamera tag.
                foreach (var go in EngineHost.objects)
                {
                    var c = go.GetComponent<Camera>();
                    if (c != null && c.isActiveAndEnabled) return c;
                }
                return null;
            }
        }

        float halfWidth { get { return orthographicSize * pixelWidth / pixelHeight; } }

        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + (p.x * 2f - 1f) * halfWidth, c.y + (p.y * 2f - 1f) * orthographicSize, p.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z)); }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(((p.x - c.x) / halfWidth + 1f) / 2f * pixelWidth, ((p.y - c.y) / orthographicSize + 1f) / 2f * pixelHeight, 0f);
        }
    }

    /// <summary>Kept in one file, prefs.json, under persistentDataPath; written by Save.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        static string file { get { return Path.Combine(Application.persistentDataPath ?? "data", "prefs.json"); } }

        static Dictionary<string, string> all
        {
            get
            {
                if (values == null)
                    values = File.Exists(file)
                        ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                        : new Dictionary<string, string>();
                return values;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string value;
            return all.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value) { all[key] = value; }
        public static void DeleteKey(string key) { all.Remove(key); }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, System.Text.Json.JsonSerializer.Serialize(all));
        }
    }

    public static class Social
    {
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Debug.Log("[social] progress " + achievementID + " " + progress);
            // The callback runs at once with true, while Unity passes the report to the active
            // social platform and answers with that platform's result.
            callback(true);
        }
    }
}

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout, Layout, PostLayout, PreRender, LatePreRender }
}
