/*
 * Checks Tile: how it loads a cell from a bitmap with alpha, its Difference measure between tiles,
 * and how it crops a tile picture from a file to its centre.
 */
using System.Drawing;
using System.Drawing.Imaging;
using Xunit;

namespace PictureMedley.Tests {
  public class TileTests {
    [Fact]
    public void LoadsItsCellFromThePictureWithAlpha () {
      using (Bitmap picture = new Bitmap(8, 4, PixelFormat.Format32bppArgb)) {
        using (Graphics g = Graphics.FromImage(picture)) {
          // The left 4 x 4 cell is fully transparent and the right cell is red at alpha 128.
          g.Clear(Color.Transparent);
          g.FillRectangle(new SolidBrush(Color.FromArgb(128, Color.Red)), 4, 0, 4, 4);
        }
        Tile empty = new Tile(0, new Size(4, 4), Color.White);
        empty.LoadColorData(picture, 0, 0);
        Tile half = new Tile(1, new Size(4, 4), Color.White);
        half.LoadColorData(picture, 4, 0);

        // A fully transparent cell counts as empty, with an average alpha of 0.
        Assert.True(empty.IsEmpty);
        Assert.Equal(0, empty.AverageAlpha);
        Assert.False(half.IsEmpty);
        Assert.Equal(128, half.AverageAlpha);
        using (Bitmap image = half.GetTileImage()) {
          // The tile image keeps the source alpha rather than mixing it with white.
          Assert.Equal(Color.FromArgb(128, 255, 0, 0), image.GetPixel(3, 3));
        }
      }
    }

    [Fact]
    public void DifferenceIsTheMeanOfTheColourDistances () {
      Tile red = TestPictures.SolidTile(Color.Red);
      Tile blue = TestPictures.SolidTile(Color.Blue);
      Tile halfRed = TestPictures.SolidTile(Color.FromArgb(128, 0, 0));

      Assert.Equal(0, red.Difference(TestPictures.SolidTile(Color.Red)));
      // Red against blue differs by 255 in red and 255 in blue, 510 in all; against (128, 0, 0)
      // only red differs, by 127.
      Assert.Equal(510, red.Difference(blue));
      Assert.Equal(127, red.Difference(halfRed));
    }

    [Fact]
    public void TilePictureIsCroppedToItsCentre () {
      using (TestPictures pictures = new TestPictures()) {
        // 30 x 10: green in the middle third, red at both sides; a square tile keeps the middle.
        string file = pictures.Save("wide.png", 30, 10, g => {
          g.Clear(Color.Red);
          g.FillRectangle(Brushes.Lime, 10, 0, 10, 10);
        });
        Tile tile = new Tile(0, new Size(4, 4), Color.White);
        // Loading from a file also records its name for ImageFileName.
        tile.LoadColorData(file);

        Assert.Equal(file, tile.ImageFileName);
        // The 4 x 4 tile comes from the green centre, so it sits within 20 of a solid lime tile.
        Assert.InRange(tile.Difference(TestPictures.SolidTile(Color.Lime, 4)), 0, 20);
        using (Bitmap cropped = tile.GetCroppedImage(new Size(20, 20))) {
          Assert.Equal(new Size(20, 20), cropped.Size);
          // A pixel near the left edge is still lime, so the red sides were cut away.
          Assert.Equal(Color.Lime.ToArgb(), cropped.GetPixel(1, 10).ToArgb());
        }
      }
    }
  }
}
