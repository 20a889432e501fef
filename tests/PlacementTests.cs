/*
 * Tests placing boards and editing them through the example program. Each test makes a temporary
 * game folder holding red.png and runs one script of key, click, drag and frame commands. It then
 * reads the output with GameFolder's helpers. Every "objects" or "window" command adds one print,
 * and Print counts these from 1 in script order, so the numbers in the assertions follow the order
 * of those commands in the script. Run has already failed the test if the program exits non-zero,
 * writes to stderr or prints a line starting "! ".
 */
using System.Linq;
using Xunit;
using static PngPlacement.Tests.GameFolder;

namespace PngPlacement.Tests
{
    /// <summary>The frame loop, the PNG panel and the editing of placed boards.</summary>
    public class PlacementTests
    {
        /// <summary>
        /// Object matches the exact path followed by a space, so this picks the board's drag child
        /// line and not the "red.png" line. Fields such as scale, shader and colour are read from
        /// that child line.
        /// </summary>
        const string BOARD = "red.png/CM3D2 PngPlacement_Drag";

        [Fact]
        public void ClicksOverTheWindowDoNotPickAndPClosesIt()
        {
            using (GameFolder game = new GameFolder().Image("red.png"))
            {
                // Board 0 over maid A, board 1 over maid B; board 1 is current.
                string output = game.Run("key p", "click 配置", "click > 3", "click 配置", "click クリック選択",
                    // Board 0 now shows under the window.
                    "camera at -2.344,1.6,-2.5", "click object red.png", "window CM3D2",
                    "key p", "window", "click object red.png", "key p", "frames 1", "window CM3D2");
                // Print 1 comes after a click on board 0 while the window covered it; board 1
                // still being current shows the click picked nothing.
                Assert.Contains("オブジェクト選択: 1", Control(Print(output, 1), "オブジェクト選択"));
                // The bare "window" after the second p prints nothing, so the window is closed.
                Assert.Empty(Print(output, 2));
                // With the window closed the same click picks board 0, and the print after p
                // reopens it shows that.
                Assert.Contains("オブジェクト選択: 0", Control(Print(output, 3), "オブジェクト選択"));
            }
        }

        [Fact]
        public void PlacesEachPrimitiveWithTheChosenShader()
        {
            using (GameFolder game = new GameFolder().Image("red.png"))
            {
                string output = game.Run("key p", "click 平面", "click 直方体", "click 六面UV", "click unlite", "click \"lite3d2  - 立体用 自己発光\"", "click 配置",
                    // 六面UV and 上下面なし are one flag, so the cylinder comes without its caps.
                    "click 直方体", "click 円柱", "click 配置", "click 円柱", "click 球体", "click 配置",
                    "click 球体", "click カプセル", "click 配置", "click カプセル", "click 平面", "click 配置", "objects PngPlacement_Drag");
                string[] boards = Print(output, 1);
                // The order follows the five 配置 clicks: cube, cylinder, sphere, capsule, then
                // plane.
                Assert.Equal(new[] { "Cube/24", "(own)/46", "Sphere/153", "Capsule/153", "Quad/4" }, boards.Select(l => Field(l, "mesh")).ToArray());
                // The shader is chosen once before the first placement and carries over to every
                // later primitive.
                Assert.All(boards, l => Assert.Equal("lite3d2", Field(l, "shader")));
                // Six-sided UVs put a sixth of the width on a cube's x and z.
                Assert.Equal(new[] { 0.107f, 0.48f, 0.107f }, Vec(boards[0], "scale"));
            }
        }

        [Fact]
        public void SelectDisableEnableAndDuplicate()
        {
            using (GameFolder game = new GameFolder().Image("red.png"))
            {
                // The board is moved up and duplicated, then < 2 goes back to the original, which
                // is disabled; print 2 is the window and print 3 comes after 有効.
                string output = game.Run("key p", "click 配置", "click ⇔", "hold 上 25", "click 複製", "click < 2", "click 無効",
                    "objects PngPlacement_Drag", "window CM3D2", "click 有効", "objects PngPlacement_Drag");
                string[] boards = Print(output, 1);
                Assert.Equal(2, boards.Length);
                // Only the current board, the original, is disabled; its copy stays active.
                Assert.Contains(" inactive ", boards[0]);
                Assert.Contains(" active ", boards[1]);
                // The copy stands where the original was moved to.
                Assert.Equal(Vec(boards[0], "pos"), Vec(boards[1], "pos"));
                // From the start height 1.8, 25 held frames of 上 add 0.05.
                Assert.Equal(1.85f, Vec(boards[1], "pos")[1], 3);
                // A disabled board can still be the current selection.
                Assert.Contains("オブジェクト選択: 0", Control(Print(output, 2), "オブジェクト選択"));
                Assert.Contains(" active ", Print(output, 3)[0]);
            }
        }
    
        [Fact]
        public void DragMoveScaleRotateAndFlip()
        {
            using (GameFolder game = new GameFolder().Image("red.png"))
            {
                string output = game.Run("key p", "click 配置", "click ドラッグ開始", "drag object red.png by 100,50", "objects red.png",
                    "click ⇔", "hold 左 10", "click after \"スケール: \"", "paste \\b2",
                    // The multiplier slider runs from 1 to 10 over 120 pixels from x 1142.
                    "drag after \"スケール倍率: 1\" to 1197,118 2", "click +1 2", "click 左右反転", "frames 1", "objects red.png");
                // 100 by 50 pixels at 2.5 in front of the camera.
                Assert.Equal(new[] { -0.099f, 1.6f, 0f }, Vec(Object(Print(output, 1), "red.png"), "pos"));
                string board = Object(Print(output, 2), "red.png");
                // Ten held frames of 左 add 0.02 to x, from -0.099 to -0.079.
                Assert.Equal(new[] { -0.079f, 1.6f, 0f }, Vec(board, "pos"));
                // Scale 2 times multiplier 5 times 0.1, mirrored in x.
                Assert.Equal(new[] { -1f, 1f, 1f }, Vec(board, "scale"));
                // The second +1 button adds one degree to the x rotation.
                Assert.Equal(1f, Vec(board, "rot")[0], 2);
            }
        }

        [Fact]
        public void ScaleZFollowsItsReference()
        {
            using (GameFolder game = new GameFolder().Image("red.png"))
            {
                // The plane is switched off for the cube, so the board has a depth that the Z
                // reference can scale.
                string output = game.Run("key p", "click 平面", "click 直方体", "click 配置", "click after スケールZ:X", "paste \\b2", "objects red.png",
                    "click スケールZ:X", "objects red.png", "click after スケールZ:Y", "type 5", "objects red.png");
                // With reference X and factor 2, z is 2 × 0.64 = 1.28.
                Assert.Equal(new[] { 0.64f, 0.48f, 1.28f }, Vec(Object(Print(output, 1), BOARD), "scale"));
                // The toggle switches the reference to Y: z becomes 2 × 0.48 = 0.96.
                Assert.Equal(new[] { 0.64f, 0.48f, 0.96f }, Vec(Object(Print(output, 2), BOARD), "scale"));
                // 25 is clamped to 10 times the height.
                Assert.Equal(new[] { 0.64f, 0.48f, 4.8f }, Vec(Object(Print(output, 3), BOARD), "scale"));
            }
        }

        [Fact]
        public void BadNumbersAreRefused()
        {
            using (GameFolder game = new GameFolder().Image("red.png"))
            {
                // Print 1 and print 3 are window prints taken while the scale field is being typed
                // in; prints 2 and 4 show the board after each attempt.
                string output = game.Run("key p", "click 配置", "click after \"スケール: \"", "type x", "type 5", "window CM3D2", "objects red.png",
                    "paste \\b\\b-", "window CM3D2", "type .5", "objects red.png");
                // "1x" keeps only "1"; "15" is past the 0-3 range and not applied but stays in the field.
                Assert.Contains("TextField \"15\"", Print(output, 1)[Print(output, 1).ToList().FindIndex(l => l.Contains("\"スケール: \"")) + 1]);
                // The refused 15 leaves the board at its start scale of 0.1.
                Assert.Equal(new[] { 0.1f, 0.1f, 0.1f }, Vec(Object(Print(output, 2), "red.png"), "scale"));
                // Two backspaces and a minus leave only "-" in the field, which is shown but not
                // applied.
                Assert.Contains("TextField \"-\"", Print(output, 3)[Print(output, 3).ToList().FindIndex(l => l.Contains("\"スケール: \"")) + 1]);
                // "-." waits for a digit and "-.5" is below the range, so the scale stays.
                Assert.Equal(new[] { 0.1f, 0.1f, 0.1f }, Vec(Object(Print(output, 4), "red.png"), "scale"));
            }
        }

        [Fact]
        public void ColourBrightnessQueueAndShader()
        {
            using (GameFolder game = new GameFolder().Image("red.png"))
            {
                // The second unlite button opens the shader list, from which the self-lit lite3d2
                // shader is picked.
                string output = game.Run("key p", "click 配置", "click unlite 2", "click \"lite3d2  - 立体用 自己発光\"",
                    "click after \"赤: 255\"", "click after \"透: 255\"", "click after \"明度: 255\"", "click +10", "click +1", "objects red.png");
                string board = Object(Print(output, 1), BOARD);
                Assert.Equal("lite3d2", Field(board, "shader"));
                // Colour (254, 255, 255, 254) at brightness 254: each channel times 254/255; emission is half that.
                Assert.Equal("253,254,254,254", Field(board, "color"));
                // Emission is half of each colour channel: 253/2 and 254/2 round down to 126 and
                // 127, while alpha stays at 254.
                Assert.Equal("126,127,127,254", Field(board, "emission"));
                // The +10 and +1 clicks add 11 to the render queue, taking it from 3200 to 3211.
                Assert.Equal("3211", Field(board, "rq"));
            }
        }

        [Fact]
        public void StopRotationAndFixedPositionHoldAgainstTheCamera()
        {
            using (GameFolder game = new GameFolder().Image("red.png"))
            {
                // Three boards are placed; stop-rotation is set on one board and fixed-position on
                // another, and the camera then moves 1 in x.
                string output = game.Run("key p", "click 配置", "click 配置", "click 配置", "click < 2", "click < 2", "click カメラ追従回転停止",
                    "click > 2", "click カメラ相対位置固定", "objects red.png", "camera move 1,0,0", "objects red.png");
                string[] before = Print(output, 1).Where(l => l.StartsWith("red.png ")).ToArray();
                string[] after = Print(output, 2).Where(l => l.StartsWith("red.png ")).ToArray();
                // Board 0 keeps its turn, board 1 its place on screen, and board 2 turns to the camera.
                Assert.Equal(Vec(before[0], "rot"), Vec(after[0], "rot"));
                Assert.Equal(Vec(before[1], "screen"), Vec(after[1], "screen"));
                // Board 1 keeps its place on screen, so it moves with the camera from x -0.5 to
                // 0.5.
                Assert.Equal(0.5f, Vec(after[1], "pos")[0], 3);
                // Board 2 has neither setting, so it turns to follow the camera and its y rotation
                // changes.
                Assert.NotEqual(Vec(before[2], "rot")[1], Vec(after[2], "rot")[1]);
            }
        }

        [Fact]
        public void DeleteRemovesTheCurrentBoard()
        {
            using (GameFolder game = new GameFolder().Image("red.png"))
            {
                // Board 1 is current when 選択オブジェクト削除 is clicked, so only board 0 is left.
                string output = game.Run("key p", "click 配置", "click 配置", "click 選択オブジェクト削除", "objects PngPlacement_Drag", "window CM3D2");
                Assert.Single(Print(output, 1));
                // After the delete, the selection falls back to the board that is left, index 0.
                Assert.Contains("オブジェクト選択: 0", Control(Print(output, 2), "オブジェクト選択"));
            }
        }
    }
}
