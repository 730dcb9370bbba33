using LANRORIA.Logger.Logging.Common.Configuration;
using LANRORIA.Logger.Logging.Common.Exception;

namespace LANRORIA.Logger.Logging.Exceptions
{
    /// <summary>
    /// Handles exceptions raised while logging.
    /// </summary>
    public interface IExceptionHandler
    {
        /// <summary>
        /// Handles the specified exception. 
        /// </summary>
        /// <param name="exception">The exception.</param>
        void Handle(LoggerException exception);

        /// <summary>
        /// Opens this instance.
        /// </summary>
        void Open();

        /// <summary>
        /// Closes this instance.
        /// </summary>
        void Close();
    }
}
