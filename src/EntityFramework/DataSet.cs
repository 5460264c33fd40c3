/*
 * Turns a flat JSON object into a list of DataSet entries, one for each top-level property. Each
 * entry holds the property name, a converted value and a CLR type chosen from the JSON token kind.
 * GetDataSets parses the text, picks the type through GetType and converts the token to that type,
 * producing Name, Type and Value triples that can declare and fill properties of a generated
 * class.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace PelvoNia.EntityFramework
{
    public class DataSet
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public Type Type { get; set; }
        /// <summary>
        /// Token kinds not listed here, such as Array, Guid or TimeSpan, fall back to string.
        /// </summary>
        private static Type GetType(JTokenType jTokenType) => jTokenType switch
        {
            JTokenType.Object => typeof(object),
            JTokenType.Bytes => typeof(byte),
            JTokenType.String => typeof(string),
            JTokenType.Boolean => typeof(bool),
            JTokenType.Integer => typeof(int),
            JTokenType.Float => typeof(double),
            JTokenType.Date => typeof(DateTime),
            JTokenType.Null => typeof(object),
            _ => typeof(string)
        };
        public static List<DataSet> GetDataSets(string jsonString)
        {
            var data = new List<DataSet>();
            var objectListFromJson = JsonConvert.DeserializeObject<JObject>(jsonString);
            foreach (JProperty property in objectListFromJson.Properties())
            {
                var firstname = new DataSet();
                // A whole number too big for int is kept as long.
                var json_dataType = property.Value.Type == JTokenType.Integer && (long)property.Value is > int.MaxValue or < int.MinValue ? typeof(long) : GetType(property.Value.Type);
                firstname.Name = property.Name;
                // An array is kept as its JSON text.
                firstname.Value = property.Value.Type == JTokenType.Array ? property.Value.ToString(Formatting.None) : property.Value.ToObject(json_dataType);
                firstname.Type = json_dataType;
                data.Add(firstname);
            }
            return data;
        }

        private static List<string> GetPropertyName(IEnumerable<JProperty> jProperties)
        {
            var names = new List<string>();
            foreach (JProperty jProperty in jProperties)
            {
                names.Add(jProperty.Name);
            }
            return names;
        }
        private static List<string> GetName(string jsonString)
        {

            // Splits on every comma and then every colon, so {"a":1,"b":"x"} yields a and b.
            string[] nameValues = jsonString.TrimStart('{').TrimEnd('}').Split(',', System.StringSplitOptions.RemoveEmptyEntries);
            var names = new List<string>();
            foreach (string value in nameValues)
            {
                string[] nameOnly = value.Split(':', System.StringSplitOptions.RemoveEmptyEntries);
                string name = nameOnly[0].Trim('\"').Trim(' ');
                names.Add(name);
            }
            return names;
        }
    }
}
