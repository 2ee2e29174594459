/*
 * Runs ImageLibrary through ProgressPanelTests.Run on pictures drawn by TestPictures and checks
 * the copies it writes. A chosen folder keeps its name and subfolders inside the library, and a
 * loose picture lands at the library root. Each copy is named "(small)", and a second run adds
 * "(small 1)" copies beside the first ones instead of replacing them. Every copy has its longest
 * side at 200 pixels, whether the source is larger (800 x 400 gives 200 x 100) or smaller (100 x
 * 50 gives 200 x 100).
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace PictureMedley.Tests {
  public class ImageLibraryTests {
    [Fact]
    public void CopiesKeepTheFolderStructureAndAreNumberedOnTheSecondRun () {
      using (TestPictures pictures = new TestPictures()) {
        pictures.Save(Path.Combine("photos", "top.png"), 800, 400, g => g.Clear(Color.Red));
        pictures.Save(Path.Combine("photos", "trip", "deep.png"), 300, 600, g => g.Clear(Color.Blue));
        string loose = pictures.Save("loose.png", 100, 50, g => g.Clear(Color.Lime));
        string library = Path.Combine(pictures.Folder, "library");
        // A folder and a single file, to cover both kinds of list entry.
        string[] names = { Path.Combine(pictures.Folder, "photos"), loose };

        ProgressPanelTests.Run(new ImageLibrary(names, library));
        // A second run into the same library, which must add numbered copies.
        ProgressPanelTests.Run(new ImageLibrary(names, library));

        using (Image top = Image.FromFile(Path.Combine(library, "photos", "top (small).png")))
        using (Image deep = Image.FromFile(Path.Combine(library, "photos", "trip", "deep (small).png")))
        using (Image small = Image.FromFile(Path.Combine(library, "loose (small).png"))) {
          Assert.Equal(new Size(200, 100), top.Size);
          Assert.Equal(new Size(100, 200), deep.Size);
          Assert.Equal(new Size(200, 100), small.Size);
        }
        Assert.True(File.Exists(Path.Combine(library, "photos", "top (small 1).png")));
        Assert.True(File.Exists(Path.Combine(library, "photos", "trip", "deep (small 1).png")));
        Assert.True(File.Exists(Path.Combine(library, "loose (small 1).png")));
        // Three pictures times two runs gives six files, so the second run has replaced nothing.
        Assert.Equal(6, Directory.GetFiles(library, "*", SearchOption.AllDirectories).Length);
      }
    }

    [Fact]
    public void NamesWithBracesAreKeptAndCopiesKeepTheirFormat () {
      using (TestPictures pictures = new TestPictures()) {
        // Braces in folder and file names must come through literally in the copies' names.
        pictures.Save(Path.Combine("{album}", "beach {1}.jpg"), 400, 300, g => g.Clear(Color.Red));
        string loose = pictures.Save("loose}.png", 100, 50, g => g.Clear(Color.Lime));
        string library = Path.Combine(pictures.Folder, "library");

        ProgressPanelTests.Run(new ImageLibrary(new[] { Path.Combine(pictures.Folder, "{album}"), loose }, library));

        using (Image beach = Image.FromFile(Path.Combine(library, "{album}", "beach {1} (small).jpg")))
        using (Image small = Image.FromFile(Path.Combine(library, "loose} (small).png"))) {
          // The copies keep their source's format: JPEG stays JPEG and PNG stays PNG.
          Assert.Equal(ImageFormat.Jpeg, beach.RawFormat);
          Assert.Equal(ImageFormat.Png, small.RawFormat);
        }
      }
    }
  }
}
