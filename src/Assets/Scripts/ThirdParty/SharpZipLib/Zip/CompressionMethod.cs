namespace ICSharpCode.SharpZipLib.Zip
{
	public enum FileUpdateMode {
		Safe,
		Direct,
	}

	/// <summary>
	/// These values are the compression method codes stored in zip entry headers, so they must not
	/// change.
	/// </summary>
	public enum CompressionMethod
	{
		/// <summary>
		/// The entry is stored (no compression)
		/// </summary>
		Stored = 0,
		/// <summary>
		/// The entry is Deflated
		/// </summary>
		Deflated = 8,
		/// <summary>
		/// Deflate64 or reserved
		/// </summary>
		Deflate64 = 9,
		/// <summary>
		/// The entry was compressed with BZip2
		/// </summary>
		BZip2 = 11,
		/// <summary>
		/// The entry is encrypted using WinZip's AES standard
		/// </summary>
		WinZipAES = 99,
	}
}
