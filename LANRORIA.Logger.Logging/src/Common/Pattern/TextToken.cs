/*
 * A Text-type token holding literal pattern text, such as the runs PatternParser emits between
 * tokens.
 */
namespace LANRORIA.Logger.Logging.Common.Pattern
{
    #region TextToken
    internal sealed class TextToken : Token
    {
        private TextToken()
        {
        }

        public TextToken(string _text)
        {
            this.type = TokenType.Text;
            this.text = _text;
        }
    }
    #endregion
}
