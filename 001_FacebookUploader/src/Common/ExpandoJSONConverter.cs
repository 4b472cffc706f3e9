/*
 * Lets JavaScriptSerializer write an ExpandoObject as a JSON object by handing it the object's
 * members as a dictionary. SerializeToJson registers this converter on a fresh serializer for each
 * call. It only serializes, since Deserialize throws.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Web.Script.Serialization;

namespace FacebookUploader.Common
{
    public class ExpandoJSONConverter : JavaScriptConverter
    {
        public override IEnumerable<System.Type> SupportedTypes
        {
            get
            {
                var supportedTypes = new[] { typeof(ExpandoObject) };
                return new ReadOnlyCollection<System.Type>(supportedTypes);
            }
        }

        public override object Deserialize(
          IDictionary<string, object> dictionary,
          System.Type type,
          JavaScriptSerializer serializer)
        {
            // Deserializationは使用しないので省略
            throw new System.NotSupportedException();
        }

        public override IDictionary<string, object> Serialize(
          object obj,
          JavaScriptSerializer serializer)
        {
            // Reads the ExpandoObject through its IDictionary view and copies its name/value pairs
            // into a plain dictionary that the serializer writes as JSON properties. For example,
            // members a=1 and b="x" become {"a":1,"b":"x"}.
            var dict = new Dictionary<string, object>();
            var expandoObject = obj as IDictionary<string, object>;
            foreach (var item in expandoObject)
            {
                dict.Add(item.Key, item.Value);
            }
            return dict;
        }

        public static string SerializeToJson(ExpandoObject obj)
        {
            var serializer = new JavaScriptSerializer();
            var converters = new[] { new ExpandoJSONConverter() };
            serializer.RegisterConverters(converters);
            return serializer.Serialize(obj);
        }
    }
}
