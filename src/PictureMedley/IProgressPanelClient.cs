namespace PictureMedley {
  /// <summary>
  /// Long work that a ProgressPanel runs on a worker thread. The client sets
  /// ProgressPanel.Running to false when it ends.
  /// </summary>
  interface IProgressPanelClient {
    void Start();
    ProgressPanel ProgressPanel { get; set; }
  }
}
