namespace LANRORIA.Logger.Logging.Common
{
	using System;

	/// <summary>
	/// Shared lookup tables of zero-padded number strings and English month and weekday names,
	/// built once in the static constructor.
	/// </summary>
	internal sealed class Constants
	{
		 private Constants()
        {
        }

        internal static string[] DateStrings
        {
        	get {return dateStrings;}
        }

		/// <summary>
		/// Returns the shared array itself, not a copy as the name tables do. A caller writing into
		/// it changes every later lookup.
		/// </summary>
		internal static string[] MillisecondStrings
        {
        	get {return millisecondStrings;}
        }

        internal static string[] YearStrings
        {
        	get {return yearStrings;}
        }

        internal static string[] MonthNames
        {
        	get
        	{
	        	// We have monthNames available as a static
	        	// member field, but in order to allow users
	        	// to modify the returned table, we'll return
	        	// a copy instead of the original table.
	            string[] names = monthNames;
	            string[] retVal = new string[names.Length];

	            Array.Copy(names, 0, retVal, 0, retVal.Length);

	            return retVal;
	        }
        }

        internal static string[] MonthShortNames
        {
        	get
        	{
	        	// We have monthShortNames available as a static
	        	// member field, but in order to allow users
	        	// to modify the returned table, we'll return
	        	// a copy instead of the original table.
            	string[] names = monthShortNames;
            	string[] retVal = new string[names.Length];

            	Array.Copy(names, 0, retVal, 0, retVal.Length);

            	return retVal;
        	}
        }

        internal static string[] WeekdayNames
        {
        	get
        	{
	        	// We have weekdayNames available as a static
	        	// member field, but in order to allow users
	        	// to modify the returned table, we'll return
	        	// a copy instead of the original table.
            	string[] names = weekdayNames;
            	string[] retVal = new string[names.Length];

            	Array.Copy(names, 0, retVal, 0, retVal.Length);

            	return retVal;
        	}
    	}

        internal static string[] WeekdayShortNames
        {
        	get
        	{
	        	// We have weekdayShortNames available as a static
	        	// member field, but in order to allow users
	        	// to modify the returned table, we'll return
	        	// a copy instead of the original table.
            	string[] names = weekdayShortNames;
            	string[] retVal = new string[names.Length];

            	Array.Copy(names, 0, retVal, 0, retVal.Length);

            	return retVal;
        	}
        }

		/// <summary>
		/// ISO_8601_JULY_TIME_ZONE holds the local offset on a July day and
		/// ISO_8601_JANUARY_TIME_ZONE the offset on a January day. Both are fixed when the
		/// type is first used.
		/// </summary>
		static Constants()
		{
			DateTime dt = new DateTime(2000, 7, 1);
			ISO_8601_JULY_TIME_ZONE = dt.ToString("zzz");

			dt = new DateTime(2000, 1, 1);
			ISO_8601_JANUARY_TIME_ZONE = dt.ToString("zzz");

			VERSION = new Version(1, 1);

	// Convenience arrays used to format numbers.
			dateStrings = new String[61];
			// The index is the millisecond count 0 to 999, padded to three digits: 7 gives "007"
			// and 42 gives "042".
			millisecondStrings = new String[1000];
			// yearStrings is indexed by year, but only 1900 to 2100 are filled; lower indexes stay
			// null.
			yearStrings = new String[2101];

		    // Index 0 is empty so month numbers 1 to 12 index directly. The weekday tables start
		    // at Sunday, matching DayOfWeek.
		    monthNames = new String[] 
		       { "", "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
		    monthShortNames = new String[] 
		       { "", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
		    weekdayNames = new String[] 
		       { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
		    weekdayShortNames = new String[] 
		       { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };

			// we also pre-allocate the milliseconds strings, since they are longer
		    const string zeros = "00";
		  
		    for(int i = 0; i  <10; i++) 
			{
		      millisecondStrings[i] = zeros+i;
		  	}
		  
		    const string zero = "0";
		    for(int i=10; i < 100; i++) 
			{
		      millisecondStrings[i] = zero + i;
		  	}
		  
		    for(int i=100; i < 1000; i++) 
			{
		      millisecondStrings[i] = Convert.ToString(i);
		  	}

			// fill in strings for dates and years that they may be cached.
			for (int i=0; i<10; i++)
				dateStrings[i] = zero+i;
			  
			for (int i=10; i<=60; i++)
				dateStrings[i] = Convert.ToString(i);
			  
			for (int i=1900; i<=2100; i++)
				yearStrings[i] = Convert.ToString(i);
		}

		internal static readonly string ISO_8601_JULY_TIME_ZONE;
		internal static readonly string ISO_8601_JANUARY_TIME_ZONE;

		internal static readonly Version VERSION;

		private static string[] dateStrings;
		private static string[] millisecondStrings;
		private static string[] yearStrings;

        private static string[] monthNames;
        private static string[] monthShortNames;
        private static string[] weekdayNames;
        private static string[] weekdayShortNames;
	}
}
