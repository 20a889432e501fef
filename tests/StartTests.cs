/*
 * Checks a first start: the window stays hidden until the show key p, and 配置 places a board above
 * maid A's head, sized from its pixel dimensions.
 */
using Xunit;
using static PngPlacement.Tests.GameFolder;

namespace PngPlacement.Tests
{
    public class StartTests
    {
        [Fact]
        public void ShowKeyOpensWindowAndPlaceSetsBoardAboveHead()
        {
            using (GameFolder game = new GameFolder().Image("red.png"))
            {
                string output = game.Run("window", "key p", "window", "click 配置", "objects red.png");
                // The window listing is empty before the key press.
                Assert.Empty(Print(output, 1));
                Assert.Contains(Print(output, 2), l => l.Contains("Button \"配置\""));
                string board = Object(Print(output, 3), "red.png/CM3D2 PngPlacement_Drag");
                // Maid A's head is at (-0.5, 1.5, 0); a board goes 0.3 above it, 64x48 px as 0.64 by 0.48.
                Assert.Equal(new[] { -0.5f, 1.8f, 0f }, Vec(board, "pos"));
                // The depth scale equals the width, 0.64.
                Assert.Equal(new[] { 0.64f, 0.48f, 0.64f }, Vec(board, "scale"));
                Assert.Equal("red.png", Field(board, "tex"));
                Assert.Equal("31", Field(board, "layer"));
            }
        }
    }
}
