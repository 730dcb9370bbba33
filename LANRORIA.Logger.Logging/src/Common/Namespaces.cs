// Namespaces that files name in using directives but that hold no types of their own.
// A namespace named ...Common.Exception hides System.Exception inside ...Common.*: code there
// writes System.Exception.

namespace LANRORIA.Logger.Logging.CommonUtility
{
}

namespace LANRORIA.Logger.Logging.Common.Configuration
{
}

namespace LANRORIA.Logger.Logging.Common.Exception
{
}
