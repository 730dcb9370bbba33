using System.Text;

namespace LANRORIA.Logger.Logging.Xml
{
	/// <summary>
	/// How the XML formatters write: indentation, the version line, and the case and word
	/// separator of element and attribute names. A name is split into words at blanks, hyphens,
	/// underscores and where a lower-case letter meets an upper-case one; with the defaults
	/// (HeadsDownCamel, no separator) "application name" gives applicationName and "logLevel"
	/// stays logLevel, while Lower with Hyphen gives application-name and log-level.
	/// </summary>
	public sealed class XMLFormatOptions
	{
		private int indentationWidth = 3;
		private bool isIndentationEnabled = true;
		private bool isVersionLineEnabled;
		private Case nameCase = Case.HeadsDownCamel;
		private Separator separator = Separator.None;

		public XMLFormatOptions()
		{
		}

		/// <summary>
		/// Spaces per indentation level.
		/// </summary>
		public int IndentationWidth
		{
			get { return this.indentationWidth; }
			set { this.indentationWidth = value; }
		}

		public bool IsIndentationEnabled
		{
			get { return this.isIndentationEnabled; }
			set { this.isIndentationEnabled = value; }
		}

		/// <summary>
		/// Whether each event starts with the &lt;?xml ...?&gt; line.
		/// </summary>
		public bool IsVersionLineEnabled
		{
			get { return this.isVersionLineEnabled; }
			set { this.isVersionLineEnabled = value; }
		}

		public Case Case
		{
			get { return this.nameCase; }
			set { this.nameCase = value; }
		}

		public Separator Separator
		{
			get { return this.separator; }
			set { this.separator = value; }
		}

		public XMLFormatOptions Copy()
		{
			return (XMLFormatOptions)MemberwiseClone();
		}

		public string GetFormattedElementName(string _name)
		{
			return FormatName(_name);
		}

		public string GetFormattedAttributeName(string _name)
		{
			return FormatName(_name);
		}

		private string FormatName(string _name)
		{
			StringBuilder sb = new StringBuilder(_name.Length);
			string separatorText = this.separator == Separator.Hyphen ? "-" : (this.separator == Separator.Underscore ? "_" : "");
			int wordCount = 0;
			int i = 0;

			while (i < _name.Length)
			{
				if (IsWordSeparator(_name[i]))
				{
					i++;
					continue;
				}

				int start = i++;
				while (i < _name.Length && !IsWordSeparator(_name[i]) && !(char.IsUpper(_name[i]) && char.IsLower(_name[i - 1])))
				{
					i++;
				}

				string word = _name.Substring(start, i - start);
				if (wordCount > 0)
				{
					sb.Append(separatorText);
				}

				switch (this.nameCase)
				{
					case Case.Lower:
						sb.Append(word.ToLowerInvariant());
						break;

					case Case.Upper:
						sb.Append(word.ToUpperInvariant());
						break;

					case Case.HeadsDownCamel:
						if (wordCount == 0)
						{
							sb.Append(word.ToLowerInvariant());
						}
						else
						{
							sb.Append(char.ToUpperInvariant(word[0])).Append(word.Substring(1).ToLowerInvariant());
						}
						break;

					case Case.HeadsUpCamel:
						sb.Append(char.ToUpperInvariant(word[0])).Append(word.Substring(1).ToLowerInvariant());
						break;
				}
				wordCount++;
			}

			return sb.ToString();
		}

		private static bool IsWordSeparator(char _c)
		{
			return _c == ' ' || _c == '-' || _c == '_';
		}
	}
}
