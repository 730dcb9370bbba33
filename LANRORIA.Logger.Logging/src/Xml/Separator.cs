namespace LANRORIA.Logger.Logging.Xml
{
	/// <summary>
	/// Word separators for conversion.
	/// </summary>
	public enum Separator
	{
		/// <summary>
		/// Word separators placed between words when names are converted for XML.
		/// </summary>
		Hyphen,
		None,
		Underscore
	}
}
