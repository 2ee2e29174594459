using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace PictureMedley {
  /// <summary>
  /// One cell of a medley: either a cell of the target picture or a tile picture, kept as its
  /// 32 bpp ARGB pixels so that tiles can be compared quickly.
  /// </summary>
  class Tile {
    int _tileID;
    Size _size;
    Color _backColor;
    string _imageFileName;
    int[] _pixels;   // ARGB, row by row

    public Tile (int tileID, Size size, Color backColor) {
      _tileID = tileID;
      _size = size;
      _backColor = backColor;
      _pixels = new int[size.Width * size.Height];
    }

    public int TileID {
      get { return _tileID; }
    }

    public Size Size {
      get { return _size; }
    }

    public string ImageFileName {
      get { return _imageFileName; }
    }

    /// <summary>
    /// Takes the tile's pixels from image at (x, y), alpha included.
    /// </summary>
    public void LoadColorData (Bitmap image, int x, int y) {
      // GetPixel here rather than LockBits: libgdiplus copies the whole bitmap for every lock,
      // and the target picture is locked once for each of its cells.
      for (int row = 0; row < _size.Height; row++) {
        for (int column = 0; column < _size.Width; column++) {
          _pixels[row * _size.Width + column] = image.GetPixel(x + column, y + row).ToArgb();
        }
      }
    }

    /// <summary>
    /// Remembers the tile picture and keeps its pixels, centre-cropped and scaled to the tile's
    /// size over the back colour.
    /// </summary>
    public void LoadColorData (string imageFileName) {
      _imageFileName = imageFileName;
      using (Bitmap image = GetCroppedImage(_size)) {
        LoadColorData(image, 0, 0);
      }
    }

    /// <summary>
    /// The mean alpha of the tile's pixels, 0 to 255.
    /// </summary>
    public int AverageAlpha {
      get {
        long total = 0;
        foreach (int pixel in _pixels) {
          total += (pixel >> 24) & 0xFF;
        }
        return _pixels.Length == 0 ? 0 : (int)(total / _pixels.Length);
      }
    }

    /// <summary>
    /// True when every pixel is fully transparent.
    /// </summary>
    public bool IsEmpty {
      get {
        foreach (int pixel in _pixels) {
          if ((pixel & unchecked((int)0xFF000000)) != 0) {
            return false;
          }
        }
        return true;
      }
    }

    /// <summary>
    /// A new bitmap of the tile's own pixels; the caller disposes it.
    /// </summary>
    public Bitmap GetTileImage () {
      Bitmap image = new Bitmap(_size.Width, _size.Height, PixelFormat.Format32bppArgb);
      BitmapData data = image.LockBits(new Rectangle(Point.Empty, _size), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
      try {
        for (int row = 0; row < _size.Height; row++) {
          Marshal.Copy(_pixels, row * _size.Width, IntPtr.Add(data.Scan0, row * data.Stride), _size.Width);
        }
      }
      finally {
        image.UnlockBits(data);
      }
      return image;
    }

    /// <summary>
    /// A new bitmap of the given size holding the tile picture, centre-cropped and drawn at high
    /// quality over the back colour; the caller disposes it.
    /// </summary>
    public Bitmap GetCroppedImage (Size size) {
      Bitmap result = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
      using (Graphics g = Graphics.FromImage(result))
      using (Image image = Image.FromFile(_imageFileName)) {
        ImageHelper.SetupGraphics(g);
        g.Clear(_backColor);
        g.DrawImage(image, new Rectangle(Point.Empty, size), ImageHelper.ZoomAndTrim(image.Size, size), GraphicsUnit.Pixel);
      }
      return result;
    }

    /// <summary>
    /// The mean over the pixels of |dR|+|dG|+|dB|; both tiles have the same size. Lower is a
    /// better fit.
    /// </summary>
    public double Difference (Tile other) {
      long total = 0;
      for (int i = 0; i < _pixels.Length; i++) {
        int a = _pixels[i];
        int b = other._pixels[i];
        total += Math.Abs(((a >> 16) & 0xFF) - ((b >> 16) & 0xFF))
               + Math.Abs(((a >> 8) & 0xFF) - ((b >> 8) & 0xFF))
               + Math.Abs((a & 0xFF) - (b & 0xFF));
      }
      return _pixels.Length == 0 ? 0 : (double)total / _pixels.Length;
    }
  }
}
