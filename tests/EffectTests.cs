using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static PngPlacement.Tests.GameFolder;

namespace PngPlacement.Tests
{
    /// <summary>Particle effects: placing, editing and what each particle row does to the particles.</summary>
    public class EffectTests
    {
        /// <summary>The effect line of a scene print: its emitter, named after the image.</summary>
        static string Emitter(string output, int n, int i = 0)
        {
            return Print(output, n).Where(l => l.Contains(" particles=")).ElementAt(i);
        }

        /// <summary>A field of the first or last particle: size, color, velocity, pos or rotation.</summary>
        static float[] Particle(string emitter, string which, string field)
        {
            string p = Regex.Match(emitter, " " + which + @"=\[([^\]]*)\]").Groups[1].Value;
            string v = Regex.Match(p, field + @" \(?([-0-9.,  ]+)\)?").Groups[1].Value;
            return v.Split(',').Select(s => float.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
        }

        static int Count(string emitter) { return int.Parse(Field(emitter, "particles")); }

        [Fact]
        public void PlacedEffectEmitsParticlesThatMoveEachFrame()
        {
            using (GameFolder game = new GameFolder().Image("blue.png"))
            {
                // With emission stopped the oldest particle is the same one a frame later.
                string output = game.Run("key p", "click PS", "click 配置", "frames 30", "objects blue", "click after 量", "paste \\b\\b0",
                    "objects blue", "frames 1", "objects blue");
                string e = Emitter(output, 1);
                Assert.Equal(new[] { -0.5f, 1.8f, 0f }, Vec(e, "pos"));
                // 10 a second, each living a second.
                Assert.InRange(Count(e), 9, 11);
                // Speed 1 along the emitter's forward axis, spread 10 degrees at most.
                float[] v = Particle(Emitter(output, 2), "first", "velocity");
                Assert.Equal(1f, (float)Math.Sqrt(v.Sum(c => c * c)), 3);
                Assert.True(v[2] > Math.Cos(10 * Math.PI / 180) - 0.001);
                float[] p0 = Particle(Emitter(output, 2), "first", "pos"), p1 = Particle(Emitter(output, 3), "first", "pos");
                for (int i = 0; i < 3; i++) Assert.Equal(v[i] / 30, p1[i] - p0[i], 3);
            }
        }

        [Fact]
        public void SelectDisableChangeImageDuplicateAndDelete()
        {
            using (GameFolder game = new GameFolder().Image("blue.png").Image("red.png"))
            {
                string output = game.Run("key p", "click PS", "click 配置", "click ⇔", "hold 上 10", "click 複製", "click < 2", "click 無効", "frames 10",
                    "objects .png", "frames 10", "objects .png", "click >", "click > 2", "click 画像変更", "objects .png", "click 選択オブジェクト削除", "objects .png", "window CM3D2");
                string a = Emitter(output, 1, 0), b = Emitter(output, 1, 1);
                Assert.Contains(" inactive ", a);
                Assert.Equal(Vec(a, "pos"), Vec(b, "pos"));
                Assert.Equal(1.82f, Vec(a, "pos")[1], 3);
                // A disabled effect stops; the enabled copy goes on.
                Assert.Equal(Emitter(output, 1, 0), Emitter(output, 2, 0));
                Assert.NotEqual(Emitter(output, 1, 1), Emitter(output, 2, 1));
                // The copy takes the red image; deleting it leaves the first effect current.
                Assert.StartsWith("red.png active", Emitter(output, 3, 1));
                Assert.Equal("red.png", Field(Emitter(output, 3, 1), "tex"));
                Assert.Single(Print(output, 4), l => l.Contains(" particles="));
                Assert.StartsWith("blue.png inactive", Emitter(output, 4));
                Assert.Contains("オブジェクト選択: 0", Control(Print(output, 5), "オブジェクト選択"));
            }
        }
    }
}
