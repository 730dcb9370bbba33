/*
 * Internal enumeration of event property kinds, covering level, identity and date and time parts.
 */
using System;

namespace LANRORIA.Logger.Logging.Common.Pattern
{
	internal enum EventPropertyType
	{
		/// <summary>
		/// LevelID is zero, so a default EventPropertyType value equals LevelID.
		/// </summary>
		LevelID,
		LevelName,
		LevelPriority,
		ID,
		Category,
		Code,
		Year,
		Month,
		Day,
		Hour,
		Minute,
		Second,
		Millisecond,
		Date,
		Time,
		Timestamp,
		TimeZone,
		MonthName,
		MonthShortName,
		Weekday,
		WeekdayName,
		WeekdayShortName,
		DayOfYear,
		WeekOfMonth,
		WeekOfYear
	};
}
