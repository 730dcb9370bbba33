namespace LANRORIA.Logger.Logging.Xml
{
	/// <summary>
	/// Case conversion.
	/// </summary>
	public enum Case
	{
		/// <summary>
		/// lowercase
		/// </summary>
		Lower,

		/// <summary>
		/// UPPERCASE
		/// </summary>
		Upper,

		/// <summary>
		/// heads_down_camel
		/// </summary>
		HeadsDownCamel,

		/// <summary>
		/// HeadsUpCamel
		/// </summary>
		HeadsUpCamel
	}
}
