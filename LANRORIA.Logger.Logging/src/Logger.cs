using System;
using LANRORIA.Logger.Logging.Loggers;

namespace LANRORIA.Logger.Logging
{
	/// <summary>
	/// Base of the loggers. Log makes an event of the level and message, with the calling thread's
	/// context when IsContextEnabled is set, and hands it to the subclass unless the level's
	/// priority is below that of Level. A failure while writing is thrown as a LoggerException.
	/// </summary>
	public abstract class Logger
	{
		protected readonly object monitor = new object();

		private Level level = Level.All;
		private bool isExceptionAutoFlushEnabled;
		private int autoFlushInterval;
		private bool isContextEnabled;

		protected Logger()
		{
		}

		/// <summary>
		/// A logger that appends to the file that filePathPattern names (e.g. om.{weekday}.log)
		/// the events formatted by formatPattern (e.g. "{timestamp}: {levelname}: {message}").
		/// </summary>
		public static FileLogger CreateFileLogger(string _filePathPattern, string _formatPattern)
		{
			return new FileLogger(_filePathPattern, _formatPattern);
		}

		/// <summary>
		/// The lowest level written; All unless set.
		/// </summary>
		public Level Level
		{
			get { return this.level; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException();
				}
				this.level = value;
			}
		}

		/// <summary>
		/// Whether an event of level Exception is flushed at once.
		/// </summary>
		public bool IsExceptionAutoFlushEnabled
		{
			get { return this.isExceptionAutoFlushEnabled; }
			set { this.isExceptionAutoFlushEnabled = value; }
		}

		/// <summary>
		/// Seconds between automatic flushes while open; 0 or less flushes after every event.
		/// Read when the logger is opened.
		/// </summary>
		public int AutoFlushInterval
		{
			get { return this.autoFlushInterval; }
			set { this.autoFlushInterval = value; }
		}

		/// <summary>
		/// Whether events carry the context of the thread that logs them.
		/// </summary>
		public bool IsContextEnabled
		{
			get { return this.isContextEnabled; }
			set { this.isContextEnabled = value; }
		}

		public abstract void Open();

		public abstract void Close();

		public void Log(Level _level, string _message)
		{
			if (_level == null)
			{
				throw new ArgumentNullException();
			}
			if (_level.Priority < this.level.Priority)
			{
				return;
			}

			Event e = new Event(_level, null, null, null, _message, null, this.isContextEnabled ? new Context() : null);
			lock (this.monitor)
			{
				try
				{
					Write(e);
				}
				catch (Exception ex)
				{
					throw new LoggerException(ex, this, e);
				}
			}
		}

		/// <summary>
		/// Writes one event; called under the monitor lock.
		/// </summary>
		protected abstract void Write(Event _event);
	}
}
