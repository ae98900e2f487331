namespace ICSharpCode.SharpZipLib.Tar
{
	/// <summary>
	/// Used in events to signal progress of reads / writes to streams.
	/// </summary>
	public delegate void ProgressMessageHandler(TarArchive archive, TarEntry entry, string message);
}
