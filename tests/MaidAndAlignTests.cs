using System.Linq;
using Xunit;
using static PngPlacement.Tests.GameFolder;

namespace PngPlacement.Tests
{
    /// <summary>Maids and attaching, the align window and scene changes.</summary>
    public class MaidAndAlignTests
    {
        const string ON_HEAD = "Maid Maid B/body/k_head/CM3D2 PngPlacement_head/red.png";

        [Fact]
        public void AttachedBoardFollowsItsMaidAndLeavesWithHer()
        {
            using (GameFolder game = new GameFolder().Image("red.png"))
            {
                // The second board goes above maid B, the maid now picked, and is attached to her head.
                string output = game.Run("key p", "click 配置", "click > 3", "window CM3D2", "click 配置", "click skeleton&kosi", "click \"k_head&Bip01 Head\"",
                    "objects red.png", "maid 1 move 0,0,1", "maid 1 turn 90", "objects red.png", "click カメラ追従回転", "camera move 1,0,0", "objects red.png",
                    "maid 1 leave", "frames 1", "objects red.png", "window CM3D2");
                Assert.Contains("Maid B", Control(Print(output, 1), "Maid"));
                string start = Object(Print(output, 2), ON_HEAD);
                Assert.Equal(new[] { 0.5f, 1.8f, 0f }, Vec(start, "pos"));
                // She steps forward and turns a quarter; the board goes and turns with her head.
                string moved = Object(Print(output, 3), ON_HEAD);
                Assert.Equal(new[] { 0.5f, 1.8f, 1f }, Vec(moved, "pos"));
                Assert.Equal((Vec(start, "rot")[1] + 90) % 360, Vec(moved, "rot")[1], 2);
                // Following the camera turns it to face the camera at (1, 1.6, -2.5): atan2(0.5, -3.5).
                Assert.Equal(171.87f, Vec(Object(Print(output, 4), ON_HEAD), "rot")[1], 2);
                // The other board, above maid A and attached to nobody, stays.
                Assert.Equal(2, Print(output, 5).Length);
                Assert.Equal(-0.5f, Vec(Object(Print(output, 5), "red.png"), "pos")[0]);
                Assert.Contains("オブジェクト選択: 0", Control(Print(output, 6), "オブジェクト選択"));
            }
        }

        [Fact]
        public void SceneChangeClearsBoardsAndClosesTheWindow()
        {
            using (GameFolder game = new GameFolder().Image("red.png"))
            {
                string output = game.Run("key p", "click 配置", "click 配置", "scene 2", "objects red.png", "window", "key p", "frames 1", "window CM3D2");
                Assert.Empty(Print(output, 1));
                Assert.Empty(Print(output, 2));
                Assert.Contains("オブジェクト選択: -1", Control(Print(output, 3), "オブジェクト選択"));
            }
        }
    
        static float[] Xs(string[] print) { return print.Where(l => l.StartsWith("red.png ")).Select(l => Vec(l, "pos")[0]).ToArray(); }

        [Fact]
        public void AlignAndDistributeWithUndoAndRedo()
        {
            using (GameFolder game = new GameFolder().Image("red.png"))
            {
                // Boards at x -0.5, -0.45 and -0.3, all selected.
                string output = game.Run("key p", "click 配置", "click 配置", "click ⇔", "hold 左 25", "click 配置", "hold 左 100", "click ※", "frames 1", "click ALL",
                    "click X 2", "objects red.png", "click H", "click X", "objects red.png", "click Undo", "click Undo", "objects red.png", "click ReDo", "objects red.png");
                Assert.Equal(new[] { -0.5f, -0.4f, -0.3f }, Xs(Print(output, 1)));
                Assert.Equal(new[] { -0.3f, -0.3f, -0.3f }, Xs(Print(output, 2)));
                Assert.Equal(new[] { -0.5f, -0.45f, -0.3f }, Xs(Print(output, 3)));
                Assert.Equal(new[] { -0.5f, -0.4f, -0.3f }, Xs(Print(output, 4)));
            }
        }

        [Fact]
        public void UndoAndRedoWithNothingOlderToGoBackToLeaveTheBoards()
        {
            using (GameFolder game = new GameFolder().Image("red.png"))
            {
                // Redo after the board at -0.3 is deleted, then Undo after lining up on y moved nothing.
                string output = game.Run("key p", "click 配置", "click 配置", "click ⇔", "hold 左 25", "click 配置", "hold 左 100", "click ※", "frames 1", "click ALL",
                    "click X", "click Undo", "click 選択オブジェクト削除", "click ReDo", "objects red.png", "click Y", "click Undo", "objects red.png", "window \"\"");
                Assert.Equal(new[] { -0.5f, -0.45f }, Xs(Print(output, 1)));
                Assert.Equal(new[] { -0.5f, -0.45f }, Xs(Print(output, 2)));
                Assert.Contains("UndoP: 0/RedoP: 0", Control(Print(output, 3), "UndoP"));
            }
        }

        [Fact]
        public void GizmoTurnsTheGroupAboutItsCentre()
        {
            using (GameFolder game = new GameFolder().Image("red.png"))
            {
                string output = game.Run("key p", "click 配置", "click 配置", "click ⇔", "hold 左 50", "click ※", "frames 1", "click ALL", "click 回転",
                    "gizmo turn 0,0,90", "objects red.png", "click 回転", "click Undo", "objects red.png");
                string[] turned = Print(output, 1).Where(l => l.StartsWith("New Game Object/red.png ")).ToArray();
                // x -0.5 and -0.4 about (-0.45, 1.8): a quarter turn lines them up along y.
                Assert.Equal(new[] { -0.45f, 1.75f, 0f }, Vec(turned[0], "pos"));
                Assert.Equal(new[] { -0.45f, 1.85f, 0f }, Vec(turned[1], "pos"));
                Assert.Equal(new[] { -0.5f, -0.4f }, Xs(Print(output, 2)));
                // Boards attached to maid A's head are turned; they stay attached and follow her step.
                output = game.Run("key p", "click 配置", "click skeleton&kosi", "click \"k_head&Bip01 Head\"", "click 配置", "click skeleton&kosi", "click \"k_head&Bip01 Head\"",
                    "click ⇔", "hold 左 50", "click ※", "frames 1", "click ALL", "click 回転", "gizmo turn 0,0,90", "click ※", "frames 1", "maid 0 move 0,0,1", "frames 1", "objects red.png");
                Assert.Equal(new[] { 1f, 1f }, Print(output, 1).Where(l => l.StartsWith("Maid Maid A/body/k_head/CM3D2 PngPlacement_head/red.png ")).Select(l => Vec(l, "pos")[2]));
            }
        }

        [Fact]
        public void HandleShownAgainKeepsItsBoardsAndAnEffectTurnIsUndone()
        {
            using (GameFolder game = new GameFolder().Image("red.png"))
            {
                // In rotate mode one of two boards is deleted; a new board joins the one left and rotate goes on again.
                string output = game.Run("key p", "click 配置", "click 配置", "click ⇔", "hold 左 50", "click ※", "frames 1", "click ALL", "click 回転",
                    "click 選択オブジェクト削除", "frames 1", "click 配置", "click after skeleton&kosi 3", "click 回転", "objects red.png");
                Assert.Equal(2, Print(output, 1).Count(l => l.StartsWith("New Game Object/red.png ")));
                // Effects turned, then the align window closed: the turn is one undo step.
                output = game.Run("key p", "click PS", "click 配置", "click 配置", "click ⇔", "hold 左 50", "click ※", "frames 1", "click PS 2", "click ALL", "click 回転",
                    "gizmo turn 0,0,90", "click ※", "frames 1", "click ※", "frames 1", "click Undo", "objects red.png");
                Assert.Equal(new[] { -0.5f, -0.4f }, Xs(Print(output, 1)));
            }
        }

        [Fact]
        public void RightClickSelectsAndTheGroupFollowsADrag()
        {
            using (GameFolder game = new GameFolder().Image("red.png"))
            {
                string output = game.Run("key p", "click 配置", "click ⇔", "hold 上 100", "click 配置", "click ※", "frames 1",
                    "rclick object red.png", "rclick @515,310", "click ドラッグ開始", "drag @515,310 by 0,-50", "objects red.png",
                    "hold 上 2 10", "objects red.png");
                float[] ys = Print(output, 1).Where(l => l.StartsWith("red.png ")).Select(l => Vec(l, "pos")[1]).ToArray();
                // The dragged board goes up 50 pixels, 0.2 at its depth; the other keeps its distance.
                Assert.Equal(new[] { 2.2f, 2.0f }, ys);
                ys = Print(output, 2).Where(l => l.StartsWith("red.png ")).Select(l => Vec(l, "pos")[1]).ToArray();
                Assert.Equal(new[] { 2.22f, 2.02f }, ys);
            }
        }

        [Fact]
        public void FilterSortAndListOrder()
        {
            using (GameFolder game = new GameFolder().Image("red.png"))
            {
                // Board 0 is attached to maid A; board 1 stays at x -0.5 and board 2 moves to -0.4.
                string output = game.Run("key p", "click 配置", "click skeleton&kosi", "click \"k_head&Bip01 Head\"", "click 配置", "click 配置", "click ⇔", "hold 左 50",
                    "click ※", "frames 1", "click 全て", "click アタッチ", "click ALL", "window", "click ALL", "click アタッチ", "click アタッチ以外", "click ALL",
                    "click X 3", "window", "click △", "window", "click after skeleton&kosi", "window");
                Assert.Equal(new[] { "on", "off", "off" }, Rows(Print(output, 1), "Toggle \"\" "));
                // Sorting the two free boards by x puts them after the rest, larger x first.
                Assert.Equal(new[] { "-0.500/1.800/0.000", "-0.400/1.800/0.000", "-0.500/1.800/0.000" }, Rows(Print(output, 2), "Label \"-"));
                Assert.Equal("k_head&Bip01 Head", Rows(Print(output, 2), "Label \"k_head", "Label \"skeleton")[0]);
                // △ moves the selected block up one place.
                Assert.Equal(new[] { "-0.400/1.800/0.000", "-0.500/1.800/0.000", "-0.500/1.800/0.000" }, Rows(Print(output, 3), "Label \"-"));
                Assert.Equal("k_head&Bip01 Head", Rows(Print(output, 3), "Label \"k_head", "Label \"skeleton")[2]);
                // A click on a row drops it from the selection and makes it current.
                Assert.Equal(new[] { "off", "on", "off" }, Rows(Print(output, 4), "Toggle \"\" "));
                Assert.Contains("オブジェクト選択: 0", Control(Print(output, 4), "オブジェクト選択"));
            }
        }

        /// <summary>What the list rows show: the text, or for a toggle its state.</summary>
        static string[] Rows(string[] print, params string[] starts)
        {
            return print.Where(l => starts.Any(l.Contains)).Select(l => l.Contains("Toggle \"\"") ? l.Split(' ')[5] : l.Split('"')[1]).ToArray();
        }
    }
}
