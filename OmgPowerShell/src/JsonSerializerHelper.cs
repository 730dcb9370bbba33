using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web.Script.Serialization;

public static class JsonSerializerHelper
{
    /// <summary>
    /// Returns object rather than TObj, so callers cast the result. DynamicJsonConverter is
    /// registered on every call.
    /// </summary>
    public static object JsonDeserializeDynamic<TObj>(this string json)
    {
        var jss = new JavaScriptSerializer();
        jss.RegisterConverters(new JavaScriptConverter[] { new DynamicJsonConverter() });

        return jss.Deserialize(json, typeof(TObj));
    }

    /// <summary>
    /// The string is turned back into bytes with the given encoding (UTF-8 when none is given)
    /// before it is read, so that encoding has to be one the JSON reader accepts.
    /// </summary>
    public static TObj JsonDeserialize<TObj>(this string json, Encoding encoding = null)

    {

        using (MemoryStream ms = new MemoryStream((encoding ?? Encoding.UTF8).GetBytes(json)))
        {

            DataContractJsonSerializer dcjs = new DataContractJsonSerializer(typeof(TObj));

            TObj obj = (TObj)dcjs.ReadObject(ms);

            return obj;

        }

    }

    public static string JsonSerialize(this object obj)
    {

        using (MemoryStream ms = new MemoryStream())
        {
            // Uses the runtime type, so a null obj throws before anything is written.
            DataContractJsonSerializer dcjs = new DataContractJsonSerializer(obj.GetType());
            dcjs.WriteObject(ms, obj);
            // Rewind after writing; without this ReadToEnd starts at the end and returns an empty
            // string.
            ms.Position = 0;
            using (StreamReader sr = new StreamReader(ms))
            {
                return sr.ReadToEnd();
            }
        }

    }

}
