/*
 * Base for pattern tokens: each carries a type and text, and by default formats to its text
 * unchanged, ignoring the event. Subclasses override the Format overloads to render event data,
 * and the settable Text lets patterns rewrite literal text after parsing.
 */
using System;
using System.Text;

namespace LANRORIA.Logger.Logging.Common.Pattern
{
    #region Token
    internal abstract class Token
    {
        protected Token()
        {
        }

        #region Properties

        public TokenType Type
        {
            get { return type; }
        }

        public string Text
        {
            set { text = value; }
            get { return text; }
        }

        #endregion

        #region Public Methods

        public virtual void Format(Event e, StringBuilder sb)
        {
            sb.Append(text);
        }

        public virtual string Format(Event e)
        {
            return text;
        }

        #endregion

        #region Members

        protected string text;
        protected TokenType type;

        #endregion
    }
    #endregion
}
