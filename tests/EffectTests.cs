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
    
        static byte[] Colour(string emitter, string which) { return Particle(emitter, which, "color").Select(f => (byte)f).ToArray(); }

        [Fact]
        public void ColourModesColourTheParticles()
        {
            using (GameFolder game = new GameFolder().Image("blue.png"))
            {
                string output = game.Run("key p", "click PS", "click 配置", "drag after3 \"赤: 255\" by -100,0 1", "frames 5", "objects blue",
                    // Over life: start (0, 255, 255, 255), white in the middle, end (255, 0, 255, 0).
                    "click None", "click Color", "click End", "drag after3 \"緑: 255\" by -100,0 1", "drag after3 \"透: 255\" by -100,0 1", "frames 40", "objects blue",
                    // The middle colour is not one of the two random ones, so the choice goes back to the first.
                    "click Mid", "window CM3D2", "click Color", "click \"Color By Speed\"", "frames 40", "objects blue", "window CM3D2",
                    "click \"Color By Speed\"", "click \"Color By Life\"", "frames 40", "objects blue");
                Assert.Equal(new byte[] { 0, 255, 255, 255 }, Colour(Emitter(output, 1), "first"));
                // The oldest particle is near the end of its life, the newest near its start.
                byte[] old = Colour(Emitter(output, 2), "first"), young = Colour(Emitter(output, 2), "last");
                Assert.True(old[0] > 192 && old[1] < 96 && old[3] < 96, string.Join(",", old));
                Assert.True(young[0] < 64 && young[1] == 255 && young[3] == 255, string.Join(",", young));
                Assert.Contains("位置: 0.5", Control(Print(output, 3), "位置"));
                // Random between the two colours, channel by channel.
                byte[] mixed = Colour(Emitter(output, 4), "first");
                Assert.NotEqual(new byte[] { 0, 255, 255, 255 }, mixed);
                Assert.NotEqual(new byte[] { 255, 0, 255, 0 }, mixed);
                Assert.Contains("Toggle \"色1\" on", Control(Print(output, 5), "色1"));
                // Random colours with the alpha of the gradient.
                Assert.True(Colour(Emitter(output, 6), "first")[3] < 96);
                Assert.Equal(255, Colour(Emitter(output, 6), "last")[3]);
            }
        }
    
        static string FieldAfter(string[] print, string label)
        {
            return print[print.ToList().FindIndex(l => l.Contains("\"" + label + "\"")) + 1].Split('"')[1];
        }

        [Fact]
        public void SpreadInnerSpreadAndSphereShapeWhereParticlesStart()
        {
            using (GameFolder game = new GameFolder().Image("blue.png"))
            {
                // Speed 0 keeps each particle where it started; 35 frames outlive the older ones.
                string output = game.Run("key p", "click PS", "click 配置", "click after 発射速", "paste \\b0", "click after 発射位置(円):", "paste \\b\\b\\b0.5",
                    "click after 位置内側:", "paste \\b0.4", "frames 35", "objects blue", "click 発射位置(円):", "frames 35", "objects blue",
                    // An inner spread past the spread is cut back to it.
                    "click after 位置内側:", "paste \\b\\b\\b0.8", "frames 1", "window CM3D2");
                float[] p = Particle(Emitter(output, 1), "first", "pos");
                Assert.Equal(0f, p[2], 3);
                Assert.InRange(Math.Sqrt((p[0] + 0.5) * (p[0] + 0.5) + (p[1] - 1.8) * (p[1] - 1.8)), 0.399, 0.501);
                float[] q = Particle(Emitter(output, 2), "first", "pos");
                Assert.NotEqual(0f, q[2], 3);
                Assert.InRange(Math.Sqrt((q[0] + 0.5) * (q[0] + 0.5) + (q[1] - 1.8) * (q[1] - 1.8) + q[2] * q[2]), 0.399, 0.501);
                Assert.Equal("0.5", FieldAfter(Print(output, 3), "位置内側:"));
            }
        }

        [Fact]
        public void AngleSpeedScaleRotationAndLife()
        {
            using (GameFolder game = new GameFolder().Image("blue.png"))
            {
                // Angle 0 sends every particle straight along the forward axis.
                string output = game.Run("key p", "click PS", "click 配置", "click after 発射角度:", "paste \\b\\b0", "click after 発射速", "paste \\b2",
                    "click after スケール", "paste \\b\\b\\b0.2", "drag after3 \"回転: 0\" by 100,0 1", "click after 寿命:", "paste \\b2", "frames 70", "objects blue",
                    // Random scale and speed take values between L and H.
                    "click スケール", "click after スケールH:", "paste \\b\\b\\b0.4", "click 発射速", "click after 発射速H:", "paste \\b3", "frames 70", "objects blue");
                string e = Emitter(output, 1);
                Assert.Equal(new[] { 0f, 0f, 2f }, Particle(e, "first", "velocity"));
                Assert.Equal(0.2f, Particle(e, "first", "size")[0], 3);
                Assert.NotEqual(0f, Particle(e, "first", "rotation")[0]);
                // 10 a second living 2 seconds.
                Assert.InRange(Count(e), 18, 22);
                e = Emitter(output, 2);
                Assert.InRange(Particle(e, "first", "size")[0], 0.2f, 0.4f);
                Assert.InRange(Particle(e, "first", "velocity")[2], 2f, 3f);
            }
        }
    
        static float Speed(string emitter, string which) { return (float)Math.Sqrt(Particle(emitter, which, "velocity").Sum(c => c * c)); }

        [Fact]
        public void EmitModesBurstOnTheTimerOrAlternate()
        {
            using (GameFolder game = new GameFolder().Image("blue.png"))
            {
                string output = game.Run("key p", "click PS", "click 配置", "click after 量", "paste \\b\\b30", "click 量", "frames 3", "objects blue", "window CM3D2",
                    "frames 3", "window CM3D2", "frames 30", "objects blue", "click 量:mode1", "frames 15", "objects blue", "frames 15", "objects blue", "frames 15", "objects blue");
                // Mode 1: the system stops and bursts each time the timer runs out.
                Assert.Contains(" stopped ", Emitter(output, 1));
                float t1 = float.Parse(Control(Print(output, 2), "タイマー:").Split('"')[1].Substring(5), CultureInfo.InvariantCulture);
                float t2 = float.Parse(Control(Print(output, 3), "タイマー:").Split('"')[1].Substring(5), CultureInfo.InvariantCulture);
                Assert.Equal(t1 - 0.1f, t2, 2);
                Assert.True(Count(Emitter(output, 4)) > 2);
                // Mode 2: waits stopped for the first timer, then plays for the second.
                string[] states = new[] { 5, 6, 7 }.Select(n => Emitter(output, n).Contains(" playing ") ? "playing" : "stopped").ToArray();
                Assert.Contains("playing", states);
                Assert.Contains("stopped", states);
            }
        }

        [Fact]
        public void SpeedOverLifeAndScaleByLifeOrSpeed()
        {
            using (GameFolder game = new GameFolder().Image("blue.png"))
            {
                string output = game.Run("key p", "click PS", "click 配置", "drag after3 \"加速度: 0\" by 100,0 1", "frames 35", "objects blue",
                    "drag after3 \"加速度: 100\" by -100,0 1", "click サイズ/速度:0", "drag after3 \"サイズ/寿命:0\" by 100,0 1", "frames 35", "objects blue",
                    "click サイズ/寿命:100", "click after 発射速", "paste \\b5", "frames 35", "objects blue");
                // +100 speeds particles up as they age, -100 slows them down.
                Assert.True(Speed(Emitter(output, 1), "first") > 10);
                Assert.True(Speed(Emitter(output, 2), "first") < 0.5f);
                // By life, +100 takes the size from 0.1 towards 0.5 as the particle ages.
                Assert.True(Particle(Emitter(output, 2), "first", "size")[0] > 0.3f);
                Assert.Equal(0.1f, Particle(Emitter(output, 2), "last", "size")[0], 3);
                // By speed, speed 5 gives 0.1 + 0.4 * (5 - 1) / 9.
                Assert.Equal(0.278f, Particle(Emitter(output, 3), "last", "size")[0], 2);
            }
        }

        [Fact]
        public void GravityPullsAlongItsDirectionAndVariesWhenRandom()
        {
            using (GameFolder game = new GameFolder().Image("blue.png"))
            {
                string output = game.Run("key p", "click PS", "click 配置", "click after 重力", "paste \\b5", "frames 35", "objects blue",
                    "drag after3 重力向きX:0 by 100,0 1", "frames 35", "objects blue", "click 重力", "click after 重力H:", "paste \\b-5", "frames 35", "objects blue");
                Assert.True(Particle(Emitter(output, 1), "first", "velocity")[1] < -10);
                // Turned 180 degrees about x the arrow points up.
                Assert.True(Particle(Emitter(output, 2), "first", "velocity")[1] > 10);
                // Random between 5 and -5 it drifts, pulling less than a steady 5.
                Assert.InRange(Particle(Emitter(output, 3), "first", "velocity")[1], -10f, 10f);
            }
        }

        [Fact]
        public void RandomPositionMovesTheStartAndRenderModesChangeTheRenderer()
        {
            using (GameFolder game = new GameFolder().Image("blue.png"))
            {
                string output = game.Run("key p", "click PS", "click 配置", "click →", "frames 1", "click 発射位置自動移動", "frames 1", "click after 幅X", "paste \\b1",
                    "click after 移動速度", "paste \\b5", "frames 40", "objects blue",
                    "click Billboard", "click \"Stretched Billboard\"", "click after 引延し量", "paste \\b\\b\\b0.5", "frames 2", "objects blue",
                    "click \"Stretched Billboard\"", "click Mesh", "frames 1", "objects blue", "click 幅X", "click after 幅Y", "paste \\b0.5", "click +10", "frames 1", "objects blue",
                    "click Mesh", "click \"Vertical Billboard\"", "frames 1", "objects blue");
                // The start drifts along x by up to 1 at 0.05 a frame, so the particles no longer centre on the emitter.
                Assert.True(Math.Abs(Vec(Emitter(output, 1), "centre")[0] + 0.5f) > 0.2f);
                Assert.Equal("Stretch", Field(Emitter(output, 2), "mode"));
                Assert.Equal("0.500", Field(Emitter(output, 2), "stretch"));
                Assert.Equal("1.000x1.000", Field(Emitter(output, 3), "quad"));
                Assert.Equal("1.000x0.500", Field(Emitter(output, 4), "quad"));
                Assert.Equal("3210", Field(Emitter(output, 4), "rq"));
                Assert.Equal("VerticalBillboard", Field(Emitter(output, 5), "mode"));
            }
        }
    
        [Fact]
        public void ArrowsClickDragAttachAndAlignOnEffects()
        {
            using (GameFolder game = new GameFolder().Image("blue.png"))
            {
                const string HANDLE = "blue.png/CM3D2 PngPlacement_Effect";
                string output = game.Run("key p", "click PS", "click 配置", "click 配置", "click ⇔", "hold 右 100", "click 向き非表示", "click 重力非表示", "objects Arrow",
                    "click 向き表示", "objects Arrow", "click クリック選択", "click object " + HANDLE, "window CM3D2",
                    "click ドラッグ開始", "drag object " + HANDLE + " by 0,-50", "objects PngPlacement_Effect",
                    "click skeleton&kosi", "click \"k_head&Bip01 Head\"", "maid 0 move 0,0,1", "objects PngPlacement_Effect",
                    "click ※", "frames 1", "click PS 2", "click ALL", "click H", "click X", "objects PngPlacement_Effect");
                Assert.All(Print(output, 1).Where(l => !l.StartsWith("CM3D2 PngPlacement_Arrow ")), l => Assert.Contains(" inactive ", l));
                // The direction arrows hang under each emitter; the gravity arrows stay hidden.
                Assert.All(Print(output, 2).Where(l => l.StartsWith("blue.png/")), l => Assert.Contains(" active ", l));
                Assert.All(Print(output, 2).Where(l => l.StartsWith("CM3D2 PngPlacement_Arrow/")), l => Assert.Contains(" inactive ", l));
                Assert.Contains("オブジェクト選択: 0", Control(Print(output, 3), "オブジェクト選択"));
                Assert.Equal(new[] { -0.5f, 2f, 0f }, Vec(Print(output, 4)[0], "pos"));
                Assert.Equal(new[] { -0.5f, 2f, 1f }, Vec(Object(Print(output, 5), "Maid Maid A/body/k_head/CM3D2 PngPlacement_head/" + HANDLE), "pos"));
                // Lined up on the larger x, the attached effect's.
                Assert.All(Print(output, 6), l => Assert.Equal(-0.5f, Vec(l, "pos")[0], 3));
                // Selected in the align window, the handles show the spectrum shader.
                Assert.All(Print(output, 6), l => Assert.Equal("spectrumanime", Field(l, "shader")));
            }
        }
    }
}
