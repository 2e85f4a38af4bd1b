// Stand-in for CollectDataBase of the maker's data-collection library, which can't be had here:
// one record of named values for a table of the data-collection server.
using System.Collections.Generic;
using System.Text.Json;

namespace ZALRELIN.UI.DataCollectUtil
{
    public class CollectDataBase
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public void Append(string key, string value)
        {
            values[key] = value;
        }

        public string ToJson()
        {
            return JsonSerializer.Serialize(values);
        }
    }
}
