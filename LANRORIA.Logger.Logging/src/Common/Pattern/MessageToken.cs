/*
 * Formats an event's message for a pattern. It pads short messages to a minimum width by
 * alignment, cuts long ones to a maximum width (adding an ellipsis when there is room), then
 * applies the case setting. Both overloads follow the same steps: one returns the string and the
 * other appends it to a StringBuilder.
 */
namespace LANRORIA.Logger.Logging.Common.Pattern
{
	using System;
	using System.Text;
	internal sealed class MessageToken : Token
	{
		private const string BLANK_STRING = "";
		private const string ELLIPSIS = "...";
		private const char SPACE_CHAR = ' ';

		private Alignment alignment;
		private Case __case;
		private int minimumWidth;
		private int maximumWidth;

		private MessageToken()
		{
		}

		public MessageToken(string _text, int _minimumWidth, int _maximumWidth, Alignment _alignment, Case _case)
		{
			this.type = TokenType.Message;
			this.text = _text;
			// Clamps the widths so that 0 <= minimum <= maximum. Minimum -1 with maximum 0 gives 0
			// and 0, so any non-empty message is then cut to nothing. Minimum 8 with maximum 4
			// gives 8 and 8.
			this.minimumWidth = Math.Max(_minimumWidth, 0);
			this.maximumWidth = Math.Max(this.minimumWidth, _maximumWidth);
			this.alignment = _alignment;
			this.__case = _case;
		}

		public Alignment Alignment
		{
			get
			{
				return this.alignment;
			}
		}

		public Case Case
		{
			get
			{
				return this.__case;
			}
		}

		public int MinimumWidth
		{
			get
			{
				return this.minimumWidth;
			}
		}

		public int MaximumWidth
		{
			get
			{
				return this.maximumWidth;
			}
		}

		public override string Format(Event e)
		{
			string text = e.Message;

			// A null message becomes minimumWidth spaces instead of throwing.
			if (text == null)
			{
				if (this.minimumWidth == 0)
				{
					text = "";
				}
				else
				{
					text = "".PadLeft(this.minimumWidth, SPACE_CHAR);
				}
			}
			else
			{
				if (text.Length < this.minimumWidth)
				{
					switch (this.alignment)
					{
						case Alignment.Center:
							// Half the spare width, rounded down, goes on the left: width 8 with
							// "hello" gives 1 space on the left and 2 on the right.
							int padding = (this.minimumWidth - text.Length) / 2;

							if (padding > 0)
							{
								text = text.PadLeft(text.Length + padding, SPACE_CHAR);
							}

							text = text.PadRight(this.minimumWidth, SPACE_CHAR);
							break;

						case Alignment.Left:
							text = text.PadRight(this.minimumWidth, SPACE_CHAR);
							break;

						case Alignment.Right:
							text = text.PadLeft(this.minimumWidth, SPACE_CHAR);
							break;

						case Alignment.Default:
							text = text.PadRight(this.minimumWidth, SPACE_CHAR);
							break;
					}
				}
				else if (text.Length > this.maximumWidth)
				{
					// Above 7, the last three kept characters become "..." so the result stays
					// exactly maximumWidth long; maximum 10 keeps 7 characters plus "...". At 7 or
					// less, the text is simply cut.
					if (this.maximumWidth > 7)
					{
						text = text.Substring(0, this.maximumWidth - 3) + ELLIPSIS;
					}
					else
					{
						text = text.Substring(0, this.maximumWidth);
					}
				}
			}

			// Case is applied after padding and cutting, so the width does not change.
			switch (this.__case)
			{
				case Case.Lower:
					text = text.ToLower();
					break;

				case Case.Upper:
					text = text.ToUpper();
					break;

				case Case.Default:
					break;
			}

			return text;
		}

		public override void Format(Event e, StringBuilder sb)
		{
			string text = e.Message;

			// A null message appends nothing at minimum width 0, otherwise that many spaces, and
			// skips the case step.
			if (text == null)
			{
				if (this.minimumWidth == 0)
				{
					return;
				}
				else
				{
					sb.Append("".PadLeft(this.minimumWidth, SPACE_CHAR));
					return;
				}
			}
			else
			{
				if (text.Length < this.minimumWidth)
				{
					switch (this.alignment)
					{
						case Alignment.Center:
							int padding = (this.minimumWidth - text.Length) / 2;

							if (padding > 0)
							{
								text = text.PadLeft(text.Length + padding, SPACE_CHAR);
							}

							text = text.PadRight(this.minimumWidth, SPACE_CHAR);
							break;

						case Alignment.Left:
							text = text.PadRight(this.minimumWidth, SPACE_CHAR);
							break;

						case Alignment.Right:
							text = text.PadLeft(this.minimumWidth, SPACE_CHAR);
							break;

						case Alignment.Default:
							text = text.PadRight(this.minimumWidth, SPACE_CHAR);
							break;
					}
				}
				else if (text.Length > this.maximumWidth)
				{
					if (this.maximumWidth > 7)
					{
						text = text.Substring(0, this.maximumWidth - 3) + ELLIPSIS;
					}
					else
					{
						text = text.Substring(0, this.maximumWidth);
					}
				}
			}

			// A Case value outside the three listed appends nothing.
			switch (this.__case)
			{
				case Case.Lower:
					sb.Append(text.ToLower());
					break;

				case Case.Upper:
					sb.Append(text.ToUpper());
					break;

				case Case.Default:
					sb.Append(text);
					break;
			}
		}
	}
}
