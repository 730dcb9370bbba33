/*
 * Internal enumeration of seven token kinds; Text is the default value zero.
 */
namespace LANRORIA.Logger.Logging.Common.Pattern
{
	internal enum TokenType
	{
		Text,
		Separator,
		ContextProperty,
		EventProperty,
		Event,
		Message,
		Data
	};
}
