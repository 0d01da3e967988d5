/*
 * Report payload given to SendReport: a JSON object plus its Uuid string.
 */
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Backends
{
    internal class Package
    {
        public JObject Json { get; set; }
        public string Uuid { get; set; }
    }
}
