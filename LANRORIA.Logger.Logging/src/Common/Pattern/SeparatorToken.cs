/*
 * A Separator-type token holding literal text; FilePathPattern collapses runs of equal separators.
 */
namespace LANRORIA.Logger.Logging.Common.Pattern
{
	#region SeparatorToken
	internal sealed class SeparatorToken : Token
	{
		private SeparatorToken()
		{
		}

		public SeparatorToken(string _text)
		{
			this.type = TokenType.Separator;
			this.text = _text;
		}
	}
	#endregion
}
