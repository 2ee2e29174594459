/*
 * Tests the progress panel's start and cancel cycle and supplies Run, which the other tests use to
 * run any client until it finishes. Start sets the client's ProgressPanel and Running before it
 * returns. The finished signal comes from the Finished event, so the tests wait on a
 * ManualResetEvent. WaitingClient blocks until the panel aborts its thread, then records the abort
 * and clears Running itself.
 */
using System;
using System.Threading;
using Xunit;

namespace PictureMedley.Tests {
  public class ProgressPanelTests {
    /// <summary>
    /// Starts the client on a new panel, as the window does, and waits until it has finished.
    /// </summary>
    internal static ProgressPanel Run (IProgressPanelClient client) {
      ProgressPanel panel = new ProgressPanel();
      using (ManualResetEvent finished = new ManualResetEvent(false)) {
        // The event may be raised on the worker thread, so the reset event carries the signal back
        // to the test thread.
        panel.Finished += delegate { finished.Set(); };
        panel.Start(client);
        // Two minutes is long enough for a full medley run; a client that hangs fails here.
        Assert.True(finished.WaitOne(TimeSpan.FromMinutes(2)), "the client did not finish");
      }
      Assert.False(panel.Running);
      return panel;
    }

    class WaitingClient : IProgressPanelClient {
      public readonly ManualResetEvent Started = new ManualResetEvent(false);
      public bool Aborted;
      public ProgressPanel ProgressPanel { get; set; }

      public void Start () {
        try {
          ProgressPanel.SetStatus("Waiting...");
          Started.Set();
          // Only an abort from the panel ends this sleep.
          Thread.Sleep(Timeout.Infinite);
        }
        catch (ThreadAbortException) {
          Aborted = true;
        }
        finally {
          // Runs on normal and aborted exits alike, so Running is always cleared.
          ProgressPanel.Running = false;
        }
      }
    }

    [Fact]
    public void CancelAbortsTheWorkAndSaysSo () {
      WaitingClient client = new WaitingClient();
      ProgressPanel panel = new ProgressPanel();
      using (ManualResetEvent finished = new ManualResetEvent(false)) {
        panel.Finished += delegate { finished.Set(); };
        panel.Start(client);
        Assert.True(panel.Running);
        Assert.Same(panel, client.ProgressPanel);
        Assert.True(client.Started.WaitOne(TimeSpan.FromSeconds(30)));

        // Cancel aborts the worker thread and sets Status to "Cancelled".
        panel.Cancel();

        Assert.True(finished.WaitOne(TimeSpan.FromSeconds(30)));
      }
      Assert.True(client.Aborted);
      Assert.False(panel.Running);
      Assert.Equal("Cancelled", panel.Status);
    }
  }
}
