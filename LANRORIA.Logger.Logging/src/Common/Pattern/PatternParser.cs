/*
 * Turns a pattern string into an array of tokens: literal text runs plus brace-enclosed tokens
 * such as {msg} or {p(name):10w}. A static constructor builds two shared lookup tables, one from
 * every token name and alternate name to its description and one from hint names and suffixes to
 * hint descriptions. Parse scans for brace pairs and hands each inner text to ParseToken, which
 * splits it into name, argument and hints, looks the name up, and calls ParseFormattingHints to
 * merge hints over per-kind defaults. Per-instance flags decide which token kinds are produced;
 * anything unrecognized or disabled stays in the output as literal text.
 */
using System;
using System.Collections;

namespace LANRORIA.Logger.Logging.Common.Pattern
{
    #region PatternParser
    internal sealed class PatternParser
    {
        #region Constructors

        /// <summary>
        /// Runs once before the first use of the class. Hashtable.Add throws on a duplicate key, so
        /// every token name and alternate name, and every hint name and suffix, must be unique
        /// within its own table or type initialization fails and the parser cannot be used at all.
        /// </summary>
        static PatternParser()
        {
            // Array order has no effect on lookup, which goes through tokenInfoMap. Entries with a
            // null alternate name, such as id, event and data, can only be written by their full
            // name.
            tokenInfoArray = new TokenInfo[]
			{
				new ContextPropertyTokenInfo("applicationname", "an", ContextPropertyType.ApplicationName),
				new ContextPropertyTokenInfo("systemname", "sn", ContextPropertyType.SystemName),
				new ContextPropertyTokenInfo("username", "un", ContextPropertyType.UserName),
				new ContextPropertyTokenInfo("threadname", "tn", ContextPropertyType.ThreadName),
				new ContextPropertyTokenInfo("threadpriority", "tp", ContextPropertyType.ThreadPriority),
				new ContextPropertyTokenInfo("property", "p", ContextPropertyType.Property),
				new ContextPropertyTokenInfo("threadid", "tid", ContextPropertyType.ThreadId),
				new ContextPropertyTokenInfo("processid", "pid", ContextPropertyType.ProcessId),
				new EventPropertyTokenInfo("levelid", "li", EventPropertyType.LevelID),
				new EventPropertyTokenInfo("levelname", "ln", EventPropertyType.LevelName),
				new EventPropertyTokenInfo("levelpriority", "lp", EventPropertyType.LevelPriority),
				new EventPropertyTokenInfo("id", null, EventPropertyType.ID),
				new EventPropertyTokenInfo("category", "cat", EventPropertyType.Category),
				new EventPropertyTokenInfo("code", "cod", EventPropertyType.Code),
				new EventPropertyTokenInfo("year", "yyyy", EventPropertyType.Year),
				new EventPropertyTokenInfo("month", "mm", EventPropertyType.Month),
				new EventPropertyTokenInfo("day", "dd", EventPropertyType.Day),
				new EventPropertyTokenInfo("hour", "h", EventPropertyType.Hour),
				new EventPropertyTokenInfo("minute", "m", EventPropertyType.Minute),
				new EventPropertyTokenInfo("second", "s", EventPropertyType.Second),
				new EventPropertyTokenInfo("millisecond", "ms", EventPropertyType.Millisecond),
				new EventPropertyTokenInfo("date", "dt", EventPropertyType.Date),
				new EventPropertyTokenInfo("time", "tm", EventPropertyType.Time),
				new EventPropertyTokenInfo("timestamp", "ts", EventPropertyType.Timestamp),
				new EventPropertyTokenInfo("zone", "z", EventPropertyType.TimeZone),
				new EventPropertyTokenInfo("monthname", "mn", EventPropertyType.MonthName),
				new EventPropertyTokenInfo("monthshortname", "msn", EventPropertyType.MonthShortName),
				new EventPropertyTokenInfo("weekday", "wd", EventPropertyType.Weekday),
				new EventPropertyTokenInfo("weekdayname", "wdn", EventPropertyType.WeekdayName),
				new EventPropertyTokenInfo("weekdayshortname", "wdsn", EventPropertyType.WeekdayShortName),
				new EventPropertyTokenInfo("dayofyear", "doy", EventPropertyType.DayOfYear),
				new EventPropertyTokenInfo("weekofmonth", "wom", EventPropertyType.WeekOfMonth),
				new EventPropertyTokenInfo("weekofyear", "woy", EventPropertyType.WeekOfYear),
				new EventTokenInfo("event", null),
				new MessageTokenInfo("message", "msg"),
				new DataTokenInfo("data", null)
			};

            // Keys are stored in lower case and ParseToken lower-cases names before looking them
            // up, which makes token and hint names case-insensitive even though Hashtable compares
            // string keys case-sensitively by default.
            tokenInfoMap = new Hashtable(111);
            formattingHintInfoMap = new Hashtable(111);
            TokenInfo tokenInfo;
            FormattingHintInfo baseFormattingHintInfo;
            AlignmentHintInfo alignmentHintInfo;
            CaseHintInfo caseHintInfo;
            for (int i = 0; i < tokenInfoArray.Length; i++)
            {
                tokenInfo = tokenInfoArray[i];
                tokenInfoMap.Add(tokenInfo.Name, tokenInfo);
                // A null alternate name is skipped rather than added, since Hashtable rejects null
                // keys.
                if (tokenInfo.AlternateName != null)
                {
                    tokenInfoMap.Add(tokenInfo.AlternateName, tokenInfo);
                }
            }
            // Each width hint is registered under its full name and a one-letter suffix. Both keys
            // work in name=value form (maxwidth=10, l=10), but only the letter works in the short
            // form where it trails the value (10l), because that form reads just the last
            // character.
            baseFormattingHintInfo = new MaximumWidthHintInfo("maxwidth", "l");
            formattingHintInfoMap.Add(baseFormattingHintInfo.Name, baseFormattingHintInfo);
            formattingHintInfoMap.Add(baseFormattingHintInfo.Suffix, baseFormattingHintInfo);
            baseFormattingHintInfo = new MinimumWidthHintInfo("minwidth", "s");
            formattingHintInfoMap.Add(baseFormattingHintInfo.Name, baseFormattingHintInfo);
            formattingHintInfoMap.Add(baseFormattingHintInfo.Suffix, baseFormattingHintInfo);
            // Width sets the minimum and the maximum to the same value.
            baseFormattingHintInfo = new WidthHintInfo("width", "w");
            formattingHintInfoMap.Add(baseFormattingHintInfo.Name, baseFormattingHintInfo);
            formattingHintInfoMap.Add(baseFormattingHintInfo.Suffix, baseFormattingHintInfo);
            // Alignment and case values live in each hint's own table, apart from the hint keys,
            // so l means left as an alignment value (la) while l as a key means maximum width
            // (10l).
            alignmentHintInfo = new AlignmentHintInfo("align", "a");
            alignmentHintInfo.AddAlignment("c", Alignment.Center);
            alignmentHintInfo.AddAlignment("center", Alignment.Center);
            alignmentHintInfo.AddAlignment("l", Alignment.Left);
            alignmentHintInfo.AddAlignment("left", Alignment.Left);
            alignmentHintInfo.AddAlignment("r", Alignment.Right);
            alignmentHintInfo.AddAlignment("right", Alignment.Right);
            formattingHintInfoMap.Add(alignmentHintInfo.Name, alignmentHintInfo);
            formattingHintInfoMap.Add(alignmentHintInfo.Suffix, alignmentHintInfo);
            // The case key c does not clash with the alignment value c for the same reason: uc is
            // upper case, ca is center alignment.
            caseHintInfo = new CaseHintInfo("case", "c");
            caseHintInfo.AddCase("l", Case.Lower);
            caseHintInfo.AddCase("lower", Case.Lower);
            caseHintInfo.AddCase("u", Case.Upper);
            caseHintInfo.AddCase("upper", Case.Upper);
            formattingHintInfoMap.Add(caseHintInfo.Name, caseHintInfo);
            formattingHintInfoMap.Add(caseHintInfo.Suffix, caseHintInfo);
        }

        /// <summary>
        /// Enables all five token kinds and uses no separators.
        /// </summary>
        public PatternParser() : this(true, true, true, true, true, null)
        {
        }

        public PatternParser(bool _isContextPropertyEnabled, bool _isEventPropertyEnabled, bool _isEventEnabled, bool _isMessageEnabled, bool _isDataEnabled) : this(_isContextPropertyEnabled, _isEventPropertyEnabled, _isEventEnabled, _isMessageEnabled, _isDataEnabled, null)
        {
        }

        /// <summary>
        /// The separator array is copied, so later changes to the caller's array do not reach the
        /// parser; a null or empty array is replaced by the shared empty array.
        /// </summary>
        public PatternParser(bool _isContextPropertyEnabled, bool _isEventPropertyEnabled, bool _isEventEnabled, bool _isMessageEnabled, bool _isDataEnabled, char[] _separators)
        {
            this.isContextPropertyEnabled = _isContextPropertyEnabled;
            this.isEventPropertyEnabled = _isEventPropertyEnabled;
            this.isEventEnabled = _isEventEnabled;
            this.isMessageEnabled = _isMessageEnabled;
            this.isDataEnabled = _isDataEnabled;
            if (_separators == null || _separators.Length == 0)
            {
                this.separators = EMPTY_CHAR_ARRAY;
            }
            else
            {
                this.separators = new char[_separators.Length];
                Array.Copy(_separators, 0, this.separators, 0, this.separators.Length);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The enabled flags are read on each ParseToken call, so changing one affects only tokens
        /// parsed afterwards.
        /// </summary>
        public bool IsContextPropertyEnabled
        {
            set { isContextPropertyEnabled = value; }
            get { return isContextPropertyEnabled; }
        }

        public bool IsEventEnabled
        {
            set { isEventEnabled = value; }
            get { return isEventEnabled; }
        }

        public bool IsEventPropertyEnabled
        {
            set { isEventPropertyEnabled = value; }
            get { return isEventPropertyEnabled; }
        }

        public bool IsDataEnabled
        {
            set { isDataEnabled = value; }
            get { return isDataEnabled; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Splits text into alternating literal and parsed tokens and always returns at least one
        /// token. Null or empty text yields a single empty TextToken, the same static instance on
        /// every call.
        /// </summary>
        public Token[] Parse(string text)
        {
            if (text == null)
            {
                return new Token[] {EMPTY_TEXT_TOKEN};
            }
            // replace plain line feeds with carriage return + line feed
            text = text.Replace(NEW_LINE, NEW_LINE_CHAR).Replace(NEW_LINE_CHAR, NEW_LINE);

            // The length is taken after the line-feed replacement, so it matches the text that is
            // actually scanned. A "\r\n" already in the input stays "\r\n".
            int length = text.Length;
            if (length == 0)
            {
                return new Token[] {EMPTY_TEXT_TOKEN};
            }
            ArrayList tokenList = new ArrayList(50);

            Token parsedToken;
            // fragmentStartIndex is where the literal text not yet emitted begins; tokenStartIndex
            // is the '{' currently being tried.
            int fragmentStartIndex = 0;
            int fragmentEndIndex = 0;
            // Example: for x {foo} {msg}, {foo} is not a known name and is passed over, then {msg}
            // parses, giving the text token "x {foo} " followed by a MessageToken, with no
            // trailing text.
            int tokenStartIndex = text.IndexOf('{', fragmentStartIndex);
            while (tokenStartIndex >= 0)
            {
                parsedToken = null;
                // The first '}' after the '{' closes it, so braces do not nest: in {x{msg} the
                // span x{msg is rejected, the search moves on to the inner '{', and the result is
                // the text {x followed by a MessageToken.
                fragmentEndIndex = text.IndexOf('}', tokenStartIndex);
                // From here on no token can be found, so everything from fragmentStartIndex on
                // becomes trailing literal text below.
                if (fragmentEndIndex < 0)
                {
                    // we found an opening { with no closing }
                    break;
                }
                // try to parse the fragment between curly braces
                parsedToken = ParseToken(text.Substring(tokenStartIndex + 1, fragmentEndIndex - tokenStartIndex - 1));
                // A null result, from an unknown name, bad syntax or a disabled kind, leaves
                // fragmentStartIndex where it was, so the braces and their contents end up inside
                // the next literal text token. Empty braces {} also land here.
                if (parsedToken != null)
                {
                    if (tokenStartIndex > fragmentStartIndex)
                    {
                        // add the plain text token before if it exists
                        tokenList.Add(new TextToken(text.Substring(fragmentStartIndex, tokenStartIndex - fragmentStartIndex)));
                    }
                    // add the parsed token
                    tokenList.Add(parsedToken);
                    // jump ahead fragmentStartIndex to after the parsed token
                    fragmentStartIndex = fragmentEndIndex + 1;
                }
                // seek out the next open curly brace
                if (parsedToken != null)
                {
                    tokenStartIndex = text.IndexOf('{', fragmentEndIndex);
                }
                else if (tokenStartIndex < text.Length - 1)
                {
                    // After a failure the search restarts one character past the failed '{', so a
                    // later '{' inside the same span still gets its own try.
                    tokenStartIndex = text.IndexOf('{', tokenStartIndex + 1);
                }
            }
            // Text after the last parsed token, including unmatched or unrecognized braces,
            // becomes one final literal token.
            if (fragmentStartIndex < length)
            {
                // add any remaining text as a plain text token
                tokenList.Add(new TextToken(text.Substring(fragmentStartIndex, text.Length - fragmentStartIndex)));
            }
            if (tokenList.Count == 0)
            {
                return new Token[] {EMPTY_TEXT_TOKEN};
            }
            Token[] tokens = new Token[tokenList.Count];
            tokenList.CopyTo(tokens);
            return tokens;
        }

        /// <summary>
        /// Parses the inside of one brace pair, shaped as name, name(argument), name:hints or
        /// name(argument):hints, and returns null for anything it cannot turn into a token of an
        /// enabled kind; Parse treats null as literal text.
        /// </summary>
        public Token ParseToken(string text)
        {
            if (text == null || text.Length == 0)
            {
                return null;
            }

            string tokenName = null;
            string tokenArgument = null;
            string tokenFormattingHints = null;

            // The colon is the last one and the parenthesis the first, so hints always follow the
            // final colon and the name ends at the first '('.
            int colonPosition = text.LastIndexOf(':');
            int parenthesisPosition = text.IndexOf('(');
            if (parenthesisPosition < 0)
            {
                // there isn't a parenthesis somewhere in there
                if (colonPosition < 0)
                {
                    tokenName = text;
                }
                else
                {
                    // A leading colon means an empty name.
                    if (colonPosition == 0)
                    {
                        return null;
                    }
                    tokenName = text.Substring(0, colonPosition);
                    // A trailing colon with nothing after it leaves the hints null, so the
                    // defaults apply unchanged.
                    if (colonPosition < text.Length - 1)
                    {
                        tokenFormattingHints = text.Substring(colonPosition + 1, text.Length - (colonPosition + 1));
                    }
                }
            }
            else
            {
                // there is a parenthesis somewhere in there
                if (parenthesisPosition == 0)
                {
                    // A leading '(' means an empty name.
                    return null;
                }
                if (colonPosition < 0)
                {
                    tokenName = text.Substring(0, parenthesisPosition);
                    if (parenthesisPosition < text.Length - 1)
                    {
                        // The argument runs up to the last ')' and needs at least one character
                        // inside: property(user) gives argument user, while p() or a missing ')'
                        // leaves it null.
                        int closeParenthesisPosition = text.LastIndexOf(')');
                        if (closeParenthesisPosition > parenthesisPosition + 1)
                        {
                            tokenArgument = text.Substring(parenthesisPosition + 1, closeParenthesisPosition - parenthesisPosition - 1);
                        }
                    }
                }
                else if (parenthesisPosition < colonPosition)
                {
                    // The name is everything before the '('. A colon in it, as in "a:b(c):d",
                    // makes an unknown name, so the braces stay literal text.
                    tokenName = text.Substring(0, parenthesisPosition);
                    // Because the colon is searched from the end, a colon inside the argument also
                    // lands here: p(a:b) keeps argument a:b and gets hints b), which name no known
                    // hint and are ignored.
                    int closeParenthesisPosition = text.LastIndexOf(')');
                    if (closeParenthesisPosition > parenthesisPosition + 1)
                    {
                        tokenArgument = text.Substring(parenthesisPosition + 1, closeParenthesisPosition - parenthesisPosition - 1);
                    }
                    if (colonPosition < text.Length - 1)
                    {
                        tokenFormattingHints = text.Substring(colonPosition + 1, text.Length - (colonPosition + 1));
                    }
                }
                else
                {
                    if (colonPosition == 0)
                    {
                        return null;
                    }
                    // The colon precedes the '(' here, so the name ends at the colon, the
                    // parenthesised part falls into the hints and no argument is taken.
                    tokenName = text.Substring(0, colonPosition);
                    if (colonPosition < text.Length - 1)
                    {
                        tokenFormattingHints = text.Substring(colonPosition + 1, text.Length - (colonPosition + 1));
                    }
                }
            }

            // Surrounding spaces and letter case in the name are ignored, so { MSG } finds the
            // message token through its alternate name.
            tokenName = tokenName.Trim().ToLower();

            if (!tokenInfoMap.ContainsKey(tokenName))
            {
                // unknown token, so return
                return null;
            }

            TokenInfo ti = (TokenInfo) tokenInfoMap[tokenName];

            // Each branch returns null when its kind is disabled, so those braces stay in the
            // output as literal text.
            switch (ti.TokenType)
            {
                case TokenType.ContextProperty:

                    if (isContextPropertyEnabled)
                    {
                        // Hints start from the kind's defaults and each hint given replaces only
                        // its own field.
                        FormattingHints overrideFormattingHints = ContextPropertyTokenInfo.DefaultFormattingHints;
                        if (tokenFormattingHints != null)
                        {
                            overrideFormattingHints = ParseFormattingHints(tokenFormattingHints, overrideFormattingHints);
                        }
                        ContextPropertyTokenInfo cpti = (ContextPropertyTokenInfo) ti;
                        // Only the property kind, written property or p, uses the argument, and it
                        // requires one: {p} alone yields null. Other context properties ignore any
                        // argument.
                        if (cpti.PropertyType == ContextPropertyType.Property)
                        {
                            if (tokenArgument == null)
                            {
                                return null;
                            }
                            return new ContextPropertyToken(cpti.PropertyType, tokenArgument, "{" + text + "}", overrideFormattingHints.MinimumWidth, overrideFormattingHints.MaximumWidth, overrideFormattingHints.Alignment, overrideFormattingHints.Case);
                        }
                        return new ContextPropertyToken(cpti.PropertyType, null, "{" + text + "}", overrideFormattingHints.MinimumWidth, overrideFormattingHints.MaximumWidth, overrideFormattingHints.Alignment, overrideFormattingHints.Case);
                    }
                    return null;

                case TokenType.EventProperty:

                    if (isEventPropertyEnabled)
                    {
                        FormattingHints overrideFormattingHints = EventPropertyTokenInfo.DefaultFormattingHints;
                        if (tokenFormattingHints != null)
                        {
                            overrideFormattingHints = ParseFormattingHints(tokenFormattingHints, overrideFormattingHints);
                        }
                        EventPropertyTokenInfo epti = (EventPropertyTokenInfo) ti;
                        // Event properties ignore any argument.
                        return new EventPropertyToken(epti.PropertyType, "{" + text + "}", overrideFormattingHints.MinimumWidth, overrideFormattingHints.MaximumWidth, overrideFormattingHints.Alignment, overrideFormattingHints.Case);
                    }
                    return null;

                case TokenType.Event:

                    if (isEventEnabled)
                    {
                        // Event and data tokens take neither argument nor hints; anything after
                        // the name is parsed and then dropped.
                        return new EventToken("{" + text + "}");
                    }
                    return null;

                case TokenType.Message:

                    if (isMessageEnabled)
                    {
                        FormattingHints overrideFormattingHints = MessageTokenInfo.DefaultFormattingHints;
                        if (tokenFormattingHints != null)
                        {
                            overrideFormattingHints = ParseFormattingHints(tokenFormattingHints, overrideFormattingHints);
                        }
                        return new MessageToken("{" + text + "}", overrideFormattingHints.MinimumWidth, overrideFormattingHints.MaximumWidth, overrideFormattingHints.Alignment, overrideFormattingHints.Case);
                    }
                    return null;

                case TokenType.Data:

                    if (isDataEnabled)
                    {
                        return new DataToken("{" + text + "}");
                    }
                    return null;
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Applies a comma- or semicolon-separated list of hints over the defaults from left to
        /// right, so a later hint for the same field wins: w=10;l=20 gives minimum 10 and maximum
        /// 20. Unknown keys, unmapped values and non-numeric widths are skipped without error,
        /// keeping the earlier value.
        /// </summary>
        private static FormattingHints ParseFormattingHints(string text, FormattingHints defaults)
        {
            if (text == null)
            {
                return defaults;
            }

            Alignment resultAlignment = defaults.Alignment;
            Case resultCase = defaults.Case;
            int resultMaximumWidth = defaults.MaximumWidth;
            int resultMinimumWidth = defaults.MinimumWidth;

            string[] toks = text.Split(FORMATTING_HINT_SEPARATORS);
            string fhText;
            string fhConstant;
            string fhValue;
            FormattingHintInfo formattingHintInfo;
            foreach (string tok in toks)
            {
                fhText = tok.Trim();
                fhText = fhText.ToLower();
                // The name=value form needs the '=' after the first character; the value is the
                // part between the first and second '=', so w=5=6 sets width 5.
                if (fhText.IndexOf('=') > 0)
                {
                    string[] nameValuePair = fhText.Split('=');
                    fhConstant = nameValuePair[0].Trim();
                    fhValue = nameValuePair[1].Trim();
                }
                else if (fhText.Length >= 2)
                {
                    fhConstant = fhText.Substring(fhText.Length - 1, 1).Trim();
                    fhValue = fhText.Substring(0, fhText.Length - 1).Trim();
                }
                else
                {
                    // Shorter entries, including the empty ones produced by doubled or trailing
                    // separators, are skipped.
                    continue;
                }
                // The Hashtable indexer returns null for a missing key, which is how unknown hint
                // keys fall through.
                formattingHintInfo = (FormattingHintInfo) formattingHintInfoMap[fhConstant];
                if (formattingHintInfo != null)
                {
                    switch (formattingHintInfo.FormattingHintType)
                    {
                        case FormattingHintInfo.ALIGNMENT:
                            AlignmentHintInfo ahi = (AlignmentHintInfo) formattingHintInfo;
                            if (ahi.HasMapping(fhValue))
                            {
                                resultAlignment = ahi.GetAlignment(fhValue);
                            }
                            break;
                        case FormattingHintInfo.CASE:
                            CaseHintInfo chi = (CaseHintInfo) formattingHintInfo;
                            if (chi.HasMapping(fhValue))
                            {
                                resultCase = chi.GetCase(fhValue);
                            }
                            break;
                        case FormattingHintInfo.MAXIMUM_WIDTH:
                            try
                            {
                                // Any parse failure, such as an empty or non-numeric value, is
                                // swallowed and the earlier width kept; negative numbers parse and
                                // are clamped later by FormattingHints.
                                resultMaximumWidth = int.Parse(fhValue);
                            }
                            catch
                            {
                            }
                            break;
                        case FormattingHintInfo.MINIMUM_WIDTH:
                            try
                            {
                                resultMinimumWidth = int.Parse(fhValue);
                            }
                            catch
                            {
                            }
                            break;
                        case FormattingHintInfo.WIDTH:
                            try
                            {
                                // Width fixes both limits: 12w gives minimum and maximum 12.
                                resultMinimumWidth = resultMaximumWidth = int.Parse(fhValue);
                            }
                            catch
                            {
                            }
                            break;
                    }
                }
            }

            // The constructor clamps the merged widths, so the result always has 0 <= MinimumWidth
            // <= MaximumWidth.
            return new FormattingHints(resultMinimumWidth, resultMaximumWidth, resultAlignment, resultCase);
        }

        #region FormattingHints

        /// <summary>
        /// Immutable bundle of width limits, alignment and case; the shared default instances can
        /// be handed to any number of tokens because no field can change after construction.
        /// </summary>
        private class FormattingHints
        {
            public readonly int MinimumWidth;
            public readonly int MaximumWidth;
            public readonly Alignment Alignment;
            public readonly Case Case;

            private FormattingHints()
            {
            }

            public FormattingHints(int minimumWidth, int maximumWidth, Alignment alignment, Case _case)
            {
                // Example: hints 20s;5l ask for minimum 20 and maximum 5, and the maximum is
                // raised here to 20; a minimum of -3 becomes 0.
                MinimumWidth = Math.Max(minimumWidth, 0);
                MaximumWidth = Math.Max(MinimumWidth, maximumWidth);
                Alignment = alignment;
                Case = _case;
            }
        }

        #endregion

        #region FormattingHintInfo

        /// <summary>
        /// The integer type codes choose the branch in ParseFormattingHints and decide which
        /// subclass the hint is cast to, so each subclass must set its own distinct code.
        /// </summary>
        private abstract class FormattingHintInfo
        {
            public const int ALIGNMENT = 0;
            public const int CASE = 1;
            public const int MAXIMUM_WIDTH = 2;
            public const int MINIMUM_WIDTH = 3;
            public const int WIDTH = 4;
            public int FormattingHintType;
            public string Name;
            public string Suffix;

            protected FormattingHintInfo()
            {
            }
        }

        /// <summary>
        /// Holds the accepted values for the align hint; keys must be lower case because lookups
        /// use lower-cased input, and Add throws on a repeated key.
        /// </summary>
        private sealed class AlignmentHintInfo : FormattingHintInfo
        {
            private Hashtable alignmentMap = new Hashtable(50);

            private AlignmentHintInfo()
            {
            }

            public AlignmentHintInfo(string name, string suffix)
            {
                FormattingHintType = ALIGNMENT;
                Name = name;
                Suffix = suffix;
            }

            public void AddAlignment(string key, Alignment a)
            {
                alignmentMap.Add(key, a);
            }

            public bool HasMapping(string s)
            {
                return alignmentMap.ContainsKey(s);
            }

            public Alignment GetAlignment(string s)
            {
                return (Alignment)alignmentMap[s];
            }
		}

        /// <summary>
        /// Same scheme as AlignmentHintInfo, for the lower and upper case values.
        /// </summary>
        private sealed class CaseHintInfo : FormattingHintInfo
        {
            private Hashtable caseMap = new Hashtable(50);

            private CaseHintInfo()
            {
            }

            public CaseHintInfo(string name, string suffix)
            {
                FormattingHintType = CASE;
                Name = name;
                Suffix = suffix;
            }

            public void AddCase(string key, Case c)
            {
                caseMap.Add(key, c);
            }

            public bool HasMapping(string s)
            {
                return caseMap.ContainsKey(s);
            }

            public Case GetCase(string s)
            {
                return (Case)caseMap[s];
			}
        }

        private sealed class MaximumWidthHintInfo : FormattingHintInfo
        {
            private MaximumWidthHintInfo()
            {
            }

            public MaximumWidthHintInfo(string name, string suffix)
            {
                FormattingHintType = MAXIMUM_WIDTH;
                Name = name;
                Suffix = suffix;
            }
        }

        private sealed class MinimumWidthHintInfo : FormattingHintInfo
        {
            private MinimumWidthHintInfo()
            {
            }

            public MinimumWidthHintInfo(string name, string suffix)
            {
                FormattingHintType = MINIMUM_WIDTH;
                Name = name;
                Suffix = suffix;
            }
        }

        private sealed class WidthHintInfo : FormattingHintInfo
        {
            private WidthHintInfo()
            {
            }

            public WidthHintInfo(string name, string suffix)
            {
                FormattingHintType = WIDTH;
                Name = name;
                Suffix = suffix;
            }
        }

        #endregion

        #region TokenInfo

        /// <summary>
        /// Describes one token name: its full name, an optional alternate name and the kind, which
        /// ParseToken switches on before casting to the matching subclass.
        /// </summary>
        private abstract class TokenInfo
        {
            public string Name;
            public string AlternateName;
            public TokenType TokenType;

            protected TokenInfo()
            {
            }
        }

        private sealed class ContextPropertyTokenInfo : TokenInfo
        {
            public ContextPropertyType PropertyType;

            /// <summary>
            /// No minimum width, Int32.MaxValue as the maximum, left alignment and default case;
            /// event-property and message tokens use the same values in their own instances.
            /// </summary>
            public static readonly FormattingHints DefaultFormattingHints = new FormattingHints(0, Int32.MaxValue, Alignment.Left, Case.Default);

            private ContextPropertyTokenInfo()
            {
            }

            public ContextPropertyTokenInfo(string name, string alternateName, ContextPropertyType propertyType)
            {
                TokenType = TokenType.ContextProperty;
                Name = name;
                AlternateName = alternateName;
                PropertyType = propertyType;
            }
        }

        private sealed class EventPropertyTokenInfo : TokenInfo
        {
            public EventPropertyType PropertyType;

            public static readonly FormattingHints DefaultFormattingHints = new FormattingHints(0, Int32.MaxValue, Alignment.Left, Case.Default);

            private EventPropertyTokenInfo()
            {
            }

            public EventPropertyTokenInfo(string name, string alternateName, EventPropertyType propertyType)
            {
                TokenType = TokenType.EventProperty;
                Name = name;
                AlternateName = alternateName;
                PropertyType = propertyType;
            }
        }

        private sealed class EventTokenInfo : TokenInfo
        {
            private EventTokenInfo()
            {
            }

            public EventTokenInfo(string name, string alternateName)
            {
                TokenType = TokenType.Event;
                Name = name;
                AlternateName = alternateName;
            }
        }

        private sealed class MessageTokenInfo : TokenInfo
        {
            public static readonly FormattingHints DefaultFormattingHints = new FormattingHints(0, Int32.MaxValue, Alignment.Left, Case.Default);

            private MessageTokenInfo()
            {
            }

            public MessageTokenInfo(string name, string alternateName)
            {
                TokenType = TokenType.Message;
                Name = name;
                AlternateName = alternateName;
            }
        }

        private sealed class DataTokenInfo : TokenInfo
        {
            private DataTokenInfo()
            {
            }

            public DataTokenInfo(string name, string alternateName)
            {
                TokenType = TokenType.Data;
                Name = name;
                AlternateName = alternateName;
            }
        }

        #endregion

        #region Members

        /// <summary>
        /// Returned as the only token for null or empty input; one instance is shared by every
        /// parser and every such call.
        /// </summary>
        private static TextToken EMPTY_TEXT_TOKEN = new TextToken("");
        private static char[] EMPTY_CHAR_ARRAY = new char[0];

        // constants
        private const string BLANK_STRING = "";
        private const char COLON_CHAR = ':';
        private const char OPEN_PARENTHESIS_CHAR = '(';
        private const char CLOSE_PARENTHESIS_CHAR = ')';
        private const char OPEN_CURLY_BRACE_CHAR = '{';
        private const char CLOSE_CURLY_BRACE_CHAR = '}';
        private const char EQUALS_SIGN_CHAR = '=';
		/// <summary>
		/// Hint entries may be separated by either ';' or ','.
		/// </summary>
		private static char[] FORMATTING_HINT_SEPARATORS = new char[] { ';', ',' };
		/// <summary>
		/// Parse turns each lone line feed into this carriage return plus line feed pair; a lone
		/// carriage return is left alone.
		/// </summary>
		private static string NEW_LINE = new string(new char[] { '\r', '\n' });
        private static string NEW_LINE_CHAR = "\n";

        // general parser flags
        private bool isContextPropertyEnabled;
        private bool isEventPropertyEnabled;
        private bool isEventEnabled;
        private bool isDataEnabled;
        private bool isMessageEnabled;

        // precalculated stuff
        private char[] separators;
        private static TokenInfo[] tokenInfoArray;
        /// <summary>
        /// Built once by the static constructor and only read afterwards, so all parser instances
        /// share them.
        /// </summary>
        private static Hashtable tokenInfoMap;
        private static Hashtable formattingHintInfoMap;

        #endregion
    }
    #endregion
}
