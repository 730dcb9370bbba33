// Stand-in for System.Web.Script.Serialization (JavaScriptSerializer, JavaScriptConverter) of the
// .NET Framework, which no registry serves for net10.0. Only the members that OmgPowerShell's
// JsonSerializerHelper calls; the parsing is handed on to System.Text.Json.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace System.Web.Script.Serialization
{
	public abstract class JavaScriptConverter
	{
		public abstract IEnumerable<Type> SupportedTypes { get; }

		public abstract object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer);
	}

	public class JavaScriptSerializer
	{
		private readonly List<JavaScriptConverter> m_converters = new List<JavaScriptConverter>();

		public void RegisterConverters(IEnumerable<JavaScriptConverter> converters)
		{
			m_converters.AddRange(converters);
		}

		/// <summary>
		/// Objects become dictionaries, arrays object arrays; an object is handed to the first
		/// registered converter that supports targetType.
		/// </summary>
		public object Deserialize(string input, Type targetType)
		{
			using (JsonDocument document = JsonDocument.Parse(input))
			{
				object value = ToObject(document.RootElement);
				JavaScriptConverter converter = m_converters.FirstOrDefault(c => c.SupportedTypes.Contains(targetType));
				if (converter != null && value is IDictionary<string, object>)
				{
					return converter.Deserialize((IDictionary<string, object>)value, targetType, this);
				}
				return value;
			}
		}

		private static object ToObject(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					return element.EnumerateObject().ToDictionary(p => p.Name, p => ToObject(p.Value));
				case JsonValueKind.Array:
					return element.EnumerateArray().Select(ToObject).ToArray();
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					return element.TryGetInt32(out int i) ? (object)i : element.GetDecimal();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
