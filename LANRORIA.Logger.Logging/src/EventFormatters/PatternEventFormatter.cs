using System;
using System.Text;

using LANRORIA.Logger.Logging.Common;
using LANRORIA.Logger.Logging.Common.Pattern;
using LANRORIA.Logger.Logging.DataFormatters;

namespace LANRORIA.Logger.Logging.EventFormatters
{
    /// <summary>
    /// Formats events according to a token pattern.
    /// </summary>
    public sealed class PatternEventFormatter : EventFormatter
    {
        private int bufferSize = DEFAULT_BUFFER_SIZE;

        #region Constructors

        private PatternEventFormatter() {}
        public PatternEventFormatter(string _pattern)
        {
            if (_pattern == null)
            {
                throw(new ArgumentNullException());
            }

            this.dataFormatter = new FlatDataFormatter();
            this.patternSource = _pattern;
            PatternParser parser = new PatternParser(true, true, false, true, true);
            // The suffix is parsed as part of the pattern, so Format writes it with the tokens.
            this.tokens = parser.Parse(this.patternSource + this.suffix);
        }

        #endregion
        
        #region EventFormatter implementation

        protected override bool UpdateSuffix(string _newSuffix)
        {
            PatternParser parser = new PatternParser(true, true, false, true, true);
            // The tokens are rebuilt from the current suffix field, not from _newSuffix, so this
            // relies on the field being updated before the call.
            tokens = parser.Parse(this.patternSource + this.suffix);
            return(true);
        }

        public override string Format(Event _event)
        {
            // ideally buffer capacity should be such that we don't need any resizing
            // to reach this, we adjust it dynamically to match the longest line
            // For better performance, we "resample" every 5 lines and adjust the buffer size
           StringBuilder sb = new StringBuilder(this.bufferSize);
            Token token;

            // The tokens array is read once, so a concurrent Pattern set swaps in the whole new
            // array for the next call rather than changing this one partway through.
            Token[] tokens = this.tokens;
            for (int index = 0; index < tokens.Length; index++)
            {
                token = tokens[index];

                switch (token.Type)
                {
                    case TokenType.Text:
                    case TokenType.Separator:
                        sb.Append(token.Text);
                        break;

                    case TokenType.ContextProperty:
                    case TokenType.EventProperty:
                        token.Format(_event, sb);
                        break;

                    case TokenType.Data:

                        this.dataFormatter.Format(_event.Data, sb);
                        break;

                    default:

                        sb.Append(token.Format(_event));
                        break;

                }//switch
            }
            
            this.sampleCount++;

            // Every fifth call grows the starting capacity to the current line's length if that
            // line is longer. Capacity therefore tracks the longest sampled line, not the average.
            if (this.sampleCount == SAMPLE_FREQUENCY)
            {
                int len = sb.Length;
                if (len > this.bufferSize)
                {
                    this.bufferSize = len;
                }
                this.sampleCount = 0;
                this.sampleTickCount++;
                // After 1500 samples, which is 7500 calls, the capacity drops back to 64, so one
                // unusually long line does not inflate every later buffer for good.
                if (this.sampleTickCount >= BUFFER_SIZE_RESET_FREQUENCY)
                {
                    // occasionally reset the buffer size back to default;
                    this.bufferSize = DEFAULT_BUFFER_SIZE;
                    this.sampleTickCount = 0;
                }
            }

            return sb.ToString();
            
        }// method Format

        public string Pattern
        {
            get
            {
                return(this.patternSource);
            }
            set
            {
                if (value == null)
                {
                    throw(new ArgumentNullException());
                }

                lock (this.monitor)
                {
                    PatternParser parser = new PatternParser(true, true, false, true, true);
                    Token[] parsedTokens = parser.Parse(value + this.suffix);
                    // The tokens are replaced before the source text, so for a short moment
                    // Pattern can still return the old text while the new tokens are already in
                    // use.
                    this.tokens = parsedTokens;
                    this.patternSource = value;
                }
            }
        }

        #endregion

        #region Exception formatting implementations

        public override string GetEventListHeader()
        {
            // This formatter writes no list wrapper, so both the header and the footer are null.
            return(null);
        }

        public override string GetEventListFooter()
        {
            return(null);
        }
        #endregion

        static string julyTimeZone = Constants.ISO_8601_JULY_TIME_ZONE;
        static string januaryTimeZone = Constants.ISO_8601_JANUARY_TIME_ZONE;
        static string[] monthNames = Constants.MonthNames;
        static string[] monthShortNames = Constants.MonthShortNames;
        static string[] weekdayNames = Constants.WeekdayNames;
        static string[] weekdayShortNames = Constants.WeekdayShortNames;
        static string[] yearStrings = Constants.YearStrings;
        static string[] dateStrings = Constants.DateStrings;
        static string[] millisecondStrings = Constants.MillisecondStrings;

        const char COLON_CHAR = ':';
        const char HYPHEN_CHAR = '-';
        const char PERIOD_CHAR = '.';
        const char SPACE_CHAR = ' ';
        const string BLANK_STRING = "";
        const char SPACE = ' ';

        const int DEFAULT_BUFFER_SIZE = 64;
        const int SAMPLE_FREQUENCY = 5;
        const int BUFFER_SIZE_RESET_FREQUENCY = 1500;

        int sampleCount;
        int sampleTickCount;
        Token[] tokens;
        string patternSource;
    }//class
}// namespace
