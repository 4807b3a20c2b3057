namespace JalviBex.Api;
/// <summary>
/// Progress callback
/// </summary>
/// <param name="sender">Sender</param>
/// <param name="e">Event arguments</param>
public delegate void ScanApiProgressEvent(object sender, ScanApiProgressEventArgs e);
