using System;

namespace LANRORIA.Logger.Logging
{
	/// <summary>
	/// A log level. A logger writes an event when the event's priority is at least the priority
	/// of the logger's level; All has the lowest priority, so it lets every event through.
	/// </summary>
	public sealed class Level
	{
		public static readonly Level All = new Level(0, 0, "All");
		public static readonly Level Debug = new Level(1, 10, "Debug");
		public static readonly Level Verbose = new Level(2, 20, "Verbose");
		public static readonly Level Info = new Level(3, 30, "Info");
		public static readonly Level Warning = new Level(4, 40, "Warning");
		public static readonly Level Exception = new Level(5, 50, "Exception");

		private static readonly Level[] levels = new Level[] { All, Debug, Verbose, Info, Warning, Exception };

		private readonly int id;
		private readonly int priority;
		private readonly string name;
		private readonly string nameLowerCase;
		private readonly string idString;
		private readonly string priorityString;

		private Level(int _id, int _priority, string _name)
		{
			this.id = _id;
			this.priority = _priority;
			this.name = _name;
			this.nameLowerCase = _name.ToLowerInvariant();
			this.idString = _id.ToString();
			this.priorityString = _priority.ToString();
		}

		public int ID
		{
			get { return this.id; }
		}

		public int Priority
		{
			get { return this.priority; }
		}

		public string Name
		{
			get { return this.name; }
		}

		public string NameLowerCase
		{
			get { return this.nameLowerCase; }
		}

		public string IDString
		{
			get { return this.idString; }
		}

		public string PriorityString
		{
			get { return this.priorityString; }
		}

		/// <summary>
		/// Finds a level by its name, ignoring case and surrounding blanks ("warning" gives
		/// Warning). An unknown name throws an ArgumentException that lists the known names.
		/// </summary>
		public static Level GetLevel(string _name)
		{
			if (_name == null)
			{
				throw new ArgumentNullException();
			}

			string name = _name.Trim();
			foreach (Level level in levels)
			{
				if (string.Equals(level.name, name, StringComparison.OrdinalIgnoreCase))
				{
					return level;
				}
			}

			throw new ArgumentException("Unknown log level '" + _name + "' (available values: All, Debug, Verbose, Info, Warning, Exception)");
		}

		public override string ToString()
		{
			return this.name;
		}
	}
}
