/*
 * Internal enumeration of eight context property kinds, numbered zero to seven in declared order.
 */
namespace LANRORIA.Logger.Logging.Common.Pattern
{
	internal enum ContextPropertyType
	{
		ApplicationName,
		SystemName,
		UserName,
		ThreadName,
		ThreadPriority,
		Property,
		ThreadId,
		ProcessId
	};
}
