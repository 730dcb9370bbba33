/*
 * Renders one event field for a pattern: a level, ID, category or code string, a piece of the
 * event timestamp, a month or weekday name, or a zone string chosen by calendar date. The
 * constructor fixes the property, the widths, the alignment and the case, and both Format
 * overloads then switch on the property. Text fields go through one shared tail that pads to the
 * minimum width, cuts to the maximum and changes case. Timestamp pieces and the zone string return
 * straight from their case and skip that tail. Timestamp parts come from static tables indexed by
 * the part's own value rather than from number formatting.
 */
namespace LANRORIA.Logger.Logging.Common.Pattern
{
	using System;
	using System.Text;

	internal sealed class EventPropertyToken : Token
	{
		private const char COLON_CHAR = ':';
		private const char HYPHEN_CHAR = '-';
		private const char PERIOD_CHAR = '.';
		private const char SPACE_CHAR = ' ';
		private const string BLANK_STRING = "";
		private const char SPACE = ' ';

		/// <summary>
		/// These lookup tables are read from Constants once, when the type initializes. Each is
		/// indexed directly by a date or time value, so its length must exceed the largest value
		/// looked up. dateStrings is indexed up to 59 by minute and second and up to 53 by week of
		/// year. millisecondStrings is indexed up to 999 by millisecond and up to 366 by day of
		/// year. The month tables are indexed by month 1 to 12, and the weekday tables by DayOfWeek
		/// 0 to 6.
		/// </summary>
		private static string julyTimeZone = Constants.ISO_8601_JULY_TIME_ZONE;
		private static string januaryTimeZone = Constants.ISO_8601_JANUARY_TIME_ZONE;
		private static string[] monthNames = Constants.MonthNames;
		private static string[] monthShortNames = Constants.MonthShortNames;
		private static string[] weekdayNames = Constants.WeekdayNames;
		private static string[] weekdayShortNames = Constants.WeekdayShortNames;
		private static string[] yearStrings = Constants.YearStrings;
		private static string[] dateStrings = Constants.DateStrings;
		private static string[] millisecondStrings = Constants.MillisecondStrings;

		/// <summary>
		/// These are set only by the public constructor and read by both Format overloads; nothing
		/// shown changes them afterwards.
		/// </summary>
		private Alignment alignment;
		private Case __case;
		private int minimumWidth;
		private int maximumWidth;
		private EventPropertyType propertyType;

		/// <summary>
		/// Being private, this leaves every field at its default and can only be called from inside
		/// the class.
		/// </summary>
		private EventPropertyToken()
		{
		}

		public EventPropertyToken(EventPropertyType _propertyType, string _text, int _minimumWidth, int _maximumWidth, Alignment _alignment, Case _case)
		{
			// type and text are not declared here, so they are fields inherited from Token.
			this.type = TokenType.EventProperty;
			this.propertyType = _propertyType;
			this.text = _text;
			// Clamps the widths so that 0 <= minimumWidth <= maximumWidth. Minimum -2 with maximum
			// 0 gives 0 and 0, and minimum 5 with maximum 3 gives 5 and 5. With both at 0, Format
			// cuts any non-empty text field to the empty string.
			this.minimumWidth = Math.Max(_minimumWidth, 0);
			this.maximumWidth = Math.Max(this.minimumWidth, _maximumWidth);
			this.alignment = _alignment;
			this.__case = _case;
		}

		public EventPropertyType PropertyType
		{
			get
			{
				return this.propertyType;
			}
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

		/// <summary>
		/// Timestamp parts, Weekday and TimeZone return from inside the switch. Only the text
		/// fields fall through to the width and case handling at the end.
		/// </summary>
		public override string Format(Event e)
		{
			string text = null;

			switch (this.propertyType)
			{
				case EventPropertyType.LevelID:
					text = e.Level.IDString;
					break;

				case EventPropertyType.LevelName:
					text = e.Level.Name;
					break;

				case EventPropertyType.LevelPriority:
					text = e.Level.PriorityString;
					break;

				case EventPropertyType.ID:
					text = e.ID;
					break;

				case EventPropertyType.Category:
					{
						text = e.Category;
					}
					break;

				case EventPropertyType.Code:
					{
						text = e.Code;
					}
					break;

				// Years below the table length come from yearStrings, and any later year falls
				// back to plain ToString. A year equal to yearStrings.Length is therefore printed
				// by ToString.
				case EventPropertyType.Year:
					int year = e.Timestamp.Year;
					if (year < yearStrings.Length)
					{
						return yearStrings[year];
					}
					else
					{
						return year.ToString();
					}

				// Month, day, hour, minute and second all share dateStrings, indexed by the raw
				// value; for example, July reads dateStrings[7].
				case EventPropertyType.Month:
					return dateStrings[e.Timestamp.Month];

				case EventPropertyType.Day:
					return dateStrings[e.Timestamp.Day];

				case EventPropertyType.Hour:
					return dateStrings[e.Timestamp.Hour];

				case EventPropertyType.Minute:
					return dateStrings[e.Timestamp.Minute];

				case EventPropertyType.Second:
					return dateStrings[e.Timestamp.Second];

				case EventPropertyType.Millisecond:
					return millisecondStrings[e.Timestamp.Millisecond];

				// Builds year-month-day with '-' separators, using the same year fallback as the
				// Year case.
				case EventPropertyType.Date:
					StringBuilder sd = new StringBuilder(10);

					int yearDate = e.Timestamp.Year;
					if (yearDate < yearStrings.Length)
					{
						sd.Append(yearStrings[yearDate]).Append('-');
					}
					else
					{
						sd.Append(yearDate.ToString()).Append('-');
					}

					sd.Append(dateStrings[e.Timestamp.Month]).Append('-');
					sd.Append(dateStrings[e.Timestamp.Day]);

					return sd.ToString();

				// Builds hour:minute:second.millisecond from the same tables used by the
				// single-part cases.
				case EventPropertyType.Time:
					StringBuilder st = new StringBuilder(12);
					st.Append(dateStrings[e.Timestamp.Hour]).Append(':');
					st.Append(dateStrings[e.Timestamp.Minute]).Append(':');
					st.Append(dateStrings[e.Timestamp.Second]).Append('.');
					st.Append(millisecondStrings[e.Timestamp.Millisecond]);
					return st.ToString();

				// Joins the Date and Time layouts with a single space between them, again with the
				// year fallback.
				case EventPropertyType.Timestamp:
					StringBuilder timestamp = new StringBuilder(23);

					int yearTimestamp = e.Timestamp.Year;
					if (yearTimestamp < yearStrings.Length)
					{
						timestamp.Append(yearStrings[yearTimestamp]).Append('-');
					}
					else
					{
						timestamp.Append(yearTimestamp.ToString()).Append('-');
					}

					timestamp.Append(dateStrings[e.Timestamp.Month]).Append('-');
					timestamp.Append(dateStrings[e.Timestamp.Day]).Append(' ');
					timestamp.Append(dateStrings[e.Timestamp.Hour]).Append(':');
					timestamp.Append(dateStrings[e.Timestamp.Minute]).Append(':');
					timestamp.Append(dateStrings[e.Timestamp.Second]).Append('.');
					timestamp.Append(millisecondStrings[e.Timestamp.Millisecond]);

					return timestamp.ToString();

				// Picks a zone string by calendar date only: January to March 31, April 1 and 2,
				// and October 30 to December 31 give januaryTimeZone; every other date
				// gives julyTimeZone. Year and hour play no part.
				case EventPropertyType.TimeZone:
					switch (e.Timestamp.Month)
					{
						case 1: //January
						case 2: //February
						case 3: //March
							return januaryTimeZone;

						case 4: //April
							if (e.Timestamp.Day > 2)
							{
								return julyTimeZone;
							}
							else
							{
								return januaryTimeZone;
							}

						case 5: //May
						case 6: //June
						case 7: //July
						case 8: //August
						case 9: //September
							return julyTimeZone;

						case 10: //October
							if (e.Timestamp.Day < 30)
							{
								return julyTimeZone;
							}
							else
							{
								return januaryTimeZone;
							}

						case 11: //November
						case 12: //December
							return januaryTimeZone;

						default:
							return julyTimeZone;
					}

				// Month names are indexed by Month 1 to 12, so these tables need at least 13
				// entries.
				case EventPropertyType.MonthName:
					text = monthNames[e.Timestamp.Month];
					break;

				case EventPropertyType.MonthShortName:
					text = monthShortNames[e.Timestamp.Month];
					break;

				// Returns Monday as 1 through Sunday as 7. The default branch is only taken for a
				// DayOfWeek outside the seven named values, and returns that number plus one.
				case EventPropertyType.Weekday:
					switch (e.Timestamp.DayOfWeek)
					{
						case DayOfWeek.Monday:
							return "1";
						case DayOfWeek.Tuesday:
							return "2";
						case DayOfWeek.Wednesday:
							return "3";
						case DayOfWeek.Thursday:
							return "4";
						case DayOfWeek.Friday:
							return "5";
						case DayOfWeek.Saturday:
							return "6";
						case DayOfWeek.Sunday:
							return "7";
						default:
							int weekday = (int)e.Timestamp.DayOfWeek + 1;
							return weekday.ToString();
					}

				// Weekday names are indexed by DayOfWeek, which runs from Sunday 0 to Saturday 6,
				// unlike the Monday-first number above.
				case EventPropertyType.WeekdayName:
					text = weekdayNames[(int)e.Timestamp.DayOfWeek];
					break;

				case EventPropertyType.WeekdayShortName:
					text = weekdayShortNames[(int)e.Timestamp.DayOfWeek];
					break;

				// Day of year runs from 1 to 366 and reuses millisecondStrings as its table.
				case EventPropertyType.DayOfYear:
					return millisecondStrings[e.Timestamp.DayOfYear];

				// Integer division puts the boundaries at multiples of 7: days 1-6 give 1, days
				// 7-13 give 2, and days 28-31 give 5.
				case EventPropertyType.WeekOfMonth:
					int weekOfMonth = (e.Timestamp.Day / 7) + 1;
					return weekOfMonth.ToString();

				// Uses the same division on the day of year: day 1 gives 1, day 7 gives 2, and day
				// 366 gives 53. The result is looked up in dateStrings.
				case EventPropertyType.WeekOfYear:
					return dateStrings[(e.Timestamp.DayOfYear / 7) + 1];
			}

			// Reached by the text fields, and by any property type no case handles, which leaves
			// text null. A null value becomes minimumWidth spaces rather than throwing.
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
				// Padding and cutting exclude each other: text shorter than the minimum is padded
				// and never cut. Because maximumWidth >= minimumWidth, only text longer than the
				// maximum is cut, and it keeps its leading characters.
				if (text.Length < this.minimumWidth)
				{
					switch (this.alignment)
					{
						case Alignment.Center:
							// Center puts half the spare width, rounded down, on the left and the
							// rest on the right. Width 10 with "abc" gives 3 spaces, then "abc",
							// then 4 spaces.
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

						// Default pads on the right, the same as Left.
						case Alignment.Default:
							text = text.PadRight(this.minimumWidth, SPACE_CHAR);
							break;
					}
				}
				else if (text.Length > this.maximumWidth)
				{
					text = text.Substring(0, this.maximumWidth);
				}
			}

			// Case is changed after padding, so it never alters the width. ToLower and ToUpper use
			// the current culture.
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

		/// <summary>
		/// Appends the same property to sb. Unlike the string overload, Year indexes yearStrings
		/// with no length check.
		/// </summary>
		public override void Format(Event e, StringBuilder sb)
		{
			// Writes straight into sb instead of returning a string. As in the string overload,
			// timestamp parts, Weekday and TimeZone return early and skip the width and case
			// handling.
			string text = null;

			switch (this.propertyType)
			{
				case EventPropertyType.LevelID:
					text = e.Level.IDString;
					break;

				case EventPropertyType.LevelName:
					text = e.Level.Name;
					break;

				case EventPropertyType.LevelPriority:
					text = e.Level.PriorityString;
					break;

				case EventPropertyType.ID:
					text = e.ID;
					break;

				case EventPropertyType.Category:
					{
						text = e.Category;
					}
					break;

				case EventPropertyType.Code:
					{
						text = e.Code;
					}
					break;

				case EventPropertyType.Year:
					sb.Append(EventPropertyToken.yearStrings[e.Timestamp.Year]);
					return;

				case EventPropertyType.Month:
					sb.Append(EventPropertyToken.dateStrings[e.Timestamp.Month]);
					return;

				case EventPropertyType.Day:
					sb.Append(EventPropertyToken.dateStrings[e.Timestamp.Day]);
					return;

				case EventPropertyType.Hour:
					sb.Append(EventPropertyToken.dateStrings[e.Timestamp.Hour]);
					return;

				case EventPropertyType.Minute:
					sb.Append(EventPropertyToken.dateStrings[e.Timestamp.Minute]);
					return;

				case EventPropertyType.Second:
					sb.Append(EventPropertyToken.dateStrings[e.Timestamp.Second]);
					return;

				case EventPropertyType.Millisecond:
					sb.Append(EventPropertyToken.millisecondStrings[e.Timestamp.Millisecond]);
					return;

				case EventPropertyType.Date:
					// Date and Timestamp here also take the year straight from yearStrings, with
					// no ToString fallback.
					sb.Append(EventPropertyToken.yearStrings[e.Timestamp.Year]).Append('-');
					sb.Append(EventPropertyToken.dateStrings[e.Timestamp.Month]).Append('-');
					sb.Append(EventPropertyToken.dateStrings[e.Timestamp.Day]);
					return;

				case EventPropertyType.Time:
					sb.Append(EventPropertyToken.dateStrings[e.Timestamp.Hour]).Append(':');
					sb.Append(EventPropertyToken.dateStrings[e.Timestamp.Minute]).Append(':');
					sb.Append(EventPropertyToken.dateStrings[e.Timestamp.Second]).Append('.');
					sb.Append(EventPropertyToken.millisecondStrings[e.Timestamp.Millisecond]);
					return;

				case EventPropertyType.Timestamp:
					sb.Append(EventPropertyToken.yearStrings[e.Timestamp.Year]).Append('-').Append(EventPropertyToken.dateStrings[e.Timestamp.Month]).Append('-');
					sb.Append(EventPropertyToken.dateStrings[e.Timestamp.Day]).Append(' ').Append(EventPropertyToken.dateStrings[e.Timestamp.Hour]).Append(':');
					sb.Append(EventPropertyToken.dateStrings[e.Timestamp.Minute]).Append(':').Append(EventPropertyToken.dateStrings[e.Timestamp.Second]).Append('.');
					sb.Append(EventPropertyToken.millisecondStrings[e.Timestamp.Millisecond]);
					return;

				// Applies the same date rule as the string overload's TimeZone case, appending the
				// result to sb instead of returning it.
				case EventPropertyType.TimeZone:
					switch (e.Timestamp.Month)
					{
						case 1: //January
						case 2: //February
						case 3: //March
							sb.Append(januaryTimeZone);
							return;

						case 4: //April
							if (e.Timestamp.Day > 2)
							{
								sb.Append(julyTimeZone);
							}
							else
							{
								sb.Append(januaryTimeZone);
							}

							return;

						case 5: //May
						case 6: //June
						case 7: //July
						case 8: //August
						case 9: //September
							sb.Append(julyTimeZone);
							return;

						case 10: //October
							if (e.Timestamp.Day < 30)
							{
								sb.Append(julyTimeZone);
							}
							else
							{
								sb.Append(januaryTimeZone);
							}

							return;

						case 11: //November
						case 12: //December
							sb.Append(januaryTimeZone);
							return;

						default:
							sb.Append(julyTimeZone);
							return;
					}

				case EventPropertyType.MonthName:
					text = EventPropertyToken.monthNames[e.Timestamp.Month];
					break;

				case EventPropertyType.MonthShortName:
					text = EventPropertyToken.monthShortNames[e.Timestamp.Month];
					break;

				// Worked example: Sunday is 0 in DayOfWeek, so (0+6)%7+1 = 7, and Monday is 1, so
				// 7%7+1 = 1.
				case EventPropertyType.Weekday:
					// Monday 1 through Sunday 7, as in the string overload.
					sb.Append(((int)e.Timestamp.DayOfWeek + 6) % 7 + 1);
					return;

				case EventPropertyType.WeekdayName:
					text = EventPropertyToken.weekdayNames[(int)e.Timestamp.DayOfWeek];
					break;

				case EventPropertyType.WeekdayShortName:
					text = EventPropertyToken.weekdayShortNames[(int)e.Timestamp.DayOfWeek];
					break;

				case EventPropertyType.DayOfYear:
					sb.Append(EventPropertyToken.millisecondStrings[e.Timestamp.DayOfYear]);
					return;

				case EventPropertyType.WeekOfMonth:
					// Appends the int itself, so the text matches the string overload's ToString
					// result.
					sb.Append((e.Timestamp.Day / 7) + 1);
					return;

				case EventPropertyType.WeekOfYear:
					sb.Append(EventPropertyToken.dateStrings[(e.Timestamp.DayOfYear / 7) + 1]);
					return;
			}

			// A null text field appends nothing when minimumWidth is 0 and otherwise appends
			// minimumWidth spaces. In both cases it returns before the case step.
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
				int textLength = text.Length;

				if (textLength < this.minimumWidth)
				{
					switch (this.alignment)
					{
						case Alignment.Center:
							int padding = (this.minimumWidth - textLength) / 2;

							if (padding > 0)
							{
								text = text.PadLeft(textLength + padding, SPACE_CHAR);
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
				else if (textLength > this.maximumWidth)
				{
					text = text.Substring(0, this.maximumWidth);
				}
			}

			// Each listed Case value appends exactly once; a Case value outside Lower, Upper and
			// Default appends nothing.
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

		/// <summary>
		/// Applies the same month-and-day rule as the TimeZone cases to the given values. A month
		/// outside 1 to 12 gives julyTimeZone.
		/// </summary>
		private static string GetLocalTimeZone(int month, int day)
		{
			switch (month)
			{
				case 1: //January
				case 2: //February
				case 3: //March
					return januaryTimeZone;

				case 4: //April
					if (day > 2)
					{
						return julyTimeZone;
					}
					else
					{
						return januaryTimeZone;
					}

				case 5: //May
				case 6: //June
				case 7: //July
				case 8: //August
				case 9: //September
					return julyTimeZone;

				case 10: //October
					if (day < 30)
					{
						return julyTimeZone;
					}
					else
					{
						return januaryTimeZone;
					}

				case 11: //November
				case 12: //December
					return januaryTimeZone;

				default:
					return julyTimeZone;
			}
		}
	}
}
