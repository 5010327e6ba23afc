/*
 * Wraps Newtonsoft.Json with fixed settings: serializing writes dates as yyyy-MM-dd HH:mm:ss and
 * drops null properties, and deserializing turns any parse failure into the type's default value.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace LibTools
{
    public class JsonNewtonsoft
    {
        #region JSon序列化
        public static string ToJSON(object o)
        {
            // A null object returns null rather than the JSON text "null".
            if (o == null)
            {
                return null;
            }
            JsonSerializerSettings setting = new JsonSerializerSettings();
            IsoDateTimeConverter timeConverter = new IsoDateTimeConverter();
            timeConverter.DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
            setting.Converters.Add(timeConverter);
            setting.NullValueHandling = NullValueHandling.Ignore;
            return JsonConvert.SerializeObject(o, setting);
        }
        #endregion
        #region JSON反序列化
        //JSON反序列化
        public static T FromJSON<T>(string input)
        {
            T o;
            try
            {
                o = JsonConvert.DeserializeObject<T>(input);
            }
            catch (Exception)
            {
           
                o = default(T);
            }            
            return o;

        }
        #endregion
    }
}
