using System;
using System.Windows.Forms;

namespace PictureMedley {
  static class Program {
    /// <summary>
    /// Opens the log, runs the main window and closes the log when the window closes.
    /// </summary>
    [STAThread]
    static void Main () {
      Application.EnableVisualStyles();
      LogFile.Initialize();
      try {
        Application.Run(new MainForm());
      }
      finally {
        LogFile.Release();
      }
    }
  }
}
