/*
 * Runs MedleyEngine from start to finish on an 80 x 60 target whose left half is red and right
 * half blue, using eight tiles in shades of red and blue. For every effect, the checks cover the
 * overlap multiplier, the usage cap, the timings, the status text and the saved 400 x 320 JPEG
 * with its colours in the right halves. Further tests check that each cell ranks all tiles best
 * first, that unreadable files are skipped, that tiles move to their best fit once more uses are
 * allowed, that empty cells are dropped, the grid sizes and two Glassy helpers.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

namespace PictureMedley.Tests {
  public class MedleyEngineTests {
    /// <summary>
    /// Left half red, right half blue, and four tile pictures of each colour, so that every cell
    /// has enough tiles of its own colour.
    /// </summary>
    static string[] RedAndBlue (TestPictures pictures) {
      for (int i = 0; i < 4; i++) {
        // The shades differ by 10 in one channel, so the eight tiles are distinct pictures.
        pictures.SaveSolid(Path.Combine("tiles", "red" + i + ".png"), Color.FromArgb(255 - 10 * i, 0, 0));
        pictures.SaveSolid(Path.Combine("tiles", "blue" + i + ".png"), Color.FromArgb(0, 0, 255 - 10 * i));
      }
      string target = pictures.Save("target.png", 80, 60, g => {
        g.Clear(Color.Blue);
        g.FillRectangle(Brushes.Red, 0, 0, 40, 60);
      });
      return new[] { target, Path.Combine(pictures.Folder, "tiles") };
    }

    /// <summary>
    /// Effects whose tiles overlap use a width multiplier of 1.3; the others use 1.0.
    /// </summary>
    [Theory]
    [InlineData("None", 1.0f)]
    [InlineData("Float", 1.0f)]
    [InlineData("Frost", 1.0f)]
    [InlineData("Raised", 1.0f)]
    [InlineData("Glassy", 1.0f)]
    [InlineData("Marbles", 1.0f)]
    [InlineData("Lenses", 1.0f)]
    [InlineData("SimpleOverlap", 1.3f)]
    [InlineData("CircleOverlapShadow", 1.3f)]
    [InlineData("CircleBlended", 1.3f)]
    [InlineData("Puzzle", 1.3f)]
    [InlineData("CustomMask", 1.3f)]
    [InlineData("CustomMaskNoShadow", 1.3f)]
    public void MakesAndSavesAMedleyOfTheTilePictures (string effectName, float overlapMultiplier) {
      Medley.VisualEffect effect = (Medley.VisualEffect)Enum.Parse(typeof(Medley.VisualEffect), effectName);
      using (TestPictures pictures = new TestPictures()) {
        string[] files = RedAndBlue(pictures);
        // A white circle on black, set before every case because CustomMask is static.
        MedleyEngine.CustomMask = pictures.Save("mask.png", 20, 20, g => {
          g.Clear(Color.Black);
          g.FillEllipse(Brushes.White, 0, 0, 20, 20);
        });
        string output = Path.Combine(pictures.Folder, "medley.jpg");
        // 10 tiles across the 80 pixel width and 8 down; 400 pixels give 40 pixel tiles, so the
        // saved medley is 400 x 320.
        MedleyEngine engine = new MedleyEngine(files[0], new[] { files[1] }, 10, effect, 1.0f, 400, output);

        ProgressPanel panel = ProgressPanelTests.Run(engine);

        Medley medley = engine.Medley;
        Assert.Equal(overlapMultiplier, medley.TileOverlapWidthMultiplier);
        Assert.Equal(8, medley.Tiles.Length);
        // Eight tiles used at most 10 times each cover exactly the 80 cells.
        Assert.Equal(10, medley.MaxTileUsageAllowed);
        Assert.InRange(medley.CalculateTileUsage(null), 1, medley.MaxTileUsageAllowed);
        Assert.True(medley.Elapsed_MedleySave >= medley.Elapsed_TileComparison_Pass2);
        Assert.StartsWith("Saved " + output, panel.Status);
        Assert.NotNull(engine.Result);
        using (Bitmap saved = new Bitmap(output)) {
          Assert.Equal(new Size(400, 320), saved.Size);
          // MeanRedOverBlue compares the left half (x 0 to 199) with the right half (x 200 to 399)
          // of the 400 pixel width.
          Assert.True(MeanRedOverBlue(saved, 0) > 40, effect + " left half is not red");
          Assert.True(MeanRedOverBlue(saved, 200) < -40, effect + " right half is not blue");
        }
      }
    }

    /// <summary>
    /// The mean of red less blue over a 200 px wide half of the medley.
    /// </summary>
    static double MeanRedOverBlue (Bitmap medley, int left) {
      double total = 0;
      int count = 0;
      // Samples every fourth pixel in both directions to keep the loop short.
      for (int y = 0; y < medley.Height; y += 4) {
        for (int x = left; x < left + 200; x += 4) {
          Color c = medley.GetPixel(x, y);
          total += c.R - c.B;
          count++;
        }
      }
      return total / count;
    }

    [Fact]
    public void RanksEveryTileBestFirstAndSkipsUnreadablePictures () {
      using (TestPictures pictures = new TestPictures()) {
        string[] files = RedAndBlue(pictures);
        // A text file named as a picture must be skipped, leaving eight tiles.
        File.WriteAllText(Path.Combine(pictures.Folder, "tiles", "broken.jpg"), "not a picture");
        MedleyEngine engine = new MedleyEngine(files[0], new[] { files[1] }, 4, Medley.VisualEffect.None, 1.0f, 100,
                                               Path.Combine(pictures.Folder, "medley.jpg"));

        ProgressPanelTests.Run(engine);

        Medley medley = engine.Medley;
        Assert.Equal(8, medley.Tiles.Length);
        for (int pos = 0; pos < medley.TilesNeeded(); pos++) {
          Assert.Equal(8, medley._tileMedley[pos].Length);
          double[] diffs = medley._diffMedley[pos];
          for (int i = 1; i < diffs.Length; i++) {
            Assert.True(diffs[i - 1] <= diffs[i]);
          }
          // The first ranked difference matches a fresh Difference against the first ranked tile,
          // so the ranking and the stored differences agree.
          Assert.Equal(diffs[0], medley._sourceMedley[pos].Difference(medley._tileMedley[pos][0]));
        }
      }
    }

    [Fact]
    public void PlacedTilesMoveToTheirBestFitOnceMoreUsesAreAllowed () {
      using (TestPictures pictures = new TestPictures()) {
        string[] files = RedAndBlue(pictures);
        MedleyEngine engine = new MedleyEngine(files[0], new[] { files[1] }, 10, Medley.VisualEffect.None, 1.0f, 100,
                                               Path.Combine(pictures.Folder, "medley.jpg"));
        ProgressPanelTests.Run(engine);
        Medley medley = engine.Medley;
        // With a cap of 10 uses on 80 cells, some cells must take a tile other than their first
        // choice.
        Assert.Contains(Enumerable.Range(0, medley.TilesNeeded()), pos => medley.GetFavoriteTile(pos) > 0);

        // A cap equal to the number of cells lets every cell have its first choice.
        medley.MaxTileUsageAllowed = medley.TilesNeeded();
        medley.CalculateTileUsage(null);
        medley.SelectOptimalTiles();

        Assert.All(Enumerable.Range(0, medley.TilesNeeded()), pos => Assert.Equal(0, medley.GetFavoriteTile(pos)));
      }
    }

    [Fact]
    public void EmptyCellsAreDroppedAndTheDrawingOrderCountsOnlyTheOthers () {
      using (TestPictures pictures = new TestPictures()) {
        // Transparent except for a red strip across the left 20 of 80 pixels.
        string target = pictures.Save("target.png", 80, 60, g => g.FillRectangle(Brushes.Red, 0, 0, 20, 60));
        Medley medley = new Medley();
        MedleyEngine.SetupMedley(medley, new Size(80, 60), 4, Medley.VisualEffect.None);
        medley.PageBackColorComparison = "Transparent";

        medley.InitializeTargetMedley(target, new Size(16, 16), 1.0f);

        // Four across and three down gives 12 cells; the transparent ones are dropped, so at most
        // 11 remain.
        Assert.InRange(medley.TilesNeeded(), 1, 11);
        // The drawing order must be exactly the cell indexes 0 up to TilesNeeded minus 1, each
        // once.
        Assert.Equal(Enumerable.Range(0, medley.TilesNeeded()), medley._positionsOrder.OrderBy(pos => pos));
      }
    }

    [Fact]
    public void RaisedFramesStayInsideTheTile () {
      using (Bitmap bitmap = new Bitmap(120, 120, PixelFormat.Format32bppArgb))
      using (Graphics g = Graphics.FromImage(bitmap)) {
        g.Clear(Color.White);
        ImageHelper.SetupGraphics(g);
        Glassy.Glassy.ApplyRaisedEffect(g, 0.5f, 0.5f, new Rectangle(10, 10, 100, 100));
        // The rectangle covers pixels 10 to 109, so pixels at 110 must stay white.
        Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(110, 60).ToArgb());
        Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(60, 110).ToArgb());
        Assert.True(bitmap.GetPixel(60, 109).R < bitmap.GetPixel(60, 108).R, "the outer bottom frame is not the darkest");
      }
    }

    [Fact]
    public void GammaMaskChangesThePicture () {
      using (Bitmap picture = new Bitmap(4, 4, PixelFormat.Format32bppArgb))
      using (Bitmap mask = new Bitmap(4, 4, PixelFormat.Format32bppArgb)) {
        using (Graphics g = Graphics.FromImage(picture)) {
          g.Clear(Color.Gray);
        }
        using (Graphics g = Graphics.FromImage(mask)) {
          g.Clear(Color.Black);
        }
        Glassy.Glassy.ApplyGammaMask(picture, mask);
        // A black mask must brighten the gray picture by more than 20 in red.
        Assert.True(picture.GetPixel(2, 2).R > Color.Gray.R + 20, "gamma 0.5 did not brighten the picture");
      }
    }

    [Fact]
    public void LongestSideGetsTheChosenTilesAndTheOtherKeepsTheProportions () {
      Medley medley = new Medley();
      // 300 / 400 × 10 = 7.5 rounds to 8 across, with 10 down the longer side.
      MedleyEngine.SetupMedley(medley, new Size(300, 400), 10, Medley.VisualEffect.Puzzle);
      Assert.Equal(8, medley._tileCountHorizontal);
      Assert.Equal(10, medley._tileCountVertical);

      // 10 / 1000 × 20 = 0.2, and the short side still gets at least one row.
      MedleyEngine.SetupMedley(medley, new Size(1000, 10), 20, Medley.VisualEffect.None);
      Assert.Equal(20, medley._tileCountHorizontal);
      Assert.Equal(1, medley._tileCountVertical);
    }
  }
}
