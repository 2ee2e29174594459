using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;

namespace PictureMedley {
  /// <summary>
  /// Makes a medley on a ProgressPanel's worker thread: loads the tile pictures, ranks them for
  /// every target cell, allots them, and saves the drawn medley as a JPEG.
  /// </summary>
  class MedleyEngine : IProgressPanelClient {
    /// <summary>
    /// Pixels on each side of a tile when tiles are compared.
    /// </summary>
    public const int COMPARISON_SIZE = 16;
    const int JPEG_QUALITY = 90;

    /// <summary>
    /// The mask picture of the CustomMask and CustomMaskNoShadow effects.
    /// </summary>
    public static string CustomMask;

    string _targetFile;
    string[] _tileFiles;
    int _tilesLongestSide;
    Medley.VisualEffect _visualEffect;
    float _contrast;
    int _outputPixels;
    string _outputFile;
    ProgressPanel _progressPanel;
    Medley _medley = new Medley();
    Bitmap _result;

    public MedleyEngine (string targetFile, string[] tileFiles, int tilesLongestSide, Medley.VisualEffect visualEffect,
                         float contrast, int outputPixels, string outputFile) {
      _targetFile = targetFile;
      _tileFiles = tileFiles;
      _tilesLongestSide = tilesLongestSide;
      _visualEffect = visualEffect;
      _contrast = contrast;
      _outputPixels = outputPixels;
      _outputFile = outputFile;
    }

    public ProgressPanel ProgressPanel {
      get { return _progressPanel; }
      set { _progressPanel = value; }
    }

    public Medley Medley {
      get { return _medley; }
    }

    /// <summary>
    /// The quick medley drawn from the tiles' own pixels once a run has finished, for the window.
    /// </summary>
    public Bitmap Result {
      get { return _result; }
    }

    /// <summary>
    /// Sets the effect and the tile counts: the longest side of the picture gets tilesLongestSide
    /// tiles and the other side as many as keep the picture's proportions.
    /// </summary>
    public static void SetupMedley (Medley medley, Size pictureSize, int tilesLongestSide, Medley.VisualEffect visualEffect) {
      int longSide = Math.Max(pictureSize.Width, pictureSize.Height);
      int shortSide = Math.Min(pictureSize.Width, pictureSize.Height);
      int shortTiles = Math.Max(1, (int)Math.Round((double)tilesLongestSide * shortSide / longSide));
      medley.TileVisualEffect = visualEffect;
      medley._tileCountHorizontal = pictureSize.Width >= pictureSize.Height ? tilesLongestSide : shortTiles;
      medley._tileCountVertical = pictureSize.Width >= pictureSize.Height ? shortTiles : tilesLongestSide;
      medley.Reset(true);
    }

    public static void ShowWarning (Exception e, string message) {
      LogFile.WriteException(e);
      string text = message + ": " + e.Message;
      Form window = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
      if (window != null && window.InvokeRequired) {
        window.Invoke((MethodInvoker)delegate { ShowWarning(window, text); });
      }
      else {
        ShowWarning(window, text);
      }
    }

    static void ShowWarning (Form window, string text) {
      MessageBox.Show(window, text, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }

    public void Start () {
      try {
        Stopwatch stopwatch = Stopwatch.StartNew();
        Size tileSize = new Size(COMPARISON_SIZE, COMPARISON_SIZE);

        _progressPanel.SetStatus("Reading the picture...");
        using (Image target = Image.FromFile(_targetFile)) {
          SetupMedley(_medley, target.Size, _tilesLongestSide, _visualEffect);
        }
        _medley.InitializeTargetMedley(_targetFile, tileSize, _contrast);
        LogFile.Write("Medley of {0} with {1} x {2} tiles, effect {3}", _targetFile, _medley._tileCountHorizontal,
                      _medley._tileCountVertical, _visualEffect);

        LoadTiles(_medley._sourceMedley[0].Size);
        _medley.Elapsed_TileInitialization = stopwatch.Elapsed;

        RankTiles();
        _medley.Elapsed_TileComparison_Pass1 = stopwatch.Elapsed;

        AllotTiles();
        _medley.Elapsed_TileComparison_Pass2 = stopwatch.Elapsed;

        SaveMedley();
        _medley.Elapsed_MedleySave = stopwatch.Elapsed;

        string times = string.Format("Tiles loaded in {0:f1} s, pass 1 {1:f1} s, pass 2 {2:f1} s, analysis {3:f1} s, saved after {4:f1} s",
                                     _medley.Elapsed_TileInitialization.TotalSeconds,
                                     _medley.Elapsed_TileComparison_Pass1_Delta.TotalSeconds,
                                     _medley.Elapsed_TileComparison_Pass2_Delta.TotalSeconds,
                                     _medley.Elapsed_TileAnalysisTotal.TotalSeconds,
                                     _medley.Elapsed_MedleySave.TotalSeconds);
        LogFile.Write("Saved {0}. {1}", _outputFile, times);
        _progressPanel.SetStatus("Saved " + _outputFile + ". " + times);
      }
      catch (ThreadAbortException) {
      }
      catch (Exception e) {
        ShowWarning(e, "Unable to make medley");
      }
      finally {
        _progressPanel.Running = false;
      }
    }

    /// <summary>
    /// Every picture in the chosen files and folders becomes a tile; a picture that can't be read
    /// is skipped.
    /// </summary>
    void LoadTiles (Size tileSize) {
      List<string> files = ImageHelper.GetFileNames(_tileFiles);
      List<Tile> tiles = new List<Tile>();
      Color backColor = Color.FromName(_medley.TileBackColorComparison);
      _progressPanel.SetRange(0, 0, files.Count);
      _progressPanel.SetStatus(string.Format("Loading {0} tile pictures...", files.Count));
      foreach (string file in files) {
        Tile tile = new Tile(tiles.Count, tileSize, backColor);
        try {
          tile.LoadColorData(file);
          tiles.Add(tile);
        }
        catch (Exception e) {
          if (e is ThreadAbortException) {
            throw;
          }
          LogFile.Write("Skipped tile picture {0}: {1}", file, e.Message);
        }
        _progressPanel.IncrementStatus();
      }
      if (tiles.Count == 0) {
        throw new InvalidOperationException("No tile pictures could be read");
      }
      _medley.Tiles = tiles.ToArray();
      _medley.MaxTileID = tiles.Count - 1;
    }

    /// <summary>
    /// Pass 1: every position ranks all tiles by their difference to its target cell, best first.
    /// </summary>
    void RankTiles () {
      _medley.InitializeMedleyOutput();
      int positions = _medley.TilesNeeded();
      _progressPanel.SetRange(0, 0, positions);
      _progressPanel.SetStatus(string.Format("Comparing {0} tiles with {1} positions...", _medley.Tiles.Length, positions));
      for (int pos = 0; pos < positions; pos++) {
        Tile[] ranked = (Tile[])_medley.Tiles.Clone();
        double[] diffs = new double[ranked.Length];
        for (int i = 0; i < ranked.Length; i++) {
          diffs[i] = _medley._sourceMedley[pos].Difference(ranked[i]);
        }
        Array.Sort(diffs, ranked);
        _medley._tileMedley[pos] = ranked;
        _medley._diffMedley[pos] = diffs;
        _progressPanel.IncrementStatus();
      }
    }

    /// <summary>
    /// Pass 2: worst fits first, each position takes its best-ranked tile that is still free.
    /// </summary>
    void AllotTiles () {
      int positions = _medley.TilesNeeded();
      _medley.MaxTileUsageAllowed = (positions + _medley.Tiles.Length - 1) / _medley.Tiles.Length;
      _medley.RefreshPositionsOrder();
      _progressPanel.SetRange(0, 0, positions);
      _progressPanel.SetStatus(string.Format("Placing tiles, each used at most {0} times...", _medley.MaxTileUsageAllowed));
      foreach (int pos in _medley._positionsOrder) {
        while (_medley.IsTileUsed(_medley._tileMedley[pos][_medley.GetFavoriteTile(pos)])) {
          _medley.IncrementFavoriteTile(pos);
        }
        Tile tile = _medley._tileMedley[pos][_medley.GetFavoriteTile(pos)];
        _medley.MarkTileUsage(tile, true);
        _medley._targetMedley[pos] = tile;
        _progressPanel.IncrementStatus();
      }
    }

    /// <summary>
    /// Draws the medley from the tile pictures at the output size and saves it, then draws the
    /// quick medley for the window.
    /// </summary>
    void SaveMedley () {
      int pixelsPerTile = PixelsPerTile(_medley, _outputPixels);
      _progressPanel.SetRange(0, 0, _medley.TilesNeeded());
      _progressPanel.SetStatus("Drawing the medley...");
      using (Bitmap output = NewMedleyBitmap(_medley, _outputPixels)) {
        _medley.RenderMedley(false, output, pixelsPerTile, pixelsPerTile, _progressPanel, Rectangle.Empty, -1);
        _progressPanel.SetStatus("Saving " + _outputFile + "...");
        ImageHelper.SaveJpeg(output, _outputFile, JPEG_QUALITY);
      }
      int longestTiles = Math.Max(_medley._tileCountHorizontal, _medley._tileCountVertical);
      Bitmap result = NewMedleyBitmap(_medley, longestTiles * COMPARISON_SIZE);
      _medley.RenderMedley(true, result, COMPARISON_SIZE, COMPARISON_SIZE, null, Rectangle.Empty, -1);
      _result = result;
    }

    /// <summary>
    /// The pixels per tile that draw the medley with the given pixels on its longest side.
    /// RenderMedley divides by the overlap multiplier and the layout multiplies by it again, so
    /// tiles come out at pixelsPerTile and neighbours share (multiplier - 1) of a tile: the
    /// longest side is pixelsPerTile * (n - (n - 1) * (multiplier - 1)).
    /// </summary>
    public static int PixelsPerTile (Medley medley, int pixelsLongestSide) {
      int longestTiles = Math.Max(medley._tileCountHorizontal, medley._tileCountVertical);
      double tilesAcross = longestTiles - (longestTiles - 1) * (medley.TileOverlapWidthMultiplier - 1);
      return Math.Max(1, (int)Math.Round(pixelsLongestSide / tilesAcross));
    }

    /// <summary>
    /// A bitmap with the medley's proportions and the given pixels on its longest side.
    /// </summary>
    public static Bitmap NewMedleyBitmap (Medley medley, int longestSide) {
      int horizontal = medley._tileCountHorizontal;
      int vertical = medley._tileCountVertical;
      int longestTiles = Math.Max(horizontal, vertical);
      return new Bitmap(Math.Max(1, longestSide * horizontal / longestTiles), Math.Max(1, longestSide * vertical / longestTiles),
                        PixelFormat.Format32bppArgb);
    }
  }
}
