using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace PictureMedley {
  /// <summary>
  /// A strip at the bottom of the main window that runs one IProgressPanelClient on a worker
  /// thread and shows its progress and status.
  /// </summary>
  class ProgressPanel : Panel {
    ProgressBar _progressBar = new ProgressBar();
    Label _statusLabel = new Label();
    Button _cancelButton = new Button();
    Thread _thread;
    bool _running;
    bool _cancelled;
    int _minimum, _value, _maximum, _shownValue;

    /// <summary>
    /// Raised on the window's thread when Running turns false.
    /// </summary>
    public event EventHandler Finished;

    public ProgressPanel () {
      Size = new Size(600, 56);
      _progressBar.SetBounds(8, 6, 496, 20);
      _progressBar.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
      _cancelButton.Text = "Cancel";
      _cancelButton.SetBounds(512, 4, 80, 24);
      _cancelButton.Anchor = AnchorStyles.Right | AnchorStyles.Top;
      _cancelButton.Enabled = false;
      _cancelButton.Click += delegate { Cancel(); };
      _statusLabel.SetBounds(8, 30, 584, 20);
      _statusLabel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
      Controls.AddRange(new Control[] { _progressBar, _statusLabel, _cancelButton });
    }

    public void Start (IProgressPanelClient client) {
      client.ProgressPanel = this;
      _cancelled = false;
      Running = true;
      _thread = new Thread(client.Start);
      _thread.IsBackground = true;
      _thread.Start();
    }

    /// <summary>
    /// Aborts the worker thread; the client catches the ThreadAbortException and ends.
    /// </summary>
    public void Cancel () {
      if (_running && _thread != null) {
        _cancelled = true;
        _thread.Abort();
      }
    }

    public bool Running {
      get { return _running; }
      set {
        _running = value;
        OnWindowThread(delegate {
          _cancelButton.Enabled = value;
          if (!value) {
            if (_cancelled) {
              _statusLabel.Text = "Cancelled";
            }
            if (Finished != null) {
              Finished(this, EventArgs.Empty);
            }
          }
        });
      }
    }

    public string Status {
      get { return _statusLabel.Text; }
    }

    public void SetRange (int minimum, int value, int maximum) {
      _minimum = minimum;
      _maximum = maximum;
      int shown = _value = _shownValue = Math.Max(minimum, Math.Min(value, maximum));
      OnWindowThread(delegate {
        _progressBar.Minimum = minimum;
        _progressBar.Maximum = maximum;
        _progressBar.Value = shown;
      });
    }

    public void SetStatus (string status) {
      OnWindowThread(delegate { _statusLabel.Text = status; });
    }

    /// <summary>
    /// Moves the bar on only when it has gained a hundredth of its range, so that thousands of
    /// small steps don't flood the window's thread.
    /// </summary>
    public void IncrementStatus () {
      int value = Math.Min(++_value, _maximum);
      if (value > _shownValue && (value == _maximum || (value - _shownValue) * 100 >= _maximum - _minimum)) {
        _shownValue = value;
        OnWindowThread(delegate { _progressBar.Value = value; });
      }
    }

    /// <summary>
    /// Runs the action on the window's thread, queued in order behind the earlier ones, or at
    /// once when the panel has no window yet.
    /// </summary>
    void OnWindowThread (MethodInvoker action) {
      if (IsHandleCreated) {
        BeginInvoke(action);
      }
      else {
        action();
      }
    }
  }
}
