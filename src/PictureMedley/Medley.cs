/*
 * Builds a mosaic from a target picture. InitializeTargetMedley cuts the picture into a grid of
 * sampled tiles and keeps only the non-empty cells, in a shuffled order. InitializeMedleyOutput
 * then sizes the per-position candidate, diff and preference arrays, which must be filled before
 * the selection methods run. The selection methods move each position's preference index through
 * its candidate list, while _tileUsed counts how many positions claim each TileID against
 * MaxTileUsageAllowed. RenderMedley and RenderMedleyPreview share the grid geometry cached by
 * GetTileLayout, draw at layout size, and then scale and centre the result into the caller's
 * bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace PictureMedley {
  /// <summary>
  /// Owns targetImage, which Reset or Dispose releases; the bitmaps used for rendering are created
  /// and disposed within each render call.
  /// </summary>
  class Medley : IDisposable {
    #region Constants
    /// <summary>
    /// Alpha the Frost effect applies to tiles whose own computed alpha is not lower than this
    /// value.
    /// </summary>
    public const byte FROST_ALPHA = 235;
    /// <summary>
    /// Lowest alpha any tile is drawn with; RenderMedley maps a source tile's AverageAlpha from
    /// 0..255 onto MIN_ALPHA..255.
    /// </summary>
    public const byte MIN_ALPHA = 30;
    #endregion

    /// <summary>
    /// Its length bounds every preference index and is the modulus of the wrap in GetFavoriteTile.
    /// </summary>
    public Tile[] Tiles;   // All tiles in the medley

    /// <summary>
    /// _tileUsed is sized MaxTileID + 1, so every tile's TileID must be at most this value.
    /// </summary>
    public int MaxTileID;    // The highest Tile.TileID value in Tiles

    /// <summary>
    /// Number of positions currently claiming each TileID; InitializeMedleyOutput reallocates it as
    /// zeros and CalculateTileUsage rebuilds it.
    /// </summary>
    int[] _tileUsed;       // indexed by tile.TileID
    /// <summary>
    /// InitializeTargetMedley fills it in identity order and RefreshPositionsOrder re-sorts it;
    /// RenderMedley draws in this order, so later entries paint over earlier ones where tiles
    /// overlap.
    /// </summary>
    public int[] _positionsOrder;    // positions in descending order based on tile fit
    /// <summary>
    /// Grid column and row for each compact position index; only non-empty cells appear, so its
    /// length can be below the grid count.
    /// </summary>
    public Point[] _positions;     // tile's target position
    public Tile[] _sourceMedley;		// source tiles, one found for each lot
    public Tile[] _targetMedley;   // target medley tiles; target medleys are dense without blanks; complete
    /// <summary>
    /// Each list is indexed by candidate rank and must hold at least Tiles.Length entries, because
    /// the scans run up to Tiles.Length.
    /// </summary>
    public Tile[][] _tileMedley;   // tile medleys; not dense; one for each position, only contains best fitting tiles
    /// <summary>
    /// Parallel to _tileMedley: _diffMedley[pos][i] is the diff for _tileMedley[pos][i].
    /// </summary>
    public double[][] _diffMedley;   // average diffs for the tiles in said positions
    /// <summary>
    /// Read through GetFavoriteTile, which wraps the value into 0..Tiles.Length-1.
    /// </summary>
    int[] _tilePreference;  // each position has an int pointing to the prefered tile in the _tileMedley
    /// <summary>
    /// Must be set before InitializeTargetMedley or GetTileLayout, which divide by these counts.
    /// </summary>
    public int _tileCountHorizontal;   // number of tiles expected to fit horizontally in finished medley
    public int _tileCountVertical;   // number of tiles expected to fit vertically in finished medley

    /// <summary>
    /// Contrast-adjusted copy of the target picture at layout size, built by
    /// InitializeTargetMedley; RenderMedley draws it as the background for Float and Frost.
    /// </summary>
    Bitmap targetImage;

    VisualEffect _tileVisualEffect;

    /// <summary>
    /// Multiplier for how much wider a tile should be to allow for squiggly edges
    /// </summary>
    float _tileOverlapWidthMultiplier = 1.0f;

    /// <summary>
    /// Timestamps measured from a common start; the delta properties subtract consecutive ones to
    /// get each stage's duration.
    /// </summary>
    public TimeSpan Elapsed_TileInitialization;
    public TimeSpan Elapsed_TileComparison_Pass1;
    public TimeSpan Elapsed_TileComparison_Pass2;
    public TimeSpan Elapsed_MedleySave;

    /// <summary>
    /// Colour names are resolved with Color.FromName. The first fills behind the target picture
    /// before sampling, the second fills the rendered output, and the third is handed to each
    /// target tile.
    /// </summary>
    public string PageBackColorComparison = "White";
    public string PageBackColorOutput = "White";
    public string TileBackColorComparison = "White";

    /// <summary>
    /// Per-tile claim limit checked by IsTileUsed; Reset sets it back to 1.
    /// </summary>
    public int MaxTileUsageAllowed = 1;

    public TimeSpan Elapsed_TileComparison_Pass1_Delta {
      get { return Elapsed_TileComparison_Pass1 - Elapsed_TileInitialization; }
    }
    public TimeSpan Elapsed_TileComparison_Pass2_Delta
    {
      get { return Elapsed_TileComparison_Pass2 - Elapsed_TileComparison_Pass1; }
    }
    public TimeSpan Elapsed_TileAnalysisTotal {
      get { return Elapsed_TileComparison_Pass2 - Elapsed_TileInitialization; }
    }

    /// <summary>
    /// Until InitializeTargetMedley sets _positions, this is the full grid count (for example, 10
    /// by 8 gives 80). After that it is the number of non-empty cells, which sizes the per-position
    /// arrays.
    /// </summary>
    public int TilesNeeded ()
    {
      if (_positions == null) {
        return _tileCountHorizontal * _tileCountVertical;
      }
      return _positions.Length;
    }

    /// <summary>
    /// Must follow InitializeTargetMedley so the arrays match the non-empty positions. Only the
    /// outer arrays are created; each position's candidate and diff lists stay null until filled.
    /// </summary>
    public void InitializeMedleyOutput ()
    {     
      _tileUsed = new int[MaxTileID + 1];
      _tileMedley = new Tile[TilesNeeded()][];
      _diffMedley = new double[TilesNeeded()][];
      _tilePreference = new int[TilesNeeded()];
      LogFile.Write("InitializeMedleyOutput completed. {0} Tiles Needed", TilesNeeded());
    }

    public void Reset() {
      Reset(false);
    }

    /// <summary>
    /// Clears all matching state so the next InitializeTargetMedley starts from the full grid
    /// count; the tiles themselves are kept unless resetTiles is true.
    /// </summary>
    public void Reset(bool resetTiles) {
      if (resetTiles) {
        Tiles = null;
        MaxTileID = 0;
      }
      MaxTileUsageAllowed = 1;
      _tileUsed = null;
      _positionsOrder = null;
      _positions = null;
      _targetMedley = null;
      _tileMedley = null;
      _diffMedley = null;
      _tilePreference = null;
      // The layout cache is keyed only by size, so it has to be emptied whenever the multiplier or
      // the grid counts change.
      _tileLayouts = new Dictionary<Size, TileLayout>();
      // Reassigning the property reruns its setter, which restores the overlap multiplier that
      // matches the current effect before any layouts are rebuilt.
      TileVisualEffect = TileVisualEffect;
      if (targetImage != null) {
        targetImage.Dispose();
      }
    }

    /// <summary>
    /// True once InitializeMedleyOutput has allocated _tileMedley, and false again after Reset.
    /// </summary>
    public bool Dirty {
      get { return _tileMedley != null; }
    }

    /// <summary>
    /// Diff of the tile currently preferred at pos; requires _diffMedley[pos] to be filled.
    /// </summary>
    public double GetFavoriteDiff (int pos)
    {
      return _diffMedley[pos][GetFavoriteTile(pos)];
    }

    /// <summary>
    /// Orders positions from the largest favourite diff to the smallest; requires _positionsOrder
    /// to hold at least TilesNeeded() entries.
    /// </summary>
    public void RefreshPositionsOrder ()
    {
      double[] favoriteDiffs = new double[TilesNeeded()];

      for (int i = 0; i < TilesNeeded(); i++) {
        _positionsOrder[i] = i;
        favoriteDiffs[i] = GetFavoriteDiff(i);
      }

      // Sorts the identity indices by their diffs ascending, then reverses them. For diffs {0.2,
      // 0.9, 0.5} this gives {0, 2, 1} and then {1, 2, 0}; the sorted keys themselves are
      // discarded.
      Array.Sort(favoriteDiffs, _positionsOrder);
      Array.Reverse(_positionsOrder);
    }      
    
    /// <summary>
    /// Moves the preference by offset with a single wrap, so offsets of up to Tiles.Length in
    /// either direction stay in range; with 10 tiles, preference 9 and offset 1 give 0.
    /// </summary>
    void IncrementFavoriteTile (int pos, int offset)
    {
      int tilePosition = _tilePreference[pos];
      int newTilePosition = tilePosition + offset;
      if (newTilePosition >= Tiles.Length) {
        newTilePosition -= Tiles.Length;
      }
      if (newTilePosition < 0) {
        newTilePosition += Tiles.Length;
      }
      _tilePreference[pos] = newTilePosition;
    }

    public void IncrementFavoriteTile (int pos)
    {
      IncrementFavoriteTile(pos, 1);
    }

    /// <summary>
    /// Looks only at candidates ranked before the current preference and switches to the first one
    /// that is not used up, releasing the old claim before recording the new one. If none is free,
    /// or the preference is already 0, nothing changes.
    /// </summary>
    public void SelectOptimalTile (int pos)
    {
      // continue incrementing tile preference until a suitable tile is found
      for (int i = 0; i < _tilePreference[pos]; i++) {
        if (IsTileUsed(_tileMedley[pos][i]) == false) {
          // Releasing first lowers the count of the tile being left before the new tile is
          // claimed.
          MarkTileUsage(_tileMedley[pos][GetFavoriteTile(pos)], false);
          _tilePreference[pos] = i;
          MarkTileUsage(_tileMedley[pos][GetFavoriteTile(pos)], true);
          // _targetMedley holds the tile that is actually drawn, so it is updated together with
          // the claim.
          _targetMedley[pos] = _tileMedley[pos][GetFavoriteTile(pos)];
          return;
        }
      }
    }

    /// <summary>
    /// Counterpart of SelectOptimalTile that searches the candidates ranked after the current
    /// preference, up to Tiles.Length - 1; if every later candidate is used up, the position keeps
    /// its tile.
    /// </summary>
    public void SelectNextOptimalTile (int pos)
    {
      // continue incrementing tile preference until a suitable tile is found
      for (int i = _tilePreference[pos] + 1; i < Tiles.Length; i++) {
        if (IsTileUsed(_tileMedley[pos][i]) == false) {
          MarkTileUsage(_tileMedley[pos][GetFavoriteTile(pos)], false);
          _tilePreference[pos] = i;
          MarkTileUsage(_tileMedley[pos][GetFavoriteTile(pos)], true);
          _targetMedley[pos] = _tileMedley[pos][GetFavoriteTile(pos)];
          return;
        }
      }
    }

    /// <summary>
    /// A single pass in position index order, so earlier positions get the first pick of any free
    /// tiles.
    /// </summary>
    public void SelectOptimalTiles ()
    {
      // for each entry in the target medley try to select an appropriate favorite tile
      for (int medleyPosition = 0; medleyPosition < TilesNeeded(); medleyPosition++) {
        SelectOptimalTile(medleyPosition);
      }
    }

    /// <summary>
    /// Puts the candidate at rank indexAtOldPos into newPos, then refills oldPos with its first
    /// candidate that is not used up. It releases newPos's old tile and claims oldPos's new one,
    /// but it neither claims the tile now at newPos nor releases the one oldPos held. The counts
    /// therefore stay balanced only when indexAtOldPos is the rank, in newPos's list, of the tile
    /// oldPos was using, as TilePreference returns.
    /// </summary>
    public void MoveTile (int newPos, int indexAtOldPos, int oldPos)
    {
      // mark newPos+favorite tile as unused - it may be reassigned later on
      MarkTileUsage(_tileMedley[newPos][GetFavoriteTile(newPos)], false);
      // update the index (distance from top) of the new tiles favorite tile
      _tilePreference[newPos] = indexAtOldPos;
      // target medley position now uses the tile from oldPos (say tile index1 for eg)
      _targetMedley[newPos] = _tileMedley[newPos][GetFavoriteTile(newPos)];
      // If no candidate at oldPos is free, its preference and target tile are left unchanged.
      for (int tile = 0; tile < Tiles.Length; tile++) {
        // if the new tile isn't already used, we can move it here
        if (IsTileUsed(_tileMedley[oldPos][tile]) == false) {
          _tilePreference[oldPos] = tile;
          MarkTileUsage(_tileMedley[oldPos][tile], true);
          _targetMedley[oldPos] = _tileMedley[oldPos][GetFavoriteTile(oldPos)];
          break; 
        }
      }
    }

    /// <summary>
    /// Loads the target picture, draws it contrast-adjusted into targetImage at layout size, and
    /// cuts one Tile per grid cell, keeping the non-empty cells in a random order. Requires
    /// TilesNeeded() to equal the full grid count, which holds while _positions is null.
    /// </summary>
    public void InitializeTargetMedley(string targetFile, Size tileSize, float contrast) {
      Image image = null;
      Graphics g = null;
      ImageAttributes attr = null;
      try {
        image = Image.FromFile(targetFile, true);

        // --- load colors from target image into target medley
        int tileWidth = (int)(_tileCountHorizontal / TileOverlapWidthMultiplier * tileSize.Width);
        int tileHeight = (int)(_tileCountVertical / TileOverlapWidthMultiplier * tileSize.Height);

        TileLayout layout = GetTileLayout(new Size(tileWidth, tileHeight));
        // The layout is rounded to whole tiles, so its overall size replaces the estimate and
        // every layout rectangle fits inside targetImage.
        tileWidth = layout.OverallSize.Width;
        tileHeight = layout.OverallSize.Height;
        if (targetImage != null) {
          targetImage.Dispose();
        }
        targetImage = new Bitmap(tileWidth, tileHeight, PixelFormat.Format32bppArgb);
        g = Graphics.FromImage(targetImage);
        ImageHelper.SetupGraphics(g);

        Color pageBackColor = Color.FromName(PageBackColorComparison);
        Color tileBackColor = Color.FromName(TileBackColorComparison);

        // Areas the picture leaves transparent take the page colour before any tiles are sampled.
        g.Clear(pageBackColor);

        attr = new ImageAttributes();
        // The diagonal scales red, green and blue by contrast and keeps alpha unchanged; the last
        // row adds a small constant to each colour channel.
        ColorMatrix mtxSource = new ColorMatrix(new float[][] {
          new float[] { contrast, 0, 0, 0, 0 },
          new float[] { 0, contrast, 0, 0, 0 },
          new float[] { 0, 0, contrast, 0, 0 },
          new float[] { 0, 0, 0, 1, 0 },
          new float[] { 0.001f, 0.001f, 0.001f, 0, 1 }
        });
        attr.SetColorMatrix(mtxSource);

        // Upper-left, upper-right and lower-left corners, so the picture fills the whole bitmap
        // without skew.
        Point[] destPoints = { new Point(0, 0), new Point(tileWidth, 0), new Point(0, tileHeight) };

        Rectangle srcRect = ImageHelper.ZoomAndTrim(image.Size, new Size(tileWidth, tileHeight));

        g.DrawImage(image, destPoints, srcRect, GraphicsUnit.Pixel, attr);

        int[] originalIndeces = new int[TilesNeeded()];
        Point[] originalPoints = new Point[TilesNeeded()];
        Tile[] originalTiles = new Tile[TilesNeeded()];
        Random rand = new Random();
        bool[] used = new bool[TilesNeeded()];

        List<int> nonEmptyLocations = new List<int>();

        int random = 0;

        // Each cell takes a distinct random slot in 0..TilesNeeded()-1. Because there are as many
        // slots as cells, the retry loop always finds a free one; for a 3 by 2 grid, the six cells
        // might land in slots 4, 0, 5, 2, 1, 3.
        for (int y = 0; y < _tileCountVertical; ++y) {
          for (int x = 0; x < _tileCountHorizontal; ++x) {
            do {
              random = rand.Next(0, TilesNeeded());
            } while (used[random]);
            used[random] = true;

            Point position = new Point(x, y);

            // Target tiles use TileID 0 and the size of the cell's rectangle; with a multiplier
            // above 1 neighbouring rectangles overlap, so adjacent tiles share pixels.
            Tile tile = new Tile(0, layout.LayoutRectangles[x, y].Size, tileBackColor);
            tile.LoadColorData(targetImage, layout.LayoutRectangles[x, y].Left, layout.LayoutRectangles[x, y].Top);

            // Empty cells get no slot entry and never become positions, so the later arrays count
            // only non-empty cells.
            if (!tile.IsEmpty) {
              nonEmptyLocations.Add(random);
              originalIndeces[random] = random;
              originalPoints[random] = position;
              originalTiles[random] = tile;
            }

            random++;
          }
        }

        _positionsOrder = new int[nonEmptyLocations.Count];
        _positions = new Point[nonEmptyLocations.Count];
        _targetMedley = new Tile[nonEmptyLocations.Count];
        _sourceMedley = new Tile[nonEmptyLocations.Count];

        int nonEmptyCount = 0;

        // Walks the slots in ascending order and packs the non-empty ones densely. Position
        // indices therefore follow the random slot order, while _positions keeps each one's grid
        // cell, and both source and target tiles start as the sampled tile.
        for (int n = 0; n < used.Length; n++) {
          if (nonEmptyLocations.Contains(n)) {
            _positions[nonEmptyCount] = originalPoints[n];
            _positionsOrder[nonEmptyCount] = nonEmptyCount;
            _sourceMedley[nonEmptyCount] = _targetMedley[nonEmptyCount] = originalTiles[n];
            ++nonEmptyCount;
          }
        }

      }
      finally {
        if (attr != null) {
          attr.Dispose();
        }
        if (g != null) {
          g.Dispose();
        }
        if (image != null) {
          image.Dispose();
        }
      }

    }

    /// <summary>
    /// Returns the preference shifted by offset with one wrap around Tiles.Length, without changing
    /// the stored value; offset 0 returns the stored preference.
    /// </summary>
    int GetFavoriteTile (int pos, int offset)
    {
      int tilePosition = _tilePreference[pos];
      int newTilePosition = tilePosition + offset;
      if (newTilePosition >= Tiles.Length) {
        newTilePosition -= Tiles.Length;
      }
      if (newTilePosition < 0) {
        newTilePosition += Tiles.Length;
      }
      return newTilePosition;
    }

    public int GetFavoriteTile (int pos)
    {
      return GetFavoriteTile(pos, 0);
    }

    /// <summary>
    /// Rank of theTile in pos's candidate list, found by a linear scan over the first Tiles.Length
    /// entries; throws InvalidOperationException, naming the tile's ImageFileName, when it is
    /// absent.
    /// </summary>
    public int TilePreference (Tile theTile, int pos)
    {
      for (int tile = 0; tile < Tiles.Length; tile++) {
        if (_tileMedley[pos][tile] == theTile) {
          return tile;
        }
      }

      throw new InvalidOperationException(string.Format("Error! Tile '{0}' not found in the preference list for position {1}", theTile.ImageFileName, pos));

    }

    /// <summary>
    /// Index of the tile in Tiles, or -1 when it is not in the array.
    /// </summary>
    public int TileIndexFromTile (Tile theTile)
    {
      return Array.IndexOf(Tiles, theTile);
    }

    public int TileIndexAtPosition (int pos)
    {
      return TileIndexFromTile(_tileMedley[pos][GetFavoriteTile(pos)]);
    }

    /// <summary>
    /// Rebuilds _tileUsed from scratch by claiming each filled position's favourite, discarding any
    /// earlier counts. With a null argument it returns the highest count of any tile, otherwise
    /// that tile's count; if three positions prefer the same tile, CalculateTileUsage(null) is at
    /// least 3.
    /// </summary>
    public int CalculateTileUsage (Tile theTile)
    {
      _tileUsed = new int[MaxTileID + 1];
      int maxTileUsage = 0;
      for (int pos = 0; pos < TilesNeeded(); pos++) {
        // Positions whose candidate list is still null are skipped and claim nothing.
        if (_tileMedley[pos] != null) {
          Tile thisTile = _tileMedley[pos][GetFavoriteTile(pos)];
          MarkTileUsage(thisTile, true);
          maxTileUsage = Math.Max(maxTileUsage, _tileUsed[thisTile.TileID]);
        }
      }
      if (theTile == null) {
        return maxTileUsage;
      }
      return _tileUsed[theTile.TileID];
    }

    /// <summary>
    /// Adjusts the usage count in place. TileID must be below the length of _tileUsed, which is
    /// MaxTileID + 1. Callers must pair each release (false) with an earlier claim (true).
    /// </summary>
    public void MarkTileUsage (Tile tile, bool usage)
    {
      _tileUsed[tile.TileID] += usage ? 1 : -1;
    }

    /// <summary>
    /// Check if tile usage count for this tile has reached the limit and return result
    /// </summary>
    public bool IsTileUsed (Tile tile)
    {
      int totalUsed = 0;
      foreach (int count in _tileUsed) {
        totalUsed += count;
      }

      // A tile counts as used once it reaches MaxTileUsageAllowed, or once total usage across all
      // tiles has passed the number of positions. A full medley holds exactly one claim for each
      // position, so its tiles can still be swapped. The whole count array is summed on every call.
      return _tileUsed[tile.TileID] >= MaxTileUsageAllowed || totalUsed > TilesNeeded();
    }

    /// <summary>
    /// Unlike the Select methods, this returns an index into Tiles rather than a rank: the
    /// best-ranked candidate at pos that is still free, or -1 when all are used up. It changes no
    /// state.
    /// </summary>
    public int GetBestUnusedTile (int pos)
    {
      for (int i = 0; i < Tiles.Length; i++) {
        if (!IsTileUsed(_tileMedley[pos][i])) {
          return TileIndexFromTile(_tileMedley[pos][i]);
        }
      }
      return -1;
    }

    /// <summary>
    /// Sum over all positions of the favourite's diff; every position's diff list must be filled.
    /// </summary>
    public double CalculateTotalDiff ()
    {
      double totalDiff = 0;
      for (int i = 0; i < TilesNeeded(); i++) {
        totalDiff += GetFavoriteDiff(i);
      }
      return totalDiff;
    }

    /// <summary>
    /// Setting an effect also sets the overlap multiplier: 1.3 for the masked and overlapping
    /// effects, 1.0 for the rest. Layouts already cached keep the old multiplier until Reset clears
    /// them.
    /// </summary>
    public VisualEffect TileVisualEffect {
      get { return _tileVisualEffect; }
      set {
        _tileVisualEffect = value;
        switch (value) {
          case VisualEffect.SimpleOverlap:
          case VisualEffect.CircleOverlapShadow:
          case VisualEffect.CircleBlended:
          case VisualEffect.Puzzle:
          case VisualEffect.CustomMask:
          case VisualEffect.CustomMaskNoShadow:
            TileOverlapWidthMultiplier = 1.3f;
            break;
          default:
            TileOverlapWidthMultiplier = 1.0f;
            break;
        }
      }
    }

    /// <summary>
    /// Multiplier for how much wider a tile should be to allow for squiggly edges
    /// </summary>
    public float TileOverlapWidthMultiplier {
      get { return _tileOverlapWidthMultiplier; }
      set { _tileOverlapWidthMultiplier = value; }
    }

    /// <summary>
    /// Grid geometry for one overall size, produced and cached by GetTileLayout.
    /// </summary>
    public struct TileLayout {
      /// <summary>
      /// Out-of-band overall size.
      /// </summary>
      public Size OverallSize;
      /// <summary>
      /// The rectangles where the tiles should be rendered.
      /// </summary>
      public Rectangle[,] LayoutRectangles;
      /// <summary>
      /// The size of the adjusted tiles.
      /// </summary>
      public Size AdjustedPixelTileSize;

      /// <summary>
      /// Pixels by which neighbouring rectangles overlap horizontally and vertically; zero when the
      /// multiplier is 1.
      /// </summary>
      public Size Overlap;
    }

    /// <summary>
    /// Layout cache keyed by overall size only; Reset replaces it with an empty dictionary.
    /// </summary>
    Dictionary<Size, TileLayout> _tileLayouts = new Dictionary<Size, TileLayout>();

    public enum VisualEffect {
      None,
      Float,
      Frost,
      Raised,
      Glassy,
      Marbles,
      Lenses,
      SimpleOverlap,
      CircleOverlapShadow,
      CircleBlended,
      Puzzle,
      CustomMask,
      CustomMaskNoShadow
    }

    /// <summary>
    /// Divides the requested size among the grid counts, enlarges each tile by the multiplier, and
    /// overlaps neighbours by the extra part. With 1000 px, 10 columns and 1.3, the tile width is
    /// 130, the overlap is round(0.3 * 130) = 39, columns step by 91, and the overall width becomes
    /// 10 * 130 - 9 * 39 = 949.
    /// </summary>
    public TileLayout GetTileLayout(Size overallSize) {
      TileLayout tileLayout;
      if (_tileLayouts.TryGetValue(overallSize, out tileLayout)) {
        return tileLayout;
      }

      int tileWidth, tileHeight;
      tileWidth = (int)Math.Round(overallSize.Width * TileOverlapWidthMultiplier / _tileCountHorizontal);
      tileHeight = (int)Math.Round(overallSize.Height * TileOverlapWidthMultiplier / _tileCountVertical);

      int overlapWidth = (int)Math.Round((TileOverlapWidthMultiplier - 1) * tileWidth);
      int overlapHeight = (int)Math.Round((TileOverlapWidthMultiplier - 1) * tileHeight);

      // The overall size is rebuilt from whole tiles, so it can differ from the request; the
      // result is cached under this adjusted size.
      overallSize = new Size(_tileCountHorizontal * tileWidth - (_tileCountHorizontal - 1) * overlapWidth,
                             _tileCountVertical * tileHeight - (_tileCountVertical - 1) * overlapHeight);

      Rectangle[,] tileRectangles = new Rectangle[_tileCountHorizontal, _tileCountVertical];

      int top = 0;
      // for each row
      for (int y = 0; y < _tileCountVertical; ++y) {
        // for each column
        for (int column = 0, left = 0; column < _tileCountHorizontal; ++column) {
          tileRectangles[column, y] = new Rectangle(left, top, tileWidth, tileHeight);
          // Each column starts overlapWidth before the previous one ends, and rows advance the
          // same way by overlapHeight.
          left = left + tileWidth - overlapWidth;
        }
        top = top + tileHeight - overlapHeight;
      }

      tileLayout = new TileLayout();
      tileLayout.OverallSize = overallSize;
      tileLayout.LayoutRectangles = tileRectangles;
      tileLayout.AdjustedPixelTileSize = new Size(tileWidth, tileHeight);
      tileLayout.Overlap = new Size(overlapWidth, overlapHeight);

      _tileLayouts[overallSize] = tileLayout;
      return tileLayout;
    }

    /// <summary>
    /// Rectangle of a compact position index, looked up through _positions in the layout for
    /// referenceSize.
    /// </summary>
    public Rectangle GetTileRectangle (int position, Size referenceSize)
    {
      TileLayout layout = GetTileLayout(referenceSize);
      return GetTileRectangle(position, ref layout);
    }

    public Rectangle GetTileRectangle (int position, ref TileLayout layout)
    {
      return layout.LayoutRectangles[_positions[position].X, _positions[position].Y];
    }

    /// <summary>
    /// Draws the current _targetMedley into an intermediate bitmap at layout size, then scales it
    /// to fit, centred, into image. A tileID of 0 or more restricts drawing to that single entry of
    /// the display order, and a non-empty clipRectangle, given in image pixels, skips tiles that do
    /// not touch it.
    /// </summary>
    public void RenderMedley (bool preview, Bitmap image, int pixelsPerTileX, int pixelsPerTileY,
                              ProgressPanel progressPanel, Rectangle clipRectangle, int tileID)
    {
      // Same sizing as InitializeTargetMedley, so the pixelsPerTile values become the layout's
      // tile size.
      int tileWidth = (int)(_tileCountHorizontal / TileOverlapWidthMultiplier * pixelsPerTileX);
      int tileHeight = (int)(_tileCountVertical / TileOverlapWidthMultiplier * pixelsPerTileY);

      TileLayout layout = GetTileLayout(new Size(tileWidth, tileHeight));
      tileWidth = layout.OverallSize.Width;
      tileHeight = layout.OverallSize.Height;

      Rectangle clipCheckRectangle = Rectangle.Empty;
      if (!clipRectangle.IsEmpty) {
        // Converts the clip from output pixels to layout pixels by dividing by the fit scale; a
        // scale of 0.5 turns a 100 px clip into 200 px.
        float scale = Math.Min((float)image.Width / tileWidth, (float)image.Height / tileHeight);
        clipCheckRectangle = new Rectangle((int)(clipRectangle.Left / scale), (int)(clipRectangle.Top / scale),
                                           (int)(clipRectangle.Width / scale), (int)(clipRectangle.Height / scale));
        clipCheckRectangle.Inflate(2, 2);
      }

      Graphics graphics = null;
      Graphics imageGraphics = null;
      Bitmap tileImage = null;
      Bitmap mediumImage = null;
      Bitmap mask = null;
      Bitmap shadow = null;
      ImageAttributes attributes = null;

      ImageAttributes tileAttributes = new ImageAttributes();
      Dictionary<AlphaMaskKey, Bitmap> tileImageToMask = new Dictionary<AlphaMaskKey, Bitmap>();
      Dictionary<AlphaMaskKey, Bitmap> tileImageToShadow = new Dictionary<AlphaMaskKey, Bitmap>();

      try {
        mediumImage = new Bitmap(tileWidth, tileHeight);
        graphics = Graphics.FromImage(mediumImage);
        ImageHelper.SetupGraphics(graphics);
        graphics.Clear(Color.FromName(PageBackColorOutput));

        // Background per effect: None copies tile pixels without blending, Frost and Float draw
        // the target image underneath, and Frost also prepares attributes with FROST_ALPHA.
        switch (TileVisualEffect) {
          case VisualEffect.None:
            graphics.CompositingMode = CompositingMode.SourceCopy;
            break;
          case VisualEffect.Frost:
            attributes = new ImageAttributes();
            attributes.SetColorMatrix(ImageHelper.GetAlphaMatrix(FROST_ALPHA));
            graphics.DrawImage(targetImage, 0, 0, tileWidth, tileHeight);
            break;
          case VisualEffect.Float:
            graphics.DrawImage(targetImage, 0, 0, tileWidth, tileHeight);
            break;
        }

        // Later tiles in _positionsOrder are drawn over earlier ones where rectangles overlap.
        for (int displayOrderPosition = 0; displayOrderPosition < TilesNeeded(); ++displayOrderPosition) {
          if (tileID >= 0 && displayOrderPosition < tileID) {
            continue;
          }
          if (tileID >= 0 && displayOrderPosition > tileID) {
            break;
          }

          int posIndex = _positionsOrder[displayOrderPosition];

          if (!clipRectangle.IsEmpty &&
            !clipCheckRectangle.IntersectsWith(layout.LayoutRectangles[_positions[posIndex].X, _positions[posIndex].Y])) {
            continue;
          }

          graphics.ResetTransform();
          // Relative cell position in 0..1: column 0 of 10 gives 0 and column 9 gives 1. The
          // glass, shadow and puzzle effects use it.
          float xrel = (float)_positions[posIndex].X / (_tileCountHorizontal - 1);
          float yrel = (float)_positions[posIndex].Y / (_tileCountVertical - 1);
          // Preview uses the tile's own image; full output crops it to the layout's tile size.
          tileImage = preview ? _targetMedley[posIndex].GetTileImage() :
                                _targetMedley[posIndex].GetCroppedImage(layout.AdjustedPixelTileSize);
          // Masks and shadows are cached per tile size for this call, so equal-sized tiles share
          // one bitmap; Puzzle adds the normalised edge position to the key.
          AlphaMaskKey key = new AlphaMaskKey(tileImage.Size, Point.Empty);

          switch (TileVisualEffect) {
            case VisualEffect.CircleOverlapShadow:
              if (!tileImageToMask.TryGetValue(key, out mask)) {
                mask = AlphaMask.AlphaMask.SoftEllipseMask(tileImage.Width, tileImage.Height, 0.03f);
                tileImageToMask.Add(key, mask);
              }
              if (!tileImageToShadow.TryGetValue(key, out shadow)) {
                shadow = AlphaMask.AlphaMask.Shadow(mask);
                tileImageToShadow.Add(key, shadow);
              }
              break;
            case VisualEffect.CircleBlended:
              if (!tileImageToMask.TryGetValue(key, out mask)) {
                mask = AlphaMask.AlphaMask.SoftEllipseMask(tileImage.Width, tileImage.Height, 0.3f);
                tileImageToMask.Add(key, mask);
              }
              break;
            case VisualEffect.CustomMask:
              if (!tileImageToMask.TryGetValue(key, out mask)) {
                mask = AlphaMask.AlphaMask.CustomMask(MedleyEngine.CustomMask, tileImage.Width, tileImage.Height);
                tileImageToMask.Add(key, mask);
              }
              if (!tileImageToShadow.TryGetValue(key, out shadow)) {
                shadow = AlphaMask.AlphaMask.Shadow(mask);
                tileImageToShadow.Add(key, shadow);
              }
              break;
            case VisualEffect.CustomMaskNoShadow:
              if (!tileImageToMask.TryGetValue(key, out mask)) {
                mask = AlphaMask.AlphaMask.CustomMask(MedleyEngine.CustomMask, tileImage.Width, tileImage.Height);
                tileImageToMask.Add(key, mask);
              }
              break;
          }

          // At least 2 px, otherwise 5% of the smaller side; a 130 by 130 tile gives 6.
          int shadowOffset = (int)Math.Max(2, Math.Min(tileImage.Width, tileImage.Height) * 0.05f);

          Rectangle r = layout.LayoutRectangles[_positions[posIndex].X,
                                                _positions[posIndex].Y];
          Rectangle shadowRectangle = r;
          checked {
            // Shifts the shadow sideways from -offset in the left column to +offset in the right,
            // and down from half the offset in the top row to 1.5 times it in the bottom row; with
            // offset 6 that is -6..6 and 3..9.
            shadowRectangle.Offset((int)((2 * xrel - 1) * shadowOffset), (int)((0.5f + yrel) * shadowOffset));
          }

          checked {
            // Maps the source tile's AverageAlpha from 0..255 onto MIN_ALPHA..255, so 0 gives 30
            // and 255 gives 255; the checked cast throws OverflowException if the result leaves
            // byte range.
            byte alpha = (byte)(MIN_ALPHA + (255 - MIN_ALPHA) * _sourceMedley[posIndex].AverageAlpha / 255);
            tileAttributes.SetColorMatrix(ImageHelper.GetAlphaMatrix(alpha));

            switch (TileVisualEffect) {
              case VisualEffect.None:
                // Clipping to the cell keeps the tile from drawing outside its rectangle.
                graphics.SetClip(r);
                graphics.DrawImage(tileImage, r, 0, 0, tileImage.Width, tileImage.Height, GraphicsUnit.Pixel, tileAttributes);
                break;
              case VisualEffect.SimpleOverlap:
                graphics.DrawImage(tileImage, r, 0, 0, tileImage.Width, tileImage.Height, GraphicsUnit.Pixel, tileAttributes);
                break;
              case VisualEffect.Raised:
                Glassy.Glassy.ApplyRaisedEffect(tileImage, xrel, yrel);
                graphics.SetClip(r);
                graphics.DrawImage(tileImage, r, 0, 0, tileImage.Width, tileImage.Height, GraphicsUnit.Pixel, tileAttributes);
                break;
              case VisualEffect.Float:
                Rectangle rr = r;
                // Float draws without the alpha attributes, then outlines the cell in black, 1 px
                // inside it in preview mode.
                graphics.DrawImage(tileImage, rr);
                if (preview) {
                  rr.Inflate(-1, -1);
                }
                graphics.DrawRectangle(Pens.Black, rr);
                break;
              case VisualEffect.Frost:
                graphics.SetClip(r);
                // Uses the tile's own alpha when it is below FROST_ALPHA, otherwise the
                // FROST_ALPHA attributes, so the lower of the two is applied.
                ImageAttributes frostAttributes = alpha < FROST_ALPHA ? tileAttributes : attributes;
                graphics.DrawImage(tileImage, r, 0, 0, tileImage.Width, tileImage.Height, GraphicsUnit.Pixel, frostAttributes);
                break;
              case VisualEffect.Glassy:
                Glassy.Glassy.ApplyGlassyEffect(tileImage, xrel, yrel);
                graphics.DrawImage(tileImage, r, 0, 0, tileImage.Width, tileImage.Height, GraphicsUnit.Pixel, tileAttributes);
                break;
              case VisualEffect.Marbles:
                Glassy.Glassy.RenderMarbleEffect(tileImage, graphics, false, xrel, yrel, r);
                break;
              case VisualEffect.Lenses:
                Glassy.Glassy.RenderMarbleEffect(tileImage, graphics, true, xrel, yrel, r);
                break;
              case VisualEffect.CircleBlended:
                AlphaMask.AlphaMask.ApplyMask(tileImage, mask);
                graphics.DrawImage(tileImage, r, 0, 0, tileImage.Width, tileImage.Height, GraphicsUnit.Pixel, tileAttributes);
                break;
              case VisualEffect.CircleOverlapShadow:
                // The shadow is drawn first so the masked tile lies on top of it.
                graphics.DrawImage(shadow, shadowRectangle);
                AlphaMask.AlphaMask.ApplyMask(tileImage, mask);
                graphics.DrawImage(tileImage, r, 0, 0, tileImage.Width, tileImage.Height, GraphicsUnit.Pixel, tileAttributes);
                break;
              case VisualEffect.Puzzle:
                // Puzzle masks depend on whether the cell is in the first, last or an inner row
                // and column, so at most nine masks are built per tile size.
                key.tilePosition = new PointF(NormalizeTileLocation(xrel), NormalizeTileLocation(yrel));
                if (!tileImageToMask.TryGetValue(key, out mask)) {
                  mask = AlphaMask.AlphaMask.PuzzleMask(tileImage.Width, tileImage.Height, key.tilePosition.X, key.tilePosition.Y,
                                             layout.Overlap);
                  tileImageToMask.Add(key, mask);
                }
                AlphaMask.AlphaMask.ApplyMask(tileImage, mask);
                graphics.DrawImage(tileImage, r, 0, 0, tileImage.Width, tileImage.Height, GraphicsUnit.Pixel, tileAttributes);
                break;
              case VisualEffect.CustomMask:
                graphics.DrawImage(shadow, shadowRectangle);
                AlphaMask.AlphaMask.ApplyMask(tileImage, mask);
                graphics.DrawImage(tileImage, r, 0, 0, tileImage.Width, tileImage.Height, GraphicsUnit.Pixel, tileAttributes);
                break;
              case VisualEffect.CustomMaskNoShadow:
                AlphaMask.AlphaMask.ApplyMask(tileImage, mask);
                graphics.DrawImage(tileImage, r, 0, 0, tileImage.Width, tileImage.Height, GraphicsUnit.Pixel, tileAttributes);
                break;
            }
          }

          graphics.ResetClip();
          // The tile image is disposed on every iteration, while masks and shadows stay cached
          // until the finally block.
          tileImage.Dispose();
          tileImage = null;
          if (progressPanel != null) {
            progressPanel.IncrementStatus();
          }
          // Forces a full garbage collection after every drawn tile.
          GC.Collect();
        }

        imageGraphics = Graphics.FromImage(image);
        ImageHelper.SetupGraphics(imageGraphics);
        // The fit scale keeps the aspect ratio. For an 800 by 600 image and a 1000 by 500 layout
        // it is min(0.8, 1.2) = 0.8, giving 800 by 400 with a 100 px centring offset at top and
        // bottom.
        float scale = Math.Min((float)image.Width / tileWidth, (float)image.Height / tileHeight);
        imageGraphics.Clear(Color.FromName(PageBackColorOutput));
        // The translation is applied after the scale, so its offsets are in output pixels.
        imageGraphics.TranslateTransform((image.Width - scale * tileWidth) / 2, 
                                         (image.Height - scale * tileHeight) / 2);
        imageGraphics.ScaleTransform(scale, scale);
        imageGraphics.DrawImage(mediumImage, 0, 0);
      }
      finally {
        if (graphics != null) graphics.Dispose();
        if (mediumImage != null) mediumImage.Dispose();
        // Cached masks and shadows, including whichever one mask or shadow last referred to, are
        // released here.
        foreach (Bitmap b in tileImageToMask.Values) {
          b.Dispose();
        }
        foreach (Bitmap b in tileImageToShadow.Values) {
          b.Dispose();
        }
        if (imageGraphics != null) imageGraphics.Dispose();
        if (tileImage != null) tileImage.Dispose();
        if (attributes != null) attributes.Dispose();
        if (tileAttributes != null) tileAttributes.Dispose();
      }
    }

    /// <summary>
    /// Maps 0 to 0, 1 to 1 and every other value to 0.5, marking the first, last or an inner row or
    /// column.
    /// </summary>
    private float NormalizeTileLocation(float x) {
      if (x == 0) {
        return 0;
      }
      else if (x == 1) {
        return 1;
      }
      else {
        return 0.5f;
      }
    }

    /// <summary>
    /// Draws the contrast-adjusted picture passed as targetImage, which hides the field of the same
    /// name, at layout size and outlines every grid cell, empty or not, in the style of the current
    /// effect. The result is scaled and centred into image without clearing it first.
    /// </summary>
    public void RenderMedleyPreview(Bitmap image, Bitmap targetImage, int pixelsPerTileX,
                                    int pixelsPerTileY, float contrast) {
      int tileWidth = (int)(_tileCountHorizontal / TileOverlapWidthMultiplier * pixelsPerTileX);
      int tileHeight = (int)(_tileCountVertical / TileOverlapWidthMultiplier * pixelsPerTileY);

      TileLayout layout = GetTileLayout(new Size(tileWidth, tileHeight));
      tileWidth = layout.OverallSize.Width;
      tileHeight = layout.OverallSize.Height;

      Bitmap previewImage = null;
      Graphics previewGraphics = null;
      Graphics graphics = null;
      ImageAttributes attr = null;
      GraphicsPath path = null;
      // One pen of each kind serves every grid cell.
      Pen gridPen = new Pen(Color.FromArgb(30, Color.Maroon));
      Pen outlinePen = new Pen(Color.FromArgb(64, Color.Maroon));

      try {
        previewImage = new Bitmap(tileWidth, tileHeight, PixelFormat.Format32bppArgb);
        previewGraphics = Graphics.FromImage(previewImage);
        ImageHelper.SetupGraphics(previewGraphics);

        attr = new ImageAttributes();
        ColorMatrix mtxSource = new ColorMatrix(new float[][]{
          new float[]{ contrast,0,            0,          0,0},
          new float[]{ 0,            contrast,0,          0,0},
          new float[]{ 0,            0,            contrast,0,0},
          new float[]{ 0,            0,            0,          1,0},
          new float[]{ 0.001f,0.001f,0.001f,0,         1}});
        attr.SetColorMatrix(mtxSource);

        Point[] destPoints = { new Point(0, 0), new Point(tileWidth, 0), new Point(0, tileHeight) };


        //explicitly create a new graphics obj with a new image so it doesn't use targetImage as a texture source brush
        previewGraphics.DrawImage(targetImage, destPoints, ImageHelper.ZoomAndTrim(targetImage.Size, new Size(tileWidth, tileHeight)),
                                  GraphicsUnit.Pixel, attr);

        // xrel and yrel run from 0 at the first column or row to 1 at the last, as in
        // RenderMedley.
        for (int posX = 0; posX < _tileCountHorizontal; posX++) {
          for (int posY = 0; posY < _tileCountVertical; posY++) {
            float xrel = posX / (_tileCountHorizontal - 1f);
            float yrel = posY / (_tileCountVertical - 1f);
            Rectangle r = layout.LayoutRectangles[posX, posY];
            switch (TileVisualEffect) {
              case VisualEffect.None:
                previewGraphics.DrawRectangle(gridPen, r);
                break;
              case VisualEffect.Float:
                Rectangle rr = r;
                rr.Inflate(-1, -1);
                previewGraphics.DrawRectangle(gridPen, rr);
                break;
              case VisualEffect.Raised:
                Glassy.Glassy.ApplyRaisedEffect(previewGraphics, xrel, yrel, r);
                break;
              case VisualEffect.Glassy:
                Glassy.Glassy.ApplyGlassyEffect(previewGraphics, xrel, yrel, r);
                break;
              case VisualEffect.CircleOverlapShadow:
                previewGraphics.DrawEllipse(outlinePen, r);
                break;
              case VisualEffect.CircleBlended:
                previewGraphics.DrawEllipse(outlinePen, r);
                break;
              case VisualEffect.Marbles:
                previewGraphics.DrawEllipse(outlinePen, r);
                break;
              case VisualEffect.Lenses:
                previewGraphics.DrawEllipse(outlinePen, r);
                break;
              case VisualEffect.SimpleOverlap:
                previewGraphics.DrawRectangle(gridPen, r);
                break;
              case VisualEffect.Puzzle:
                // The path is passed by reference so GetPuzzle can supply it; whatever it holds at
                // the end is disposed in the finally block.
                AlphaMask.AlphaMask.GetPuzzle(ref path, r, xrel, yrel, layout.Overlap);
                previewGraphics.DrawPath(outlinePen, path);
                break;
              case VisualEffect.CustomMask:
                previewGraphics.DrawRectangle(gridPen, r);
                break;
              case VisualEffect.CustomMaskNoShadow:
                previewGraphics.DrawRectangle(gridPen, r);
                break;
            }
          }
        }
        graphics = Graphics.FromImage(image);
        ImageHelper.SetupGraphics(graphics);
        float scale = Math.Min((float)image.Width / tileWidth, (float)image.Height / tileHeight);
        // The translation is appended and the scale prepended, so, as in RenderMedley, the scale
        // applies first and the offsets are in output pixels.
        graphics.TranslateTransform((image.Width - scale * tileWidth) / 2, 
                                    (image.Height - scale * tileHeight) / 2, MatrixOrder.Append);
        graphics.ScaleTransform(scale, scale);
        graphics.DrawImage(previewImage, 0, 0);
      }
      finally {
        if (graphics != null) graphics.Dispose();
        if (attr != null) attr.Dispose();
        if (previewGraphics != null) previewGraphics.Dispose();
        if (previewImage != null) previewImage.Dispose();
        if (path != null) path.Dispose();
        gridPen.Dispose();
        outlinePen.Dispose();
      }
    }

		/// <summary>
		/// Shrinks r by width/2 on each side, so width 10 takes 10 px off each dimension. It then
		/// shifts r down and right by width/5 (2 px) and draws a glow there.
		/// </summary>
		public static void RenderShadow (Graphics g, Rectangle r, Color shadow, int width)
		{
      checked {
        r.Inflate(-width/2, -width/2);
      }
      r.Offset(width/5, width/5);
			RenderGlowEffect(g, r, shadow, width);
		}

		/// <summary>
		/// Strokes a rounded rectangle with pens from 1 to twice width minus 1 pixels thick. Wider
		/// pens are fainter, so the stacked translucent strokes fade outward; with width 10
		/// (doubled to 20), alpha runs from 40 for the 1 px pen down to 2 for the 19 px pen. A
		/// width of 1 throws, because after doubling width / 3 is 0 and the checked cast of the
		/// resulting infinity overflows.
		/// </summary>
		public static void RenderGlowEffect (Graphics g, Rectangle r, Color glow, int width)
		{
      using (GraphicsPath path = GetRoundedRectangle(Math.Max(1, width / 4), r)) {
        checked {
          width *= 2;
        }
        for (float i = 1; i < width; i++) {
          checked {
            int alpha = (int)(255f / (width / 3) * ((width - i) / width));
            using (Pen p = new Pen(Color.FromArgb(alpha, glow), i)) {
              g.DrawPath(p, path);
            }
          }
        }
      }
		}

		/// <summary>
		/// Builds the outline clockwise from the lower end of the left edge, with a
		/// radius-by-radius arc box at each corner; GraphicsPath joins consecutive segments, and
		/// checked makes any coordinate overflow throw.
		/// </summary>
		static GraphicsPath GetRoundedRectangle (int radius, Rectangle r)
		{
			GraphicsPath path = new GraphicsPath();
      checked {
        path.AddLine(r.Left, r.Bottom - radius, r.Left, r.Top + radius);
        path.AddArc(r.Left, r.Top, radius, radius, 180f, 90f);
        path.AddLine(r.Left + radius, r.Top, r.Right - radius, r.Top);
        path.AddArc(r.Right - radius, r.Top, radius, radius, 270f, 90f);
        path.AddLine(r.Right, r.Top + radius, r.Right, r.Bottom - radius);
        path.AddArc(r.Right - radius, r.Bottom - radius, radius, radius, 0f, 90f);
        path.AddLine(r.Right - radius, r.Bottom, r.Left + radius, r.Bottom);
        path.AddArc(r.Left, r.Bottom - radius, radius, radius, 90f, 90f);
      }
			path.CloseFigure();
			return path;
		}

    /// <summary>
    /// Dictionary key for cached masks; as a struct without its own equality members, it compares
    /// by field values.
    /// </summary>
    struct AlphaMaskKey {
      public Size tileSize;
      public PointF tilePosition;

      public AlphaMaskKey(Size size, Point position) {
        tileSize = size;
        tilePosition = position;
      }
    }

    /// <summary>
    /// Releases targetImage and clears the field so a second call does nothing.
    /// </summary>
    void IDisposable.Dispose() {
      if (targetImage != null) {
        targetImage.Dispose();
        targetImage = null;
      }
    }
  }
}
