using System;

namespace LANRORIA.Logger.Logging
{
	/// <summary>
	/// Formats the values of one type for a DataFormatter. The data formatters quote and escape
	/// the text unless pass-through is requested; XMLDataFormatter writes SupportedTypeDescriptor
	/// as the value's type attribute.
	/// </summary>
	public abstract class TypeFormatter
	{
		private readonly Type supportedType;
		private readonly string supportedTypeDescriptor;
		private readonly bool isPassThroughRequested;

		protected TypeFormatter(Type _supportedType, string _supportedTypeDescriptor, bool _isPassThroughRequested)
		{
			if (_supportedType == null || _supportedTypeDescriptor == null)
			{
				throw new ArgumentNullException();
			}

			this.supportedType = _supportedType;
			this.supportedTypeDescriptor = _supportedTypeDescriptor;
			this.isPassThroughRequested = _isPassThroughRequested;
		}

		public Type SupportedType
		{
			get { return this.supportedType; }
		}

		public string SupportedTypeDescriptor
		{
			get { return this.supportedTypeDescriptor; }
		}

		public bool IsPassThroughRequested
		{
			get { return this.isPassThroughRequested; }
		}

		public abstract string Format(object _data);

		public abstract TypeFormatter Copy();
	}
}
