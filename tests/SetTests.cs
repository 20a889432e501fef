/*
 * Tests that saved board sets, effect sets and the config survive being saved, reloaded and
 * edited. Each test builds its own GameFolder with the images it needs and drives it through a
 * scripted Run of key presses, clicks, pastes and frame waits. It then reads the numbered printed
 * blocks of that Run's output with Print, Object, Vec, Field and Control, and checks
 * PngPlacement.xml directly. Tests that call Run twice on one folder use the second start to prove
 * the state was kept on disk.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;
using static PngPlacement.Tests.GameFolder;

namespace PngPlacement.Tests
{
    /// <summary>The XML file: saved sets of boards and effects, and the config.</summary>
    public class SetTests
    {
        /// <summary>
        /// Reads PngPlacement.xml from the plugin folder anew on each call, so an assertion always
        /// sees what the last Run wrote, not a cached copy.
        /// </summary>
        static XmlDocument Xml(GameFolder game)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(File.OpenRead(Path.Combine(game.PluginDir, "PngPlacement.xml")));
            return doc;
        }

        [Fact]
        public void BoardSetIsSavedOverwrittenLoadedRenamedAndDeleted()
        {
            using (GameFolder game = new GameFolder().Image("anim.png").Image("red.png"))
            {
                // The script saves set1, moves the red board with hold 上 10 and overwrites set1,
                // deletes that board, loads set1 back, then renames it. The four \b before set2
                // match the four characters of set1.
                string output = game.Run("key p", "click 配置", "click > 3", "click skeleton&kosi", "click \"k_head&Bip01 Head\"", "click after \"APNG速度: \"", "paste \\b3",
                    "click >", "click 配置", "click after \"スケール: \"", "paste \\b2", "click unlite 2", "click \"lite3d2  - 立体用 自己発光\"", "click after \"赤: 255\"",
                    "click F", "frames 1", "click 新規保存", "click after 名前", "paste set1", "click 保存実行",
                    "click PNG", "click ⇔", "hold 上 10", "click F", "frames 1", "click 上書保存", "click 上書実行",
                    "click PNG", "click 選択オブジェクト削除", "click F", "click set1", "click set1 2", "objects .png", "click PNG", "window CM3D2",
                    "click F", "click 名前変更", "click after 名前", "paste \\b\\b\\b\\bset2", "click 名前変更 2", "window CM3D2");
                string[] scene = Print(output, 1);
                string red = Object(scene, "red.png/CM3D2 PngPlacement_Drag");
                // A y of 1.82 instead of the 1.8 a new board gets shows the load used the
                // overwritten set, taken after the board was moved up.
                Assert.Equal(new[] { 0.5f, 1.82f, 0f }, Vec(red, "pos"));
                Assert.Equal(new[] { 0.2f, 0.2f, 0.2f }, Vec(Object(scene, "red.png"), "scale"));
                Assert.Equal("lite3d2", Field(red, "shader"));
                Assert.Equal("254,255,255,255", Field(red, "color"));
                Assert.Equal("127,127,127,255", Field(red, "emission"));
                // The animated board hangs from maid B's head again, where it was.
                Assert.Equal(new[] { -0.5f, 1.8f, 0f }, Vec(Object(scene, "Maid Maid B/body/k_head/CM3D2 PngPlacement_head/anim.png"), "pos"));
                // In the window listing, the line after a label holds its field, hence the index
                // plus one.
                Assert.Contains("TextField \"3\"", Print(output, 2)[Print(output, 2).ToList().FindIndex(l => l.Contains("\"APNG速度: \"")) + 1]);
                Assert.Contains(Print(output, 3), l => l.Contains("Button \"set2\""));
                XmlNodeList sets = Xml(game).SelectNodes("root/itemsets/itemset");
                // Single also checks that overwriting and renaming left one itemset entry rather
                // than adding new ones.
                Assert.Equal("set2", sets.Cast<XmlElement>().Single().GetAttribute("name"));
                // A second start on the same folder deletes set2 through the 削除 and 削除実行
                // confirmation.
                output = game.Run("key p", "click F", "frames 1", "click \"- - -\"", "click set2", "click 削除", "click 削除実行", "window CM3D2");
                // With no sets left, the selector falls back to the "- - -" entry.
                Assert.Contains(Print(output, 1), l => l.Contains("Button \"- - -\""));
                Assert.Empty(Xml(game).SelectNodes("root/itemsets/itemset"));
            }
        }
    
        [Fact]
        public void SetsOutliveARestartAndSkipImagesThatAreGone()
        {
            using (GameFolder game = new GameFolder().Image("red.png").Image("blue.png"))
            {
                // Saved without a name, the set is named after the number of sets before it.
                game.Run("key p", "click 配置", "click >", "click 配置", "click ⇔", "hold 上 10", "click F", "frames 1", "click 新規保存", "click 保存実行");
                // The first board is blue, the second, moved up, red.
                File.Delete(Path.Combine(game.ImageDir, "blue.png"));
                // blue.png is gone before this restart, so loading set 0 can only restore the red
                // board.
                string output = game.Run("key p", "click F", "frames 1", "click \"- - -\"", "window", "click 0", "objects .png");
                // The first unnamed save, with no sets before it, is listed as 0.
                Assert.Contains(Print(output, 1), l => l.Contains("Item \"0\""));
                string[] scene = Print(output, 2);
                // Only the red board's objects print, so the entry for the missing image was
                // skipped and did not stop the load.
                Assert.Equal(2, scene.Length);
                // The 1.82 height from before the restart is kept.
                Assert.Equal(new[] { -0.5f, 1.82f, 0f }, Vec(Object(scene, "red.png"), "pos"));
            }
        }

        [Fact]
        public void ConfigSetsTheShowKeyAndKeepsTheCacheToggle()
        {
            using (GameFolder game = new GameFolder().Image("anim.png"))
            {
                // The config is written before the first start, so the show key comes from the
                // file rather than the default p.
                File.WriteAllText(Path.Combine(game.PluginDir, "PngPlacement.xml"),
                    "<root><config><keyshow>k</keyshow></config><itemsets /><effectsets /></root>");
                string output = game.Run("key p", "frames 1", "window", "key k", "frames 1", "window CM3D2", "click F", "click APNGキャッシュを生成", "scene 1");
                // Pressing p opens nothing, since the config set the show key to k.
                Assert.Empty(Print(output, 1));
                Assert.NotEmpty(Print(output, 2));
                // Turning on the cache toggle is saved to the config as True, and the show key
                // stays as it was read.
                Assert.Equal("True", Xml(game).SelectSingleNode("root/config/iscacheapng").InnerText);
                Assert.Equal("k", Xml(game).SelectSingleNode("root/config/keyshow").InnerText);
                // The next start reads the toggle, so its first load writes the cache.
                output = game.Run("key k", "click F", "frames 1", "window CM3D2");
                Assert.Contains("Toggle \"APNGキャッシュを生成\" on", Control(Print(output, 1), "APNGキャッシュを生成"));
                // The .ppa cache file is written next to the animated image.
                Assert.True(File.Exists(Path.Combine(game.ImageDir, "anim.ppa")));
            }
        }
    
        [Fact]
        public void EffectSetKeepsTheParticleSettings()
        {
            using (GameFolder game = new GameFolder().Image("blue.png"))
            {
                // The red slider is dragged 100 px left, and Billboard is switched to Mesh before
                // the effect set fx is saved, deleted and loaded again.
                string output = game.Run("key p", "click PS", "click 配置", "click →", "click after 発射速", "paste \\b2", "click after 寿命:", "paste \\b3",
                    "drag after3 \"赤: 255\" by -100,0 1", "click 発射位置自動移動", "click Billboard", "click Mesh", "click ⇔", "hold 上 10",
                    "click F", "frames 1", "click \"Target: PNG\"", "click 新規保存", "click after 名前", "paste fx", "click 保存実行",
                    "click PS", "click 選択オブジェクト削除", "click F", "click fx", "click fx 2", "frames 1", "click PS", "frames 1", "window CM3D2", "objects blue");
                string[] window = Print(output, 1);
                // Split('"')[1] takes the first quoted text on the field line, which is its value.
                Assert.Equal("2", window[window.ToList().FindIndex(l => l.Contains("\"発射速\"")) + 1].Split('"')[1]);
                Assert.Equal("3", window[window.ToList().FindIndex(l => l.Contains("\"寿命:\"")) + 1].Split('"')[1]);
                Assert.Contains("赤: 0", Control(window, "赤"));
                Assert.Contains("Toggle \"発射位置自動移動\" on", Control(window, "発射位置自動移動"));
                Assert.Contains(window, l => l.Contains("Button \"Mesh\""));
                // The emitter is the one scene line that has a particles field.
                string emitter = Print(output, 2).First(l => l.Contains(" particles="));
                Assert.Equal(new[] { -0.5f, 1.82f, 0f }, Vec(emitter, "pos"));
                Assert.Equal("Mesh", Field(emitter, "mode"));
                // Effect sets use the same itemset element, but under effectsets.
                Assert.Equal("fx", Xml(game).SelectSingleNode("root/effectsets/itemset").Attributes["name"].Value);
            }
        }
    }
}
