using System.Linq;
using System.Text;

namespace Brariza.Cobp.SDK
{
    public class JsonUtil
    {
        public static void appendField(StringBuilder json, string fieldName, string value, bool hasNext)
        {
            json.Append("\"");
            json.Append(fieldName);
            json.Append("\":\"");
            json.Append(value);
            json.Append("\"");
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
