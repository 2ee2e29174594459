/*
 * Gives each test its own temporary folder, made on construction and deleted with everything in it
 * on Dispose. Save draws into a 32 bit ARGB bitmap through a callback and writes it under the
 * folder, creating any subfolders first. SolidTile builds a Tile straight from a bitmap, with no
 * file on disk.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace PictureMedley.Tests {
  /// <summary>
  /// A temporary folder of pictures drawn by the tests; deleted on Dispose.
  /// </summary>
  sealed class TestPictures : IDisposable {
    /// <summary>
    /// A GUID without hyphens makes the folder unique, so tests running at the same time do not
    /// share files.
    /// </summary>
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "medley-" + Guid.NewGuid().ToString("N"));

    public TestPictures () {
      Directory.CreateDirectory(Folder);
    }

    public string Save (string name, int width, int height, Action<Graphics> draw) {
      string file = Path.Combine(Folder, name);
      // Makes nested names such as "photos/trip/deep.png" work.
      Directory.CreateDirectory(Path.GetDirectoryName(file));
      using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
      using (Graphics g = Graphics.FromImage(bitmap)) {
        draw(g);
        // Only names ending in lowercase ".jpg" are saved as JPEG; every other name is saved as
        // PNG.
        bitmap.Save(file, file.EndsWith(".jpg") ? ImageFormat.Jpeg : ImageFormat.Png);
      }
      return file;
    }

    public string SaveSolid (string name, Color color) {
      // Every solid picture is 40 x 30.
      return Save(name, 40, 30, g => g.Clear(color));
    }

    /// <summary>
    /// The tile is 2 x 2 by default; larger sizes allow comparison with tiles loaded from files.
    /// </summary>
    public static Tile SolidTile (Color color, int size = 2) {
      Tile tile = new Tile(0, new Size(size, size), Color.White);
      using (Bitmap bitmap = new Bitmap(size, size, PixelFormat.Format32bppArgb))
      using (Graphics g = Graphics.FromImage(bitmap)) {
        g.Clear(color);
        // Reads the tile's cell from the top left corner of the bitmap.
        tile.LoadColorData(bitmap, 0, 0);
      }
      return tile;
    }

    public void Dispose () {
      Directory.Delete(Folder, true);
    }
  }
}
