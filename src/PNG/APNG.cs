using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace CM3D2.PngPlacement.Plugin.PNG
{
    /// <summary>
    /// An animated PNG decoded into one full-size texture per frame. Each frame's region is drawn at
    /// its offset with its blend operation over what the previous frame's dispose operation left.
    /// </summary>
    public class APNG
    {
        private static readonly byte[] SIGNATURE = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static uint[] crcTable;

        /// <summary>
        /// Drawn over the thumbnail of an animated image. No art ships for it, so it is a blank
        /// placeholder.
        /// </summary>
        public static Texture2D texAPNGLogo { get; private set; }
        public Texture2D[] texs { get; private set; }
        /// <summary>Seconds each frame stays on screen.</summary>
        public float[] delays { get; private set; }

        static APNG()
        {
            texAPNGLogo = new Texture2D(32, 16);
            texAPNGLogo.name = "APNG";
        }

        private class Chunk
        {
            public string type;
            public byte[] data;
        }

        private class Frame
        {
            public int width, height, x, y, dispose, blend;
            public float delay;
            public MemoryStream image = new MemoryStream();
        }

        /// <summary>
        /// True when the file carries an acTL chunk before its image data, which makes it animated.
        /// </summary>
        public static bool IsAPNG(byte[] data)
        {
            foreach (Chunk c in ReadChunks(data))
            {
                if (c.type == "acTL") return true;
                if (c.type == "IDAT") return false;
            }
            return false;
        }

        public APNG(byte[] data)
        {
            byte[] ihdr = null;
            List<Chunk> shared = new List<Chunk>();
            List<Frame> frames = new List<Frame>();
            Frame frame = null;
            foreach (Chunk c in ReadChunks(data))
            {
                switch (c.type)
                {
                    case "IHDR":
                        ihdr = c.data;
                        break;
                    case "fcTL":
                        frame = new Frame
                        {
                            width = ReadInt(c.data, 4),
                            height = ReadInt(c.data, 8),
                            x = ReadInt(c.data, 12),
                            y = ReadInt(c.data, 16),
                            dispose = c.data[24],
                            blend = c.data[25],
                        };
                        // A zero denominator means hundredths of a second.
                        int num = (c.data[20] << 8) | c.data[21], den = (c.data[22] << 8) | c.data[23];
                        frame.delay = num / (float)(den == 0 ? 100 : den);
                        frames.Add(frame);
                        break;
                    case "IDAT":
                        // Image data before any fcTL is a default image outside the animation.
                        if (frame != null) frame.image.Write(c.data, 0, c.data.Length);
                        break;
                    case "fdAT":
                        if (frame != null) frame.image.Write(c.data, 4, c.data.Length - 4);
                        break;
                    case "acTL":
                    case "IEND":
                        break;
                    default:
                        // Palette, transparency and colour chunks apply to every frame.
                        if (frames.Count == 0) shared.Add(c);
                        break;
                }
            }
            int width = ReadInt(ihdr, 0), height = ReadInt(ihdr, 4);
            Color32[] canvas = new Color32[width * height];
            texs = new Texture2D[frames.Count];
            delays = new float[frames.Count];
            for (int i = 0; i < frames.Count; i++)
            {
                Frame f = frames[i];
                Texture2D part = new Texture2D(2, 2);
                part.LoadImage(FramePng(ihdr, shared, f));
                Color32[] before = (Color32[])canvas.Clone();
                Color32[] src = part.GetPixels32();
                for (int fy = 0; fy < f.height; fy++)
                {
                    // Frame offsets count from the top, texture rows from the bottom.
                    int cy = height - 1 - (f.y + f.height - 1 - fy);
                    if (cy < 0 || cy >= height) continue;
                    for (int fx = 0; fx < f.width && f.x + fx < width; fx++)
                    {
                        int ci = cy * width + f.x + fx;
                        canvas[ci] = f.blend == 0 ? src[fy * f.width + fx] : Over(src[fy * f.width + fx], canvas[ci]);
                    }
                }
                texs[i] = new Texture2D(width, height);
                texs[i].SetPixels32(canvas);
                texs[i].Apply();
                delays[i] = f.delay;
                // Dispose 1 clears the frame's region, 2 restores it; the first frame cannot restore.
                if (f.dispose == 2 && i > 0) canvas = before;
                else if (f.dispose != 0)
                {
                    for (int fy = 0; fy < f.height; fy++)
                    {
                        int cy = height - 1 - (f.y + f.height - 1 - fy);
                        for (int fx = 0; fx < f.width && cy >= 0 && cy < height && f.x + fx < width; fx++)
                            canvas[cy * width + f.x + fx] = new Color32(0, 0, 0, 0);
                    }
                }
            }
        }

        private APNG(Texture2D[] texs, float[] delays)
        {
            this.texs = texs;
            this.delays = delays;
        }

        /// <summary>Writes the decoded frames so the next load can skip decoding.</summary>
        public void SaveCache(string path)
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("PPA1"));
                w.Write(texs[0].width);
                w.Write(texs[0].height);
                w.Write(texs.Length);
                for (int i = 0; i < texs.Length; i++)
                {
                    w.Write(delays[i]);
                    foreach (Color32 c in texs[i].GetPixels32())
                    {
                        w.Write(c.r); w.Write(c.g); w.Write(c.b); w.Write(c.a);
                    }
                }
            }
        }

        /// <summary>Reads frames that SaveCache wrote.</summary>
        public static APNG LoadCache(string path)
        {
            using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
            {
                if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "PPA1") throw new InvalidDataException(path);
                int width = r.ReadInt32(), height = r.ReadInt32(), count = r.ReadInt32();
                Texture2D[] texs = new Texture2D[count];
                float[] delays = new float[count];
                for (int i = 0; i < count; i++)
                {
                    delays[i] = r.ReadSingle();
                    byte[] raw = r.ReadBytes(width * height * 4);
                    Color32[] pixels = new Color32[width * height];
                    for (int p = 0; p < pixels.Length; p++)
                        pixels[p] = new Color32(raw[p * 4], raw[p * 4 + 1], raw[p * 4 + 2], raw[p * 4 + 3]);
                    texs[i] = new Texture2D(width, height);
                    texs[i].SetPixels32(pixels);
                    texs[i].Apply();
                }
                return new APNG(texs, delays);
            }
        }

        private static Color32 Over(Color32 src, Color32 dst)
        {
            float sa = src.a / 255f, da = dst.a / 255f * (1f - sa), a = sa + da;
            if (a <= 0f) return new Color32(0, 0, 0, 0);
            return new Color32((byte)((src.r * sa + dst.r * da) / a + 0.5f), (byte)((src.g * sa + dst.g * da) / a + 0.5f),
                (byte)((src.b * sa + dst.b * da) / a + 0.5f), (byte)(a * 255f + 0.5f));
        }

        /// <summary>One frame as a still PNG: the header sized to the frame, the shared chunks and its image data.</summary>
        private static byte[] FramePng(byte[] ihdr, List<Chunk> shared, Frame f)
        {
            MemoryStream ms = new MemoryStream();
            ms.Write(SIGNATURE, 0, SIGNATURE.Length);
            byte[] header = (byte[])ihdr.Clone();
            WriteInt(header, 0, f.width);
            WriteInt(header, 4, f.height);
            WriteChunk(ms, "IHDR", header);
            foreach (Chunk c in shared) WriteChunk(ms, c.type, c.data);
            WriteChunk(ms, "IDAT", f.image.ToArray());
            WriteChunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }

        private static IEnumerable<Chunk> ReadChunks(byte[] data)
        {
            for (int p = SIGNATURE.Length; p + 8 <= data.Length;)
            {
                int len = ReadInt(data, p);
                if (len < 0 || p + 12 + len > data.Length) yield break;
                Chunk c = new Chunk { type = Encoding.ASCII.GetString(data, p + 4, 4), data = new byte[len] };
                Array.Copy(data, p + 8, c.data, 0, len);
                yield return c;
                p += 12 + len;
            }
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            WriteInt(head, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = Crc(Crc(0xffffffff, head, 4, 4), data, 0, data.Length) ^ 0xffffffff;
            byte[] tail = new byte[4];
            WriteInt(tail, 0, (int)crc);
            s.Write(tail, 0, 4);
        }

        private static uint Crc(uint crc, byte[] data, int offset, int count)
        {
            if (crcTable == null)
            {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1;
                    crcTable[n] = c;
                }
            }
            for (int i = offset; i < offset + count; i++) crc = crcTable[(crc ^ data[i]) & 0xff] ^ (crc >> 8);
            return crc;
        }

        private static int ReadInt(byte[] b, int p) { return (b[p] << 24) | (b[p + 1] << 16) | (b[p + 2] << 8) | b[p + 3]; }
        private static void WriteInt(byte[] b, int p, int v) { b[p] = (byte)(v >> 24); b[p + 1] = (byte)(v >> 16); b[p + 2] = (byte)(v >> 8); b[p + 3] = (byte)v; }
    }

    /// <summary>Playback state of one placed APNG: which frame shows and how fast it advances.</summary>
    public class APNGAnmData
    {
        private APNG apng;
        private float timer;
        private bool changed;

        public float speed { get; set; }
        /// <summary>When set, every frame shows for the same time, the mean of the file's delays.</summary>
        public bool isFixedSpeed { get; set; }
        public int currentFrame { get; private set; }

        /// <summary>apng may be null for a still image, which never animates.</summary>
        public APNGAnmData(APNG apng)
        {
            this.apng = apng;
            speed = 1f;
        }

        /// <summary>Back to the first frame, which the next Animate shows.</summary>
        public void ResetTimer()
        {
            timer = 0f;
            currentFrame = 0;
            changed = true;
        }

        /// <summary>Advances the clock by Time.deltaTime times speed; true when currentFrame changed.</summary>
        public bool Animate()
        {
            if (apng == null || apng.texs.Length == 0) return false;
            timer += Time.deltaTime * speed;
            float lap = 0f;
            foreach (float d in apng.delays) lap += d;
            // As many frames as the time covers, each with its own delay (固定速度: the mean).
            while (apng.texs.Length > 1)
            {
                float delay = isFixedSpeed ? lap / apng.delays.Length : apng.delays[currentFrame];
                if (timer < delay) break;
                timer -= delay;
                currentFrame = (currentFrame + 1) % apng.texs.Length;
                changed = true;
                // Frames that take no time at all move on one a call.
                if (lap <= 0f) break;
            }
            bool b = changed;
            changed = false;
            return b;
        }
    }
}
