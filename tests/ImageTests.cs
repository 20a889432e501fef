using System;
using System.IO;
using System.Linq;
using CM3D2.PngPlacement.Plugin.PNG;
using UnityEngine;
using Xunit;
using static PngPlacement.Tests.GameFolder;

namespace PngPlacement.Tests
{
    /// <summary>Loading images and folders, APNG decoding and playback, reloading and the APNG cache.</summary>
    public class ImageTests
    {
        static string Thumb(string output, int n) { return Print(output, n).First(l => l.Contains("(thumb)")).Split('"')[1]; }
        static string Tex(string output, int n, string image = "anim.png") { return Field(Object(Print(output, n), image + "/CM3D2 PngPlacement_Drag"), "tex"); }

        [Fact]
        public void ChoosesImagesWithAndWithoutFolders()
        {
            using (GameFolder game = new GameFolder().Image("red.png").Image("anim.png").Image("blue.png", "sub/blue.png"))
            {
                string output = game.Run("key p", "window CM3D2", "click >", "window CM3D2", "click >", "window CM3D2", "click >", "window CM3D2",
                    "click フォルダ分け", "click \\root", "window", "click sub\\", "click >", "window CM3D2", "click \"sub\\\"", "click \\root", "click <", "click <", "window CM3D2");
                Assert.Equal(new[] { "anim.png (thumb)", "red.png (thumb)", "sub\\blue.png (thumb)", "anim.png (thumb)" }, Enumerable.Range(1, 4).Select(i => Thumb(output, i)).ToArray());
                Assert.Contains(Print(output, 1), l => l.Contains("Texture \"APNG\""));
                Assert.Equal(new[] { "\\root", "sub\\" }, Print(output, 5).Where(l => l.Contains(" Item ")).Select(l => l.Split('"')[1]).ToArray());
                Assert.Equal("sub\\blue.png (thumb)", Thumb(output, 6));
                // Back in the root folder the subfolder's image is skipped.
                Assert.Equal("anim.png (thumb)", Thumb(output, 7));
            }
        }

        [Fact]
        public void FolderWithoutImagesLetsTheNextPressesGoOn()
        {
            using (GameFolder game = new GameFolder().Image("red.png", "sub/a.png").Image("blue.png", "sub/b.png"))
            {
                // \root holds no image: the first > finds none, and the next > and < must not loop for ever.
                string output = game.Run("key p", "click フォルダ分け", "click >", "click >", "click <",
                    "click \\root", "click sub\\", "click >", "click 配置", "objects .png");
                Assert.Single(Print(output, 1), l => l.StartsWith("sub\\b.png/CM3D2 PngPlacement_Drag "));
            }
        }

        [Fact]
        public void ApngBoardShowsItsFramesInTurn()
        {
            using (GameFolder game = new GameFolder().Image("anim.png"))
            {
                // The frames last 0.1, 0.1 and 0.2 seconds; a frame is 1/30 second.
                string output = game.Run("key p", "click 配置", "objects anim", "frames 2", "objects anim", "frames 3", "objects anim", "frames 6", "objects anim",
                    // Speed 0 holds the frame; 全APNGリセット goes back to the first.
                    "drag @1202,514 to 1142,514 1", "objects anim", "frames 9", "objects anim", "click 固定速度", "click 全APNGリセット", "objects anim",
                    // With fixed speed every frame lasts the mean, 0.133 seconds: 7 frames in, the second still shows.
                    "click after \"APNG速度: \"", "paste \\b1", "frames 7", "objects anim",
                    // At speed 2 three frames are 0.2 seconds of the animation.
                    "click after \"APNG速度: \"", "paste \\b0", "click 全APNGリセット", "click after \"APNG速度: \"", "paste \\b2", "frames 3", "objects anim");
                Assert.Equal(new[] { "anim.png#0", "anim.png#1", "anim.png#2", "anim.png#0" }, Enumerable.Range(1, 4).Select(i => Tex(output, i)).ToArray());
                Assert.Equal(Tex(output, 5), Tex(output, 6));
                Assert.Equal("anim.png#0", Tex(output, 7));
                Assert.Equal("anim.png#1", Tex(output, 8));
                Assert.Equal("anim.png#1", Tex(output, 9));
            }
        }

        [Fact]
        public void ApngMovesOnAsManyFramesAsTheTimeCovers()
        {
            using (GameFolder game = new GameFolder().Image("ten.png"))
            {
                // Ten frames of 0.1 seconds: at speed 10 a game frame is 0.33 seconds of the animation.
                string output = game.Run("key p", "click 配置", "click after \"APNG速度: \"", "paste \\b10", "objects ten", "frames 1", "objects ten", "frames 1", "objects ten",
                    // Back at speed 1 (|), six game frames are 0.2 seconds: no time piles up from speed 10.
                    "click after3 \"APNG速度: \"", "objects ten", "frames 6", "objects ten");
                int[] shown = Enumerable.Range(1, 5).Select(i => int.Parse(Tex(output, i, "ten.png").Split('#')[1])).ToArray();
                Assert.InRange((shown[1] - shown[0] + 10) % 10, 3, 4);
                Assert.InRange((shown[2] - shown[1] + 10) % 10, 3, 4);
                Assert.InRange((shown[4] - shown[3] + 10) % 10, 2, 3);
            }
        }

        [Fact]
        public void DecodesOffsetsBlendAndDispose()
        {
            APNG apng = new APNG(File.ReadAllBytes(Data("anim.png")));
            Assert.Equal(new[] { 0.1f, 0.1f, 0.2f }, apng.delays);
            Assert.All(apng.texs, t => Assert.Equal(40, t.width));
            // Rows count from the bottom: (x, 39 - y) is pixel x, y of the file.
            Func<int, int, int, Color32> at = (f, x, y) => apng.texs[f].GetPixels32()[y * 40 + x];
            Color32 c = at(1, 20, 19);
            Assert.Equal(new byte[] { 127, 128, 0, 255 }, new[] { c.r, c.g, c.b, c.a });
            Assert.Equal(255, at(1, 5, 34).r);
            // Frame 1 cleared its square; frame 2 drew blue in the top-left corner.
            Assert.Equal(0, at(2, 20, 19).a);
            Assert.Equal(255, at(2, 5, 34).b);
            Assert.Equal(255, at(2, 35, 5).r);
        }

        [Fact]
        public void ReloadOffersNewImagesAndDropsBoardsOfRemovedOnes()
        {
            using (GameFolder game = new GameFolder().Image("red.png").Image("blue.png"))
            {
                string output = game.Run("key p", "click 配置", "click >", "click 配置", "objects PngPlacement_Drag",
                    "put " + Data("green.png") + " new/green.png", "delete red.png", "click リロード", "objects PngPlacement_Drag", "window CM3D2", "click >", "window CM3D2");
                Assert.Equal(2, Print(output, 1).Length);
                Assert.Single(Print(output, 2));
                Assert.Equal("blue.png", Field(Print(output, 2)[0], "tex"));
                // The selection stays at the second place, which the new image now holds.
                Assert.Equal("new\\green.png (thumb)", Thumb(output, 3));
                Assert.Equal("blue.png (thumb)", Thumb(output, 4));
            }
        }

        [Fact]
        public void CacheIsWrittenThenReadUntilRebuilt()
        {
            using (GameFolder game = new GameFolder().Image("anim.png"))
            {
                // With the cache on, a reload writes anim.ppa. Then anim.png changes to two frames:
                // the next reload still plays the three cached ones, and PPA再構築 rebuilds them.
                string output = game.Run("key p", "click F", "frames 1", "click APNGキャッシュを生成", "click PNG", "click リロード",
                    "put " + Data("anim2.png") + " anim.png", "click リロード", "click 配置", "frames 9", "objects anim",
                    "click 選択オブジェクト削除", "click PPA再構築", "click リロード", "click 配置", "frames 9", "objects anim");
                Assert.True(File.Exists(Path.Combine(game.ImageDir, "anim.ppa")));
                Assert.Equal("anim.png#2", Tex(output, 1));
                Assert.Equal("anim.png#1", Tex(output, 2));
            }
        }

        [Fact]
        public void StartsWithAnEmptyFolderOrAFileThatIsNotAnImage()
        {
            using (GameFolder empty = new GameFolder())
            using (GameFolder bad = new GameFolder().Image("bad.png").Image("red.png"))
            {
                Assert.Contains(Print(empty.Run("key p", "window CM3D2"), 1), l => l.Contains("Label \"オブジェクト選択: -1\""));
                string output = bad.Run("key p", "window CM3D2", "click >", "window CM3D2");
                Assert.Equal("red.png (thumb)", Thumb(output, 1));
                Assert.Equal("red.png (thumb)", Thumb(output, 2));
            }
        }
    }
}
