/*
 * Formats one context value of an Event into a fixed-width text field. The constructor normalizes
 * the widths once, and both Format overloads apply the same steps to each event: look up the value
 * by property type, pad it or cut it to the widths, then convert its case. One overload returns
 * the string and the other appends it to a StringBuilder, so any change to these rules has to be
 * made in both.
 */
using System;
using System.Text;

namespace LANRORIA.Logger.Logging.Common.Pattern
{
	/// <summary>
	/// Pattern token that writes one context value, padded to minimumWidth, cut to maximumWidth and
	/// case-converted.
	/// </summary>
	internal sealed class ContextPropertyToken : Token
	{
		private ContextPropertyToken()
		{
		}

		public ContextPropertyToken(ContextPropertyType _propertyType, string _propertyName, string _text, int _minimumWidth, int _maximumWidth, Alignment _alignment, Case _case)
		{
			// type and text are fields of the Token base class, set here alongside this class's
			// own fields.
			type = TokenType.ContextProperty;

			propertyType = _propertyType;
			propertyName = _propertyName;
			text = _text;
			// Widths are normalized: a negative minimum becomes 0, and the maximum is raised to at
			// least the minimum, so (5, 3) gives 5 and 5.
			minimumWidth = Math.Max(_minimumWidth, 0);
			maximumWidth = Math.Max(minimumWidth, _maximumWidth);
			alignment = _alignment;
			__case = _case;
		}

		public ContextPropertyType PropertyType
		{
			get {return propertyType;}
		}

		public string PropertyName
		{
			get {return propertyName;}
		}

		public Alignment Alignment
		{
			get {return alignment;}
		}

		public Case Case
		{
			get {return __case;}
		}

		public int MinimumWidth
		{
			get {return minimumWidth;}
		}

		public int MaximumWidth
		{
			get {return maximumWidth;}
		}

	    /// <summary>
	    /// Never returns null: a missing value still yields "" or a run of blanks.
	    /// </summary>
	    public override string Format(Event _event)
		{
			Context context = _event.Context;
			string output = null;
			// With no context, an unmatched property type or a missing property, the output is
			// just minimumWidth spaces.
			if (context != null)
			{
				switch (propertyType)
				{
					case LANRORIA.Logger.Logging.Common.Pattern.ContextPropertyType.ApplicationName: output = context.ApplicationName; 
						break;

					case LANRORIA.Logger.Logging.Common.Pattern.ContextPropertyType.SystemName: output = context.SystemName; 
						break;

					case LANRORIA.Logger.Logging.Common.Pattern.ContextPropertyType.UserName: output = context.UserName; 
						break;

					case LANRORIA.Logger.Logging.Common.Pattern.ContextPropertyType.ThreadName: output = context.ThreadName; 
						break;

					case LANRORIA.Logger.Logging.Common.Pattern.ContextPropertyType.ThreadId: output = context.ThreadId.ToString(); 
						break;

					case LANRORIA.Logger.Logging.Common.Pattern.ContextPropertyType.ProcessId: output = context.ProcessId.ToString(); 
						break;

					case LANRORIA.Logger.Logging.Common.Pattern.ContextPropertyType.ThreadPriority: output = context.ThreadPriority.ToString(); 
						break;

					case LANRORIA.Logger.Logging.Common.Pattern.ContextPropertyType.Property: 
					{
						// A named property whose value is null leaves output null, so it is
						// treated like a missing value and becomes blank padding.
						object o = context.GetProperty(propertyName);
						if (o != null)
							output = o.ToString(); 
						break;
					}

					default: break;
				}
			}

			if (output == null)
			{
				// The blank field is built directly, so the alignment and truncation steps below
				// are skipped for it.
				if (minimumWidth == 0)
					output = "";
				else
					output = "".PadLeft(minimumWidth, ' ');
			}
			else
			{
				// Padding and truncation exclude each other. Because maximumWidth is never below
				// minimumWidth, a padded value cannot exceed the maximum. With widths 3 and 5,
				// "ab" is padded to "ab " and "abcdefg" is cut to "abcde".
				if (output.Length < minimumWidth)
				{
					switch (alignment)
					{
						case Alignment.Center:
							// Odd padding goes to the right: "ab" in width 7 gets two spaces on
							// the left and three on the right.
							int padding = (minimumWidth-output.Length)/2;
							// When the shortfall is 1, padding is 0 and the single space goes to
							// the right.
							if (padding > 0)
								output = output.PadLeft(output.Length+padding, ' ');

							output = output.PadRight(minimumWidth, ' ');
							break;

						case Alignment.Left:
							output = output.PadRight(minimumWidth, ' ');
							break;

						case Alignment.Right:
							output = output.PadLeft(minimumWidth, ' ');
							break;

						// Default aligns left, like Alignment.Left.
						case Alignment.Default:
							output = output.PadRight(minimumWidth, ' ');
							break;

						// Any other Alignment value leaves a short value unpadded.
						default: 
							break;
					}
				}
				else if(output.Length > maximumWidth)
				{
					// Keeps the leftmost maximumWidth characters; alignment plays no part in
					// truncation.
					output = output.Substring(0, maximumWidth);
				}
			}


			// Case is applied after padding and truncation, using the current culture.
			switch (__case)
			{
				case LANRORIA.Logger.Logging.Common.Pattern.Case.Lower: output = output.ToLower();
					break;

				case LANRORIA.Logger.Logging.Common.Pattern.Case.Upper: output = output.ToUpper();
					break;

				case LANRORIA.Logger.Logging.Common.Pattern.Case.Default:
					break;

				// Any other Case value leaves the text as it is.
				default:
					break;
			}

			return output;
		}

		/// <summary>
		/// Same rules as Format(Event), but appends to sb. With no value and a zero minimumWidth
		/// nothing is appended.
		/// </summary>
		public override void Format(Event _event, StringBuilder sb)
		{
			Context context = _event.Context;
			string output = null;
			if (context != null)
			{
				// This lookup repeats the one in Format(Event) case for case, so the two overloads
				// select the same value.
				switch (propertyType)
				{
					case LANRORIA.Logger.Logging.Common.Pattern.ContextPropertyType.ApplicationName: output = context.ApplicationName; 
						break;

					case LANRORIA.Logger.Logging.Common.Pattern.ContextPropertyType.SystemName: output = context.SystemName; 
						break;

					case LANRORIA.Logger.Logging.Common.Pattern.ContextPropertyType.UserName: output = context.UserName; 
						break;

					case LANRORIA.Logger.Logging.Common.Pattern.ContextPropertyType.ThreadName: output = context.ThreadName; 
						break;

					case LANRORIA.Logger.Logging.Common.Pattern.ContextPropertyType.ThreadId: output = context.ThreadId.ToString(); 
						break;

					case LANRORIA.Logger.Logging.Common.Pattern.ContextPropertyType.ProcessId: output = context.ProcessId.ToString(); 
						break;

					case LANRORIA.Logger.Logging.Common.Pattern.ContextPropertyType.ThreadPriority: output = context.ThreadPriority.ToString(); 
						break;

					case LANRORIA.Logger.Logging.Common.Pattern.ContextPropertyType.Property: 
					{
						object o = context.GetProperty(propertyName);
						if (o != null)
							output = o.ToString(); 
						break;
					}

					default: break;
				}
			}

			if (output == null)
			{
				// This early return skips the case switch, which makes no difference for a run of
				// spaces.
				if (minimumWidth == 0)
					return;
				else
				{
					sb.Append("".PadLeft(minimumWidth, ' '));
					return;
				}
			}
			else
			{
				if (output.Length < minimumWidth)
				{
					switch (alignment)
					{
						case Alignment.Center:
							int padding = (minimumWidth-output.Length)/2;
							if (padding > 0)
								output = output.PadLeft(output.Length+padding, ' ');

							output = output.PadRight(minimumWidth, ' ');
							break;

						case Alignment.Left:
							output = output.PadRight(minimumWidth, ' ');
							break;

						case Alignment.Right:
							output = output.PadLeft(minimumWidth, ' ');
							break;

						case Alignment.Default:
							output = output.PadRight(minimumWidth, ' ');
							break;

						default: 
							break;
					}
				}
				else if(output.Length > maximumWidth)
				{
					output = output.Substring(0, maximumWidth);
				}
			}


			// Only the three named Case values append anything here; since this switch has no
			// default, any other value appends nothing at all.
			switch (__case)
			{
				case LANRORIA.Logger.Logging.Common.Pattern.Case.Lower: sb.Append(output.ToLower());
					break;

				case LANRORIA.Logger.Logging.Common.Pattern.Case.Upper: sb.Append(output.ToUpper());
					break;

				case LANRORIA.Logger.Logging.Common.Pattern.Case.Default: sb.Append(output);
					break;
			}
		}

		private const string BLANK_STRING = "";
		private const char SPACE = ' ';

		private Alignment alignment;
		private Case __case;
		private int minimumWidth;
		private int maximumWidth;

		private ContextPropertyType propertyType;
		private string propertyName;
	}
}
