/*
 * Turns a chosen picture and a list of tile folders and pictures into a medley, or into an image
 * library. Step 1 loads the picture into _picture. The step 3 settings redraw a preview through
 * the static MedleyEngine helpers into the shared _previewMedley. A change of print size rebuilds
 * the tile count and output size lists. The _rebuilding flag stops previews while those lists are
 * only half filled. Making a library or a medley hands an IProgressPanelClient to the progress
 * panel and disables every step until Finished re-enables them and shows the engine's Result.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace PictureMedley {
  /// <summary>
  /// The main window: four steps on the left, the preview or the made medley on the right and the
  /// progress strip at the bottom.
  /// </summary>
  class MainForm : Form {
    /// <summary>
    /// Tile counts offered for the longest side; each is wrapped with the print size so its label
    /// can show the tile width in inches.
    /// </summary>
    static readonly int[] TILE_COUNTS = { 10, 20, 30, 40, 60, 80, 100 };
    static readonly int[] PIXEL_COUNTS = { 1000, 2000, 3000, 4000, 6000 };
    /// <summary>
    /// Used before anything is selected, as in the first RebuildSizeLists call from the
    /// constructor; it must be one of TILE_COUNTS, or no item is selected and SelectedTiles fails.
    /// </summary>
    const int DEFAULT_TILES = 40;
    const int DEFAULT_PIXELS = 3000;
    /// <summary>
    /// Pixel size handed to the engine helpers for the preview; a 300 x 400 picture gets a preview
    /// 800 pixels high.
    /// </summary>
    const int PREVIEW_SIZE = 800;
    const string PICTURE_FILTER = "Pictures|*.jpg;*.jpeg;*.png;*.bmp;*.wmf;*.emf;*.gif;*.JPG;*.JPEG;*.PNG;*.BMP;*.GIF";

    NumberedGroupBox _pictureStep = new NumberedGroupBox();
    NumberedGroupBox _tilesStep = new NumberedGroupBox();
    NumberedGroupBox _medleyStep = new NumberedGroupBox();
    NumberedGroupBox _makeStep = new NumberedGroupBox();
    TextBox _pictureTextBox = new TextBox();
    ListBox _tileListBox = new ListBox();
    NumericUpDown _printSizeUpDown = new NumericUpDown();
    ComboBox _tileCountComboBox = new ComboBox();
    ComboBox _effectComboBox = new ComboBox();
    NumericUpDown _contrastUpDown = new NumericUpDown();
    ComboBox _pixelCountComboBox = new ComboBox();
    PictureBox _pictureBox = new PictureBox();
    ProgressPanel _progressPanel = new ProgressPanel();
    /// <summary>
    /// Reused for every preview; SetupMedley reconfigures it each time, so no state from an earlier
    /// preview is relied on.
    /// </summary>
    Medley _previewMedley = new Medley();
    /// <summary>
    /// Null until a picture loads, and UpdatePreview does nothing while it is null.
    /// </summary>
    Bitmap _picture;
    /// <summary>
    /// Set only while a medley is being made, so ProgressFinished can show its Result; library runs
    /// leave it null.
    /// </summary>
    MedleyEngine _engine;
    bool _rebuilding;

    public MainForm () {
      SuspendLayout();
      Text = Application.ProductName;
      ClientSize = new Size(1100, 720);

      _pictureStep.Number = "1";
      _pictureStep.Text = "Step 1: Choose the picture to make a medley of";
      _pictureStep.SetBounds(5, 5, 440, 90);
      _pictureTextBox.SetBounds(60, 40, 240, 24);
      // TextChanged fires on every keystroke, so partial paths reach LoadPicture, which ignores
      // any that do not exist.
      _pictureTextBox.TextChanged += delegate { LoadPicture(_pictureTextBox.Text); };
      _pictureStep.Controls.Add(_pictureTextBox);
      AddButton(_pictureStep, "Browse...", 308, 38, BrowsePicture);

      _tilesStep.Number = "2";
      _tilesStep.Text = "Step 2: Add the folders and pictures to make tiles of";
      _tilesStep.SetBounds(5, 100, 440, 190);
      _tileListBox.SetBounds(60, 30, 240, 150);
      _tileListBox.HorizontalScrollbar = true;
      _tileListBox.AllowDrop = true;
      _tileListBox.DragEnter += TileListDragEnter;
      _tileListBox.DragDrop += TileListDragDrop;
      _tilesStep.Controls.Add(_tileListBox);
      AddButton(_tilesStep, "Add folder...", 308, 30, AddTileFolder);
      AddButton(_tilesStep, "Add pictures...", 308, 62, AddTilePictures);
      AddButton(_tilesStep, "Make image library...", 308, 156, MakeImageLibrary);

      _medleyStep.Number = "3";
      _medleyStep.Text = "Step 3: Choose how the medley looks";
      _medleyStep.SetBounds(5, 295, 440, 180);
      _printSizeUpDown.Minimum = 1;
      _printSizeUpDown.Maximum = 200;
      _printSizeUpDown.Value = 20;
      // Both size lists are relabelled, because their labels depend on the print size in inches.
      _printSizeUpDown.ValueChanged += delegate { RebuildSizeLists(); };
      _tileCountComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      _tileCountComboBox.SelectedIndexChanged += delegate { UpdatePreview(); };
      _effectComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      foreach (Medley.VisualEffect effect in Enum.GetValues(typeof(Medley.VisualEffect))) {
        _effectComboBox.Items.Add(effect);
      }
      // Selected before the handler is attached, so starting up never opens the mask dialog.
      _effectComboBox.SelectedIndex = 0;
      _effectComboBox.SelectedIndexChanged += EffectChanged;
      _contrastUpDown.Minimum = 0.5m;
      _contrastUpDown.Maximum = 2.0m;
      _contrastUpDown.Increment = 0.1m;
      _contrastUpDown.DecimalPlaces = 1;
      _contrastUpDown.Value = 1;
      _contrastUpDown.ValueChanged += delegate { UpdatePreview(); };
      // No change handler: the output size is read only when the medley is made and plays no part
      // in the preview.
      _pixelCountComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      AddSetting("Print size (inches):", _printSizeUpDown, 30);
      AddSetting("Tiles on longest side:", _tileCountComboBox, 58);
      AddSetting("Effect:", _effectComboBox, 86);
      AddSetting("Contrast:", _contrastUpDown, 114);
      AddSetting("Output size (pixels):", _pixelCountComboBox, 142);
      // First fill of both lists; _picture is still null here, so the preview it triggers returns
      // at once.
      RebuildSizeLists();

      _makeStep.Number = "4";
      _makeStep.Text = "Step 4: Make the medley and save it";
      _makeStep.SetBounds(5, 480, 440, 80);
      AddButton(_makeStep, "Make medley...", 60, 38, MakeMedley);

      Panel stepsPanel = new Panel();
      stepsPanel.Dock = DockStyle.Left;
      stepsPanel.Width = 452;
      stepsPanel.AutoScroll = true;
      stepsPanel.Controls.AddRange(new Control[] { _pictureStep, _tilesStep, _medleyStep, _makeStep });
      _pictureBox.Dock = DockStyle.Fill;
      _pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
      _pictureBox.BackColor = Color.White;
      _progressPanel.Dock = DockStyle.Bottom;
      _progressPanel.Finished += ProgressFinished;
      // Docking works from the last control added to the first, so the picture fills what is left.
      Controls.AddRange(new Control[] { _pictureBox, stepsPanel, _progressPanel });
      ResumeLayout();
    }

    static void AddButton (Control step, string text, int x, int y, EventHandler click) {
      Button button = new Button();
      button.Text = text;
      button.SetBounds(x, y, 125, 26);
      button.Click += click;
      step.Controls.Add(button);
    }

    /// <summary>
    /// Lays out one row of step 3: the label sits at x 60, 3 pixels lower to line up with the
    /// control at x 195.
    /// </summary>
    void AddSetting (string text, Control control, int y) {
      Label label = new Label();
      label.Text = text;
      label.SetBounds(60, y + 3, 130, 20);
      control.SetBounds(195, y, 235, 24);
      _medleyStep.Controls.Add(label);
      _medleyStep.Controls.Add(control);
    }

    void BrowsePicture (object sender, EventArgs e) {
      using (OpenFileDialog dialog = new OpenFileDialog()) {
        dialog.Title = "Choose the picture";
        dialog.Filter = PICTURE_FILTER;
        if (dialog.ShowDialog(this) == DialogResult.OK) {
          // Setting Text raises TextChanged, which loads and previews the chosen file.
          _pictureTextBox.Text = dialog.FileName;
        }
      }
    }

    /// <summary>
    /// Shows an existing picture in step 1 and previews it; other paths are left alone.
    /// </summary>
    void LoadPicture (string path) {
      // An empty or partly typed path fails File.Exists, and the step keeps its current picture.
      if (!File.Exists(path) || !ImageHelper.IsSupportedTileFileType(path)) {
        return;
      }
      try {
        // The copy into a new Bitmap lets the loaded image be disposed, which releases the file
        // that Image.FromFile keeps open.
        using (Image image = Image.FromFile(path)) {
          _picture = new Bitmap(image);
        }
      }
      catch (Exception e) {
        // On a read failure the error is logged and the previous picture and preview stay as they
        // were.
        LogFile.Write("Unable to read picture {0}: {1}", path, e.Message);
        return;
      }
      _pictureStep.Image = _picture;
      UpdatePreview();
    }

    void AddTileFolder (object sender, EventArgs e) {
      using (FolderBrowserDialog dialog = new FolderBrowserDialog()) {
        dialog.Description = "Choose a folder of tile pictures";
        if (dialog.ShowDialog(this) == DialogResult.OK) {
          // The folder's own path goes into the list; no files are listed here, and the same path
          // can be added twice.
          _tileListBox.Items.Add(dialog.SelectedPath);
        }
      }
    }

    void AddTilePictures (object sender, EventArgs e) {
      using (OpenFileDialog dialog = new OpenFileDialog()) {
        dialog.Title = "Choose tile pictures";
        dialog.Filter = PICTURE_FILTER;
        dialog.Multiselect = true;
        if (dialog.ShowDialog(this) == DialogResult.OK) {
          _tileListBox.Items.AddRange(dialog.FileNames);
        }
      }
    }

    void TileListDragEnter (object sender, DragEventArgs e) {
      // Only file drops are accepted; any other dragged data shows the no-drop cursor.
      e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
    }

    void TileListDragDrop (object sender, DragEventArgs e) {
      // The cast yields null when no file list is present, and then nothing is added.
      string[] names = e.Data.GetData(DataFormats.FileDrop) as string[];
      if (names != null) {
        _tileListBox.Items.AddRange(names);
      }
    }

    string[] TileNames () {
      string[] names = new string[_tileListBox.Items.Count];
      // Every item is a path string from a dialog or a drop, so they all copy into a string array.
      _tileListBox.Items.CopyTo(names, 0);
      return names;
    }

    void MakeImageLibrary (object sender, EventArgs e) {
      using (FolderBrowserDialog dialog = new FolderBrowserDialog()) {
        dialog.Description = "Choose the folder for the image library";
        if (dialog.ShowDialog(this) == DialogResult.OK) {
          // The library run leaves _engine null, so no image is shown when it finishes.
          StartWork(new ImageLibrary(TileNames(), dialog.SelectedPath));
        }
      }
    }

    /// <summary>
    /// Fills the tile and output size lists for the print size, keeping the chosen counts.
    /// </summary>
    void RebuildSizeLists () {
      int inches = (int)_printSizeUpDown.Value;
      // Selections are remembered by count, not by item, because the items are rebuilt below; with
      // nothing selected the defaults are used.
      int tiles = _tileCountComboBox.SelectedItem == null ? DEFAULT_TILES : ((MedleyTileCountInfo)_tileCountComboBox.SelectedItem).tiles;
      int pixels = _pixelCountComboBox.SelectedItem == null ? DEFAULT_PIXELS : ((MedleyPixelCountInfo)_pixelCountComboBox.SelectedItem).pixels;

      // Labels come from the count and the print size: at 20 inches, 40 tiles read "40 tiles (0.50
      // in.)"; at 10 inches, 1000 pixels read "1000 (100 dpi)".
      MedleyTileCountInfo[] tileInfos = Array.ConvertAll(TILE_COUNTS, count => new MedleyTileCountInfo(count, inches));
      MedleyPixelCountInfo[] pixelInfos = Array.ConvertAll(PIXEL_COUNTS, count => new MedleyPixelCountInfo(count, inches));
      // Sorted by the info types' own ordering, which lists the largest counts first.
      Array.Sort(tileInfos);
      Array.Sort(pixelInfos);

      // Clear and SelectedItem raise SelectedIndexChanged; while the flag is set those calls
      // return early, and one preview runs at the end.
      _rebuilding = true;
      _tileCountComboBox.Items.Clear();
      _pixelCountComboBox.Items.Clear();
      foreach (MedleyTileCountInfo info in tileInfos) {
        _tileCountComboBox.Items.Add(info);
        if (info.tiles == tiles) {
          _tileCountComboBox.SelectedItem = info;
        }
      }
      foreach (MedleyPixelCountInfo info in pixelInfos) {
        _pixelCountComboBox.Items.Add(info);
        if (info.pixels == pixels) {
          _pixelCountComboBox.SelectedItem = info;
        }
      }
      _rebuilding = false;
      UpdatePreview();
    }

    Medley.VisualEffect SelectedEffect {
      get { return (Medley.VisualEffect)_effectComboBox.SelectedItem; }
    }

    int SelectedTiles {
      // Fails when no tile count is selected; RebuildSizeLists always selects one as long as the
      // remembered count is in TILE_COUNTS.
      get { return ((MedleyTileCountInfo)_tileCountComboBox.SelectedItem).tiles; }
    }

    void EffectChanged (object sender, EventArgs e) {
      // Each time a custom mask effect is chosen, a mask file is asked for; on cancel, the static
      // MedleyEngine.CustomMask keeps its earlier value.
      if (SelectedEffect == Medley.VisualEffect.CustomMask || SelectedEffect == Medley.VisualEffect.CustomMaskNoShadow) {
        using (OpenFileDialog dialog = new OpenFileDialog()) {
          dialog.Title = "Choose the mask picture";
          dialog.Filter = PICTURE_FILTER;
          if (dialog.ShowDialog(this) == DialogResult.OK) {
            MedleyEngine.CustomMask = dialog.FileName;
          }
        }
      }
      UpdatePreview();
    }

    /// <summary>
    /// Shows the picture with the tile grid drawn in the chosen effect's style and the contrast.
    /// </summary>
    void UpdatePreview () {
      if (_picture == null || _rebuilding) {
        return;
      }
      // Sets the grid from the picture size: a 300 x 400 picture with 10 tiles gets 8 across and
      // 10 down.
      MedleyEngine.SetupMedley(_previewMedley, _picture.Size, SelectedTiles, SelectedEffect);
      int pixelsPerTile = MedleyEngine.PixelsPerTile(_previewMedley, PREVIEW_SIZE);
      Bitmap preview = MedleyEngine.NewMedleyBitmap(_previewMedley, PREVIEW_SIZE);
      // The same value is passed for width and height, so preview cells are square.
      _previewMedley.RenderMedleyPreview(preview, _picture, pixelsPerTile, pixelsPerTile, (float)_contrastUpDown.Value);
      ShowImage(preview);
    }

    /// <summary>
    /// The new image is shown before the old one is disposed, so the box never holds a disposed
    /// image.
    /// </summary>
    void ShowImage (Image image) {
      Image old = _pictureBox.Image;
      _pictureBox.Image = image;
      if (old != null) {
        old.Dispose();
      }
    }

    void MakeMedley (object sender, EventArgs e) {
      using (SaveFileDialog dialog = new SaveFileDialog()) {
        dialog.Title = "Save the medley";
        dialog.Filter = "JPEG (*.jpg)|*.jpg";
        dialog.DefaultExt = "jpg";
        if (dialog.ShowDialog(this) == DialogResult.OK) {
          // The engine receives the path from the text box rather than _picture, so it reads the
          // file again.
          _engine = new MedleyEngine(_pictureTextBox.Text, TileNames(), SelectedTiles, SelectedEffect, (float)_contrastUpDown.Value,
                                     ((MedleyPixelCountInfo)_pixelCountComboBox.SelectedItem).pixels, dialog.FileName);
          StartWork(_engine);
        }
      }
    }

    void StartWork (IProgressPanelClient client) {
      // Steps stay disabled until the panel raises Finished, so no setting can change while work
      // runs.
      SetStepsEnabled(false);
      _progressPanel.Start(client);
    }

    void SetStepsEnabled (bool enabled) {
      _pictureStep.Enabled = _tilesStep.Enabled = _medleyStep.Enabled = _makeStep.Enabled = enabled;
    }

    void ProgressFinished (object sender, EventArgs e) {
      SetStepsEnabled(true);
      // When no Result was produced, the current preview is left in place.
      if (_engine != null && _engine.Result != null) {
        ShowImage(_engine.Result);
      }
      // Cleared so that a later library run does not show this medley again.
      _engine = null;
    }
  }
}
