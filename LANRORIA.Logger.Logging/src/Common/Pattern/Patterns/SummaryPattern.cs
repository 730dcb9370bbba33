/*
 * Formats a summary line from literal text, separators, context and event properties and the
 * message, with each token appending its output straight into one builder. Token kinds outside
 * those five, such as event and data, are skipped by both overloads, which share the same switch
 * and must change together.
 */
using System;
using System.Text;

namespace LANRORIA.Logger.Logging.Common.Pattern.Patterns
{
    #region SummaryPattern
    internal sealed class SummaryPattern : Pattern
    {
        #region Constructors

        public SummaryPattern(string source) : base(source, true, true, false, true, false)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts from an 80-character builder and returns its contents; the other overload writes
        /// into the caller's builder and returns nothing.
        /// </summary>
        public override string Format(Event e)
        {
            StringBuilder sb = new StringBuilder(80);
            for (int i = 0; i < tokens.Length; i++)
            {
                Token token = tokens[i];
                switch (token.Type)
                {
                    case TokenType.Text:
                        sb.Append(token.Text);
                        break;
                    case TokenType.Separator:
                        sb.Append(token.Text);
                        break;
                    case TokenType.ContextProperty:
                        token.Format(e, sb);
                        break;
                    case TokenType.EventProperty:
                        token.Format(e, sb);
                        break;
                    case TokenType.Message:
                        ((MessageToken) token).Format(e, sb);
                        break;
                }
            }
            return sb.ToString();
        }

        public override void Format(Event e, StringBuilder sb)
        {
            for (int i = 0; i < tokens.Length; i++)
            {
                Token token = tokens[i];
                switch (token.Type)
                {
                    case TokenType.Text:
                        sb.Append(token.Text);
                        break;
                    case TokenType.Separator:
                        sb.Append(token.Text);
                        break;
                    case TokenType.ContextProperty:
                        token.Format(e, sb);
                        break;
                    case TokenType.EventProperty:
                        token.Format(e, sb);
                        break;
                    case TokenType.Message:
                        ((MessageToken) token).Format(e, sb);
                        break;
                }
            }
        }

        #endregion

        #region Constants

        private const string BLANK_STRING = "";

        #endregion
    }
    #endregion
}
