/*
 * Formats a complete log line: text and separators are copied as written, the data token is
 * rendered through a replaceable DataFormatter, and every other token formats itself against the
 * event. The string overload sizes its builder from a running estimate kept in instance fields
 * that every call updates.
 */
using System;
using System.Text;

namespace LANRORIA.Logger.Logging.Common.Pattern.Patterns
{
    #region FullPattern
    internal class FullPattern : Pattern
    {
        #region Constructors

        /// <summary>
        /// A null formatter is refused here and in the setter, so both Format overloads can call it
        /// without a check.
        /// </summary>
        public FullPattern(string _source, DataFormatter _dataFormatter) : base(_source, true, true, false, true, true)
        {
            if (_dataFormatter == null)
            {
                throw new ArgumentNullException();
            }
            this.dataFormatter = _dataFormatter;
        }

        #endregion

        #region Properties

        public DataFormatter DataFormatter
        {
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                this.dataFormatter = value;
            }
        }

        #endregion

        #region Public Methods

        public override string Format(Event e)
        {
            StringBuilder unified = new StringBuilder(bufferSize);

            for (int i = 0; i < tokens.Length; i++)
            {
                Token token = tokens[i];
                switch (token.Type)
                {
                    case TokenType.Text:
                    case TokenType.Separator:
                        unified.Append(token.Text);
                        break;
                    case TokenType.ContextProperty:
                    case TokenType.EventProperty:
                        unified.Append(token.Format(e));
                        break;
                    case TokenType.Data:
                        unified.Append(dataFormatter.Format(e.Data));
                        break;
                    default:
                        unified.Append(token.Format(e));
                        break;
                }
            }
            sampleCount++;
            // Every fifth call raises bufferSize to this output's length if that is larger; it
            // never shrinks except at the reset. Example: lines of 200 characters lift the
            // starting capacity of 64 to 200 at the fifth call.
            if (sampleCount%SAMPLE_FREQUENCY == 0)
            {
                int requiredBufferSize = unified.Length;
                if (requiredBufferSize > bufferSize)
                {
                    bufferSize = requiredBufferSize;
                }
                // After 1500 calls, itself a multiple of 5, the capacity drops back to 64 and
                // counting restarts, so one unusually long line does not keep the estimate high
                // indefinitely.
                if (sampleCount >= BUFFER_SIZE_RESET_FREQUENCY)
                {
                    bufferSize = DEFAULT_BUFFER_SIZE;
                    sampleCount = 0;
                }
            }
            return unified.ToString();
        }

        /// <summary>
        /// Writes into the caller's builder, so no capacity estimate is used or updated here.
        /// </summary>
        public override void Format(Event e, StringBuilder sb)
        {
            for (int i = 0; i < tokens.Length; i++)
            {
                Token token = tokens[i];
                switch (token.Type)
                {
                    case TokenType.Text:
                    case TokenType.Separator:
                        sb.Append(token.Text);
                        break;
                    case TokenType.ContextProperty:
                    case TokenType.EventProperty:
                        sb.Append(token.Format(e));
                        break;
                    case TokenType.Data:
                        sb.Append(dataFormatter.Format(e.Data));
                        break;
                    default:
                        sb.Append(token.Format(e));
                        break;
                }
            }
        }

        #endregion

        #region Members

        private DataFormatter dataFormatter;
        private int sampleCount = 0;
        private int bufferSize = DEFAULT_BUFFER_SIZE;
        private const int DEFAULT_BUFFER_SIZE = 64;
        private const int SAMPLE_FREQUENCY = 5;
        private const int BUFFER_SIZE_RESET_FREQUENCY = 1500;

        #endregion
    }
    #endregion
}
