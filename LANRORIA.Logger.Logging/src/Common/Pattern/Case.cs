/*
 * Letter-case choices for token output; case hints map only Lower and Upper.
 */
namespace LANRORIA.Logger.Logging.Common.Pattern
{
    #region Case
    internal enum Case
    {
		Lower,
		Upper,
		Default
	}
	#endregion
}
