using System;
using System.Text;
using LANRORIA.Logger.Logging.Common;

namespace LANRORIA.Logger.Logging
{
	/// <summary>
	/// Base of the event formatters. Setting Suffix, DataFormatter or Encoding asks the subclass
	/// through its Update hook first; a hook that returns false leaves the old value.
	/// </summary>
	public abstract class EventFormatter
	{
		protected readonly object monitor = new object();
		protected DataFormatter dataFormatter;
		protected string suffix;
		private Encoding encoding = Encoding.UTF8;

		protected EventFormatter()
		{
		}

		/// <summary>
		/// Text written after each event; null for none.
		/// </summary>
		public string Suffix
		{
			get { return this.suffix; }
			set
			{
				lock (this.monitor)
				{
					// The field is set before the hook runs, because PatternEventFormatter rebuilds
					// its tokens from the field.
					string oldSuffix = this.suffix;
					this.suffix = value;
					if (!UpdateSuffix(value))
					{
						this.suffix = oldSuffix;
					}
				}
			}
		}

		public DataFormatter DataFormatter
		{
			get { return this.dataFormatter; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException();
				}

				lock (this.monitor)
				{
					if (UpdateDataFormatter(value))
					{
						this.dataFormatter = value;
					}
				}
			}
		}

		/// <summary>
		/// The encoding of the formatted text where it is written out; UTF-8 unless set.
		/// </summary>
		public Encoding Encoding
		{
			get { return this.encoding; }
			set
			{
				lock (this.monitor)
				{
					if (UpdateEncoding(value))
					{
						this.encoding = value;
					}
				}
			}
		}

		public abstract string Format(Event _event);

		public abstract string GetEventListHeader();

		public abstract string GetEventListFooter();

		/// <summary>
		/// Rebuilds whatever a subclass derives from its settings.
		/// </summary>
		public virtual void Initialize()
		{
		}

		protected virtual bool UpdateSuffix(string _newSuffix)
		{
			return true;
		}

		protected virtual bool UpdateDataFormatter(DataFormatter _newDataFormatter)
		{
			return true;
		}

		protected virtual bool UpdateEncoding(Encoding _newEncoding)
		{
			return _newEncoding != null;
		}

		/// <summary>
		/// The same date rule as the {zone} pattern token.
		/// </summary>
		protected static string GetLocalTimeZone(int _month, int _day)
		{
			if (_month < 4 || (_month == 4 && _day <= 2) || (_month == 10 && _day >= 30) || _month > 10)
			{
				return Constants.ISO_8601_JANUARY_TIME_ZONE;
			}
			return Constants.ISO_8601_JULY_TIME_ZONE;
		}
	}
}
