namespace LANRORIA.Logger.Logging
{
	/// <summary>
	/// An exception raised while a logger handled an event: the original exception, the logger
	/// and the event (which may be null).
	/// </summary>
	public class LoggerException : System.Exception
	{
		private readonly System.Exception exception;
		private readonly Logger logger;
		private readonly Event loggedEvent;

		public LoggerException(System.Exception _exception, Logger _logger, Event _event) : base(_exception == null ? null : _exception.Message, _exception)
		{
			this.exception = _exception;
			this.logger = _logger;
			this.loggedEvent = _event;
		}

		public System.Exception Exception
		{
			get { return this.exception; }
		}

		public Logger Logger
		{
			get { return this.logger; }
		}

		public Event Event
		{
			get { return this.loggedEvent; }
		}
	}
}
