/*
 * Drives MainForm without showing it, finding its controls by type in the tree. The tests check
 * that a typed picture path gives an 800 pixel preview, that the size lists keep the chosen counts
 * when the print size changes, and that a NumberedGroupBox draws a bright band along its top.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PictureMedley.Tests {
  public class MainFormTests {
    /// <summary>
    /// Depth first in Controls order, each parent before its children, so indexes follow the order
    /// the form adds controls: the tile list is ComboBox 0, the effect list 1 and the output size
    /// list 2.
    /// </summary>
    static List<T> Find<T> (Control parent) where T : Control {
      List<T> found = new List<T>();
      foreach (Control child in parent.Controls) {
        if (child is T) {
          found.Add((T)child);
        }
        found.AddRange(Find<T>(child));
      }
      return found;
    }

    [Fact]
    public void TypedPicturePathIsPreviewedAndPrintSizeKeepsTheChosenCounts () {
      using (TestPictures pictures = new TestPictures())
      using (MainForm form = new MainForm()) {
        string picture = pictures.Save("picture.png", 300, 400, g => g.Clear(Color.Red));
        PictureBox preview = Find<PictureBox>(form).Single();
        NumericUpDown printSize = Find<NumericUpDown>(form).First();
        ComboBox tiles = Find<ComboBox>(form)[0];
        ComboBox pixels = Find<ComboBox>(form)[2];

        // NumericUpDown holds an inner text box, so those are skipped to reach the picture path
        // box.
        Find<TextBox>(form).First(box => !(box.Parent is NumericUpDown)).Text = picture;

        Assert.NotNull(preview.Image);
        // The 300 x 400 picture is taller than wide, so its height takes the 800 pixels.
        Assert.Equal(800, preview.Image.Height);
        Assert.Equal(new[] { 100, 80, 60, 40, 30, 20, 10 }, tiles.Items.Cast<MedleyTileCountInfo>().Select(info => info.tiles));
        Assert.Equal("40 tiles (0.50 in.)", tiles.Text);

        // After 100 tiles and 1000 pixels are picked, a print size of 10 relabels them as 10 / 100
        // = 0.10 in. and 1000 / 10 = 100 dpi, with the same counts still selected.
        tiles.SelectedIndex = 0;
        pixels.SelectedIndex = 4;
        printSize.Value = 10;

        Assert.Equal("100 tiles (0.10 in.)", tiles.Text);
        Assert.Equal("1000 (100 dpi)", pixels.Text);
      }
    }

    [Fact]
    public void StepTitleBandRunsAlongTheTopBesideTheNumber () {
      using (NumberedGroupBox step = new NumberedGroupBox())
      using (Bitmap bitmap = new Bitmap(step.Width, step.Height)) {
        step.DrawToBitmap(bitmap, new Rectangle(Point.Empty, step.Size));
        // A pixel near the bottom right stands for the plain background, which the top edge must
        // be brighter than.
        float background = bitmap.GetPixel(step.Width - 10, step.Height - 10).GetBrightness();
        Assert.True(bitmap.GetPixel(step.Width - 10, 1).GetBrightness() > background, "no title band at the top right");
      }
    }
  }
}
