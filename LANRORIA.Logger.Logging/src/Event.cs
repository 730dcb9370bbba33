using System;

namespace LANRORIA.Logger.Logging
{
	/// <summary>
	/// One log event. The timestamp is the local time at which the event was made.
	/// </summary>
	public sealed class Event
	{
		private readonly Level level;
		private readonly string id;
		private readonly string category;
		private readonly string code;
		private readonly string message;
		private readonly DateTime timestamp;
		private readonly Context context;
		private readonly object data;

		/// <summary>
		/// Every argument but the level may be null.
		/// </summary>
		public Event(Level _level, string _id, string _category, string _code, string _message, object _data, Context _context)
		{
			if (_level == null)
			{
				throw new ArgumentNullException();
			}

			this.level = _level;
			this.id = _id;
			this.category = _category;
			this.code = _code;
			this.message = _message;
			this.data = _data;
			this.context = _context;
			this.timestamp = DateTime.Now;
		}

		public Level Level
		{
			get { return this.level; }
		}

		public string ID
		{
			get { return this.id; }
		}

		public string Category
		{
			get { return this.category; }
		}

		public string Code
		{
			get { return this.code; }
		}

		public string Message
		{
			get { return this.message; }
		}

		public DateTime Timestamp
		{
			get { return this.timestamp; }
		}

		/// <summary>
		/// Null when the logger that made the event has context disabled.
		/// </summary>
		public Context Context
		{
			get { return this.context; }
		}

		public object Data
		{
			get { return this.data; }
		}
	}
}
