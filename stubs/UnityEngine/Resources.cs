// Stand-in for Unity's Resources loading: art and sound are blank placeholders named after the
// path asked for; text and data come from real files under src/Resources.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A text or binary file of src/Resources.</summary>
    public class TextAsset : Object
    {
        private readonly byte[] _bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { _bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(string name, byte[] bytes) { this.name = name; _bytes = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(_bytes);
        public override string ToString() => text;
    }

    public static class Resources
    {
        private static string Root => Path.Combine(Application.dataPath, "Resources");

        /// <summary>
        /// AudioClip, Sprite and Texture2D: a blank placeholder named after the path. TextAsset
        /// (or a plain Object): the file under src/Resources with that path and any extension,
        /// or null when there is none. Anything else: null.
        /// </summary>
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (systemTypeInstance == typeof(AudioClip)) return AudioClip.Blank(path);
            if (systemTypeInstance == typeof(Sprite)) return Sprite.Blank(path);
            if (systemTypeInstance == typeof(Texture2D) || systemTypeInstance == typeof(Texture))
                return new Texture2D(100, 100) { name = path };
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                var file = FindFile(path);
                return file == null ? null : new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
            }
            return null;
        }

        private static string FindFile(string path)
        {
            var full = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            var stem = Path.GetFileName(full);
            return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == stem && !f.EndsWith(".meta"));
        }
    }
}
