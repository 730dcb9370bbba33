/*
 * Token tagged TokenType.Event that keeps only its given text.
 */
namespace LANRORIA.Logger.Logging.Common.Pattern
{
	internal sealed class EventToken : Token
	{
		private EventToken()
		{
		}

		public EventToken(string _text)
		{
			this.type = TokenType.Event;
			this.text = _text;
		}
	}
}
