/*
 * Builds file and directory paths from a pattern: literal text and separators are kept, context
 * and event property values are filled in, and characters invalid in paths become underscores. The
 * constructor walks the tokens from the end, so everything left of the rightmost path separator
 * counts as the directory, and records whether the directory and the whole path are free of
 * property tokens (static) and whether they hold an ID, millisecond, time or timestamp value
 * (volatile). Literal tokens are escaped once there; the Format overloads then collapse repeated
 * separators and escape each property value, slashes included.
 */
using System;
using System.Text;

namespace LANRORIA.Logger.Logging.Common.Pattern.Patterns
{
    #region FilePathPattern
    internal sealed class FilePathPattern : Pattern
    {
        #region Constructors

        public FilePathPattern(string source) : base(source, true, true, false, false, false)
        {
            // sawPathSeparator turns true once the backward walk has passed a separator, so every
            // token seen after that lies in the directory part. Example: for logs\{yyyy}\app.log,
            // {yyyy} is met after the final backslash, so the directory and the file path are both
            // non-static, but neither is volatile because a year is not in the volatile list.
            bool sawPathSeparator = false;
            isDirectoryPathStatic = true;
            isDirectoryPathVolatile = false;
            isFilePathStatic = true;
            isFilePathVolatile = false;
            Token token;
            for (int i = tokens.Length - 1; i >= 0; i--)
            {
                token = tokens[i];
                switch (token.Type)
                {
                    // Any other token kind left of a separator makes the directory non-static, but
                    // does not touch the file-path flags.
                    default:
                        if (sawPathSeparator)
                        {
                            isDirectoryPathStatic = false;
                        }
                        break;
                    case TokenType.Text:
                        // A slash or backslash anywhere in the text, index 0 included, counts.
                        if (token.Text.IndexOf('\\') >= 0 || token.Text.IndexOf('/') >= 0)
                        {
                            sawPathSeparator = true;
                        }
                        if (i > 0)
                        {
                            // text tokens after the first token must be escaped
                            // the first token may be part of a UNC path
                            token.Text = Escape(token.Text);
                        }
                        break;
                    case TokenType.Separator:
                        if (i > 0)
                        {
                            // separator tokens after the first token must be escaped
                            // the first token may be part of a UNC path
                            token.Text = Escape(token.Text);
                        }
                        sawPathSeparator = true;
                        break;
                    case TokenType.ContextProperty:
                        if (sawPathSeparator)
                        {
                            isDirectoryPathStatic = false;
                        }
                        // A property anywhere, file name included, makes the whole path
                        // non-static.
                        isFilePathStatic = false;
                        break;
                    case TokenType.EventProperty:
                        if (sawPathSeparator)
                        {
                            isDirectoryPathStatic = false;
                        }
                        isFilePathStatic = false;

                        // ID, millisecond, time and timestamp values mark the file path volatile,
                        // and the directory as well when the token sits left of a separator; other
                        // event properties only clear the static flags.
                        switch (((EventPropertyToken) token).PropertyType)
                        {
                                // check if directory is volatile
                            case EventPropertyType.ID:
                            case EventPropertyType.Millisecond:
                            case EventPropertyType.Time:
                            case EventPropertyType.Timestamp:
                                if (sawPathSeparator)
                                {
                                    isDirectoryPathVolatile = true;
                                }
                                isFilePathVolatile = true;
                                break;
                            case EventPropertyType.Date:
                                // date is volatile depending upon the specified date format
                                break;
                        }
                        break;
                }
            }
        }

        #endregion

        #region Properties

        public bool IsDirectoryPathStatic
        {
            get { return isDirectoryPathStatic; }
        }

        public bool IsDirectoryPathVolatile
        {
            get { return isDirectoryPathVolatile; }
        }

        public bool IsFilePathStatic
        {
            get { return isFilePathStatic; }
        }

        public bool IsFilePathVolatile
        {
            get { return isFilePathVolatile; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Writes only text, separator and property tokens; any other token kind is skipped.
        /// Literal text was escaped in the constructor, so only property values need escaping here.
        /// </summary>
        public override string Format(Event e)
        {
            StringBuilder sb = new StringBuilder(80);
            Token token;
            bool sawSeparator = false;
            string lastSeparator = null;
            for (int i = 0; i < tokens.Length; i++)
            {
                token = tokens[i];
                switch (token.Type)
                {
                    case TokenType.Text:
                        sb.Append(token.Text);
                        sawSeparator = false;
                        break;
                    case TokenType.Separator:
                        // A run of equal separators is written once: two backslash tokens in a row
                        // give one backslash, while a backslash followed by a slash writes both
                        // because they differ. A text or property token ends the run even when its
                        // output is empty, so separators on either side of an empty property value
                        // are both kept.
                        if (!sawSeparator)
                        {
                            // don't ignore the first separator in a sequence
                            sb.Append(token.Text);
                            lastSeparator = token.Text;
                            sawSeparator = true;
                        }
                        else
                        {
                            // ignore any subsequent separators in a row
                            if (!token.Text.Equals(lastSeparator))
                            {
                                // if the new separator doesn't match the last one we saw, use it
                                sb.Append(token.Text);
                                lastSeparator = token.Text;
                            }
                        }
                        break;
                    case TokenType.ContextProperty:
                    case TokenType.EventProperty:
                        // EscapeToken also replaces slashes, so a value such as a/b:c becomes
                        // a_b_c and stays within one path segment.
                        sb.Append(EscapeToken(token.Format(e)));
                        sawSeparator = false;
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same steps as Format(Event), appending to the caller's builder; the two overloads must
        /// be kept in step.
        /// </summary>
        public override void Format(Event e, StringBuilder sb)
        {
            Token token;
            bool sawSeparator = false;
            string lastSeparator = null;
            for (int i = 0; i < tokens.Length; i++)
            {
                token = tokens[i];
                switch (token.Type)
                {
                    case TokenType.Text:
                        sb.Append(token.Text);
                        sawSeparator = false;
                        break;
                    case TokenType.Separator:
                        if (!sawSeparator)
                        {
                            // don't ignore the first separator in a sequence
                            sb.Append(token.Text);
                            lastSeparator = token.Text;
                            sawSeparator = true;
                        }
                        else
                        {
                            // ignore any subsequent separators in a row
                            if (!token.Text.Equals(lastSeparator))
                            {
                                // if the new separator doesn't match the last one we saw, use it
                                sb.Append(token.Text);
                                lastSeparator = token.Text;
                            }
                        }
                        break;
                    case TokenType.ContextProperty:
                    case TokenType.EventProperty:
                        sb.Append(EscapeToken(token.Format(e)));
                        sawSeparator = false;
                        break;
                }
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Replaces each character of INVALID_FILE_PATH_CHARS with an underscore but keeps both
        /// slashes, because literal text and separators carry the path structure: a:b?.log becomes
        /// a_b_.log.
        /// </summary>
        private static string Escape(string s)
        {
            for (int i = 0; i < INVALID_FILE_PATH_CHARS.Length; i++)
            {
                if (s.IndexOf(INVALID_FILE_PATH_CHARS[i]) >= 0)
                {
                    s = s.Replace(INVALID_FILE_PATH_CHARS[i], UNDERSCORE_CHAR);
                }
            }
            return s;
        }

        /// <summary>
        /// Like Escape but also turns backslash and slash into underscores, so a property value can
        /// never open a new directory level.
        /// </summary>
        private static string EscapeToken(string s)
        {
            if (s.IndexOf(COLON_CHAR) >= 0)
            {
                s = s.Replace(COLON_CHAR, UNDERSCORE_CHAR);
            }
            if (s.IndexOf(ASTERISK_CHAR) >= 0)
            {
                s = s.Replace(ASTERISK_CHAR, UNDERSCORE_CHAR);
            }
            if (s.IndexOf(QUESTION_MARK_CHAR) >= 0)
            {
                s = s.Replace(QUESTION_MARK_CHAR, UNDERSCORE_CHAR);
            }
            if (s.IndexOf(QUOTE_CHAR) >= 0)
            {
                s = s.Replace(QUOTE_CHAR, UNDERSCORE_CHAR);
            }
            if (s.IndexOf(LESS_THAN_CHAR) >= 0)
            {
                s = s.Replace(LESS_THAN_CHAR, UNDERSCORE_CHAR);
            }
            if (s.IndexOf(GREATER_THAN_CHAR) >= 0)
            {
                s = s.Replace(GREATER_THAN_CHAR, UNDERSCORE_CHAR);
            }
            if (s.IndexOf(PIPE_CHAR) >= 0)
            {
                s = s.Replace(PIPE_CHAR, UNDERSCORE_CHAR);
            }
            if (s.IndexOf(BACKSLASH_CHAR) >= 0)
            {
                s = s.Replace(BACKSLASH_CHAR, UNDERSCORE_CHAR);
            }
            if (s.IndexOf(FORWARD_SLASH_CHAR) >= 0)
            {
                s = s.Replace(FORWARD_SLASH_CHAR, UNDERSCORE_CHAR);
            }

            return s;
        }

        #endregion

        #region Members

        /// <summary>
        /// All four are set only by the constructor. The static flags go false when a property
        /// token appears in that part; the volatile flags go true for an ID, millisecond, time or
        /// timestamp token there.
        /// </summary>
        private bool isDirectoryPathStatic;
        private bool isDirectoryPathVolatile;
        private bool isFilePathStatic;
        private bool isFilePathVolatile;
        /// <summary>
        /// The constructor escapes every literal token except the first, so a leading drive prefix
        /// such as C: keeps its colon.
        /// </summary>
        private const string INVALID_FILE_PATH_CHARS = ":*?\"<>|";
        private const char UNDERSCORE_CHAR = '_';
        private const char COLON_CHAR = ':';
        private const char ASTERISK_CHAR = '*';
        private const char QUESTION_MARK_CHAR = '?';
        private const char QUOTE_CHAR = '"';
        private const char LESS_THAN_CHAR = '<';
        private const char GREATER_THAN_CHAR = '>';
        private const char PIPE_CHAR = '|';
        private const char BACKSLASH_CHAR = '\\';
        private const char FORWARD_SLASH_CHAR = '/';
        private const string BLANK_STRING = "";

        #endregion
    }
    #endregion
}
