/*
 * Stored event for a user: a code string and its JSON body. The body goes through GetJson and
 * SetJson on the json text column.
 */
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Storages.Entries
{
    internal class EventEntry : DbModel
    {
        public long UserId
        {
            get { return GetLong("userId"); }
            set { SetLong("userId", value); }
        }

        public string Code
        {
            get { return GetString("code"); }
            set { SetString("code", value); }
        }

        public JObject Json
        {
            get { return GetJson("json"); }
            set { SetJson("json", value); }
        }
    }
}
