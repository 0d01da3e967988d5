/*
 * An event gives its code string and its JSON form as a Newtonsoft JObject.
 */
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Domain.Entities.Events
{
    internal interface IEventEntity
    {
        string GetCode();

        JObject GetJson();
    }
}
