namespace LANLETRA.HDT.HDTLib.SmartProgressBar
{
    /// <summary>
    /// called when the progress work is cancelled
    /// </summary>
    public delegate void CancelDelegate(ProgressEventArgs e);

    /// <summary>
    /// called for each piece of progress work
    /// </summary>
    public delegate void WorkDelegate(ProgressEventArgs e);
}
