/*
 * Holds a pattern source string and the tokens parsed from it once, at construction. Subclasses
 * supply the two Format overloads that turn an event into text.
 */
namespace LANRORIA.Logger.Logging.Common.Pattern
{
	using System.Text;

	internal abstract class Pattern
	{
		protected string source;
		protected Token[] tokens;

		private Pattern()
		{
		}

		/// <summary>
		/// Turns on every token kind the parser can accept.
		/// </summary>
		protected Pattern(string _source) : this(_source, true, true, true, true, true)
		{
		}

		protected Pattern(string _source, bool _isContextPropertyEnabled, bool _isEventPropertyEnabled, bool _isEventEnabled, bool _isMessageEnabled, bool _isDataEnabled)
		{
			// A null source throws before any parsing, so source is never null after construction.
			if (_source == null)
			{
				throw new System.ArgumentNullException();
			}

			this.source = _source;
			this.tokens = new PatternParser(_isContextPropertyEnabled, _isEventPropertyEnabled, _isEventEnabled, _isMessageEnabled, _isDataEnabled).Parse(this.source);
		}

		/// <summary>
		/// Same as the constructor above, but also passes the separator characters on to the
		/// parser.
		/// </summary>
		protected Pattern(string _source, bool _isContextPropertyEnabled, bool _isEventPropertyEnabled, bool _isEventEnabled, bool _isMessageEnabled, bool _isDataEnabled, char[] _separators)
		{
			if (_source == null)
			{
				throw new System.ArgumentNullException();
			}

			this.source = _source;
			this.tokens = new PatternParser(_isContextPropertyEnabled, _isEventPropertyEnabled, _isEventEnabled, _isMessageEnabled, _isDataEnabled, _separators).Parse(this.source);
		}

		public string Source
		{
			get
			{
				return this.source;
			}
		}

		public Token[] Tokens
		{
			get
			{
				// Returns a fresh copy of the array, so callers cannot replace or reorder the
				// stored tokens. The Token objects themselves are shared, not copied.
				Token[] tokens = new Token[this.tokens.Length];
				System.Array.Copy(this.tokens, 0, tokens, 0, this.tokens.Length);

				return tokens;
			}
		}

		public abstract string Format(Event e);

		public abstract void Format(Event e, StringBuilder sb);
	}
}
