/*
 * Wraps literal pattern text as a data token that keeps the text unchanged.
 */
namespace LANRORIA.Logger.Logging.Common.Pattern
{
	internal sealed class DataToken : Token
	{
		private DataToken()
		{
		}

		public DataToken(string _text)
		{
			type = TokenType.Data;
			
			text = _text;
		}
	}
}
