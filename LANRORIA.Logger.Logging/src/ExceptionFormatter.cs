using System;
using System.Text;
using LANRORIA.Logger.Logging.Common;

namespace LANRORIA.Logger.Logging
{
	/// <summary>
	/// Base of the exception formatters: a formatted exception is the subclass's header, the
	/// event (when there is one) formatted by the event formatter, then the subclass's footer.
	/// </summary>
	public abstract class ExceptionFormatter
	{
		protected static readonly string[] yearStrings = Constants.YearStrings;
		protected static readonly string[] dateStrings = Constants.DateStrings;
		protected static readonly string[] millisecondStrings = Constants.MillisecondStrings;

		/// <summary>
		/// The local offset when the type was first used, e.g. +01:00.
		/// </summary>
		protected static readonly string TIME_ZONE = DateTime.Now.ToString("zzz");
		protected const string NEW_LINE = "\r\n";

		protected EventFormatter eventFormatter;

		/// <summary>
		/// Does not call Initialize: a subclass sets its own options after this constructor and
		/// calls it then.
		/// </summary>
		protected ExceptionFormatter(EventFormatter _eventFormatter)
		{
			if (_eventFormatter == null)
			{
				throw new ArgumentNullException();
			}

			this.eventFormatter = _eventFormatter;
		}

		public string Format(LoggerException _exception)
		{
			if (_exception == null)
			{
				throw new ArgumentNullException();
			}

			StringBuilder sb = new StringBuilder(512);
			FormatExceptionHeader(_exception, sb);
			if (_exception.Event != null)
			{
				sb.Append(this.eventFormatter.Format(_exception.Event));
			}
			FormatExceptionFooter(_exception, sb);
			return sb.ToString();
		}

		public abstract string GetExceptionListHeader();

		public abstract string GetExceptionListFooter();

		public abstract void Initialize();

		protected abstract void FormatExceptionHeader(LoggerException _exception, StringBuilder _sb);

		protected abstract void FormatExceptionFooter(LoggerException _exception, StringBuilder _sb);
	}
}
