/*
 * Appends "name":value pairs to a JSON object held in a StringBuilder. The caller writes the
 * opening "{" and passes hasNext false on the last pair, which closes the object with "}".
 * appendField quotes and escapes its value, while appendStruct inserts its value raw, so that
 * value must already be valid JSON.
 */
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Brariza.Cobp.SDK
{
    public class JsonUtil
    {
        public static void appendField(StringBuilder json, string fieldName, string value, bool hasNext)
        {
            json.Append("\"");
            // The field name is appended without escaping.
            json.Append(fieldName);
            json.Append("\":");
            // Quoted and escaped, so a quote or backslash in the value stays inside the string.
            json.Append(JsonConvert.ToString(value ?? ""));
            if (hasNext)
            {
                json.Append(",");
            }
            else
            {
                json.Append("}");
            }
        }

        public static void appendStruct(StringBuilder json, string structName, string value,
                                      bool hasNext)
        {
            json.Append("\"");
            json.Append(structName);
            json.Append("\":");
            // The value is inserted as given, with no quoting or escaping.
            json.Append(value);
            if (hasNext)
            {
                json.Append(",");
            }
            else
            {
                json.Append("}");
            }
        } 
    }
}
