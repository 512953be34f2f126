// Stand-in for Unity's device and diagnostics statics: SystemInfo (the machine's real values from
// the runtime; no graphics device, as in a player started without graphics), Profiler (the
// managed heap), Assert, and ScreenCapture (a blank PNG of the screen's size, since nothing is
// drawn).
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLCore = 17, Direct3D12 = 18, Metal = 16, Vulkan = 21 }
}

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;

        /// <summary>The CPU's model name (from /proc/cpuinfo on Linux), else its architecture.</summary>
        public static string processorType
        {
            get
            {
                try
                {
                    if (File.Exists("/proc/cpuinfo"))
                    {
                        var line = File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name"));
                        if (line != null) return line.Substring(line.IndexOf(':') + 1).Trim();
                    }
                }
                catch (IOException) { }
                return Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? RuntimeInformation.ProcessArchitecture.ToString();
            }
        }

        /// <summary>Physical memory in MB, as the runtime sees it.</summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));

        // No graphics device: nothing is drawn.
        public static string graphicsDeviceName => "Null Device";
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
        /// <summary>The largest texture side a device of Unity's supported class allows.</summary>
        public static int maxTextureSize => 16384;
    }

    /// <summary>Writes a blank (black) PNG of Screen.width × Screen.height, making its folder.</summary>
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);
        public static void CaptureScreenshot(string filename, int superSize)
        {
            var full = Path.GetFullPath(filename);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            int s = Math.Max(1, superSize);
            File.WriteAllBytes(full, Png.Encode(Screen.width * s, Screen.height * s, (x, y) => new Color32(0, 0, 0, 255)));
            Debug.Log("Screenshot " + full);
        }
    }

    /// <summary>A minimal PNG writer: 8-bit RGBA, one IDAT chunk, zlib-compressed scanlines.</summary>
    internal static class Png
    {
        public static byte[] Encode(int width, int height, Func<int, int, Color32> pixel)
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    var c = pixel(x, y);
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, (uint)width); BigEndian(ihdr, 4, (uint)height);
            ihdr[8] = 8; ihdr[9] = 6; // bit depth 8, colour type RGBA
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head);
            s.Write(data);
            uint crc = Crc(head.Skip(4).Concat(data));
            var tail = new byte[4];
            BigEndian(tail, 0, crc);
            s.Write(tail);
        }

        private static readonly uint[] _crcTable = Enumerable.Range(0, 256).Select(n =>
        {
            uint c = (uint)n;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        private static uint Crc(System.Collections.Generic.IEnumerable<byte> bytes)
        {
            uint c = 0xFFFFFFFFu;
            foreach (var b in bytes) c = _crcTable[(c ^ b) & 0xFF] ^ (c >> 8);
            return c ^ 0xFFFFFFFFu;
        }

        private static void BigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }
    }
}

namespace UnityEngine.Profiling
{
    /// <summary>Memory figures from the runtime's garbage-collected heap.</summary>
    public static class Profiler
    {
        public static long usedHeapSizeLong => GC.GetTotalMemory(false);
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
