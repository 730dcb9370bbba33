using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Web.Script.Serialization;

/// <summary>
/// Lets JsonDeserializeDynamic return an object whose members are read dynamically: a JSON object
/// becomes a DynamicJsonObject, and nested objects and arrays are wrapped the same way on access.
/// </summary>
public sealed class DynamicJsonConverter : JavaScriptConverter
{
    public override IEnumerable<Type> SupportedTypes
    {
        get { return new[] { typeof(object) }; }
    }

    public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
    {
        return dictionary == null ? null : new DynamicJsonObject(dictionary);
    }

    private sealed class DynamicJsonObject : DynamicObject
    {
        private readonly IDictionary<string, object> _dictionary;

        public DynamicJsonObject(IDictionary<string, object> dictionary)
        {
            _dictionary = dictionary;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // A missing member reads as null rather than failing.
            _dictionary.TryGetValue(binder.Name, out result);
            result = Wrap(result);
            return true;
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return _dictionary.Keys;
        }

        private static object Wrap(object value)
        {
            if (value is IDictionary<string, object> dictionary)
            {
                return new DynamicJsonObject(dictionary);
            }
            if (value is object[] array)
            {
                return Array.ConvertAll(array, Wrap);
            }
            return value;
        }
    }
}
