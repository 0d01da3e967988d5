/*
 * Reads an experiment's conditions array and flattens each nested condition object into leaf
 * conditions. Each leaf has an event code, a comparison and the path of property names that leads
 * to it. ReadJson takes the event code from each element's code or type string and passes the
 * element to GetConditions. GetConditions recurses into nested objects and adds each level's name
 * to the paths as it unwinds, and ReadJson then reverses the finished paths so they read from
 * outermost to innermost. Writing is not supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaVan.Core.External.Tools.Extensions;
using LansaVan.Core.Internal.Domain.Constants.ABTests;
using LansaVan.Core.Internal.Logs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Backends.Json.ABTests
{
    class ExpirationDateConverter : JsonConverter<ABTestsExperimentConditionJson[]>
    {
        public override ABTestsExperimentConditionJson[] ReadJson(JsonReader reader, Type objectType, ABTestsExperimentConditionJson[] existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var jArray = JArray.Load(reader);
            var conditions = new List<ABTestsExperimentConditionJson>();
            
            for (int i = 0; i < jArray.Count; i++)
            {
                // Elements that are not objects are skipped silently. Objects without a string
                // code or type are logged and skipped.
                var condition = jArray[i] as JObject;
                if (condition == null)
                    continue;

                string code;
                if(condition.ContainsKey("code") && condition["code"].Type == JTokenType.String)
                    code = condition["code"].Value<string>();
                else if (condition.ContainsKey("type") && condition["type"].Type == JTokenType.String)
                    code = condition["type"].Value<string>();
                else
                {
                    Log.Error(this, "[A/B-Test Module] Parsing: Not supported condition object!");
                    continue;
                }
                
                foreach (var cond in GetConditions(code, condition, null))
                {
                    // This drops conditions with an empty path, which are the comparisons placed
                    // directly on a top-level element.
                    if (cond.SearchPath != null && cond.SearchPath.Length != 0)
                    {
                        cond.SearchPath = cond.SearchPath.Reverse().ToArray();
                        conditions.Add(cond);
                    }
                }
            }
            return conditions.ToArray();
        }

        public override void WriteJson(JsonWriter writer, ABTestsExperimentConditionJson[] value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        private ABTestsExperimentConditionJson[] GetConditions(string eventCode, JObject conditionJObject, string parentKey)
        {
            var conditions = new List<ABTestsExperimentConditionJson>();
                        
            // An object that holds only a primitive code becomes one equality condition on code,
            // with path [code]. For example, the element {code: buy} yields event code buy
            // compared equal to buy.
            if (conditionJObject.Count == 1 && conditionJObject.ContainsKey("code") && conditionJObject.TryGetBoxedPrimitiveValue("code", out var code))
            {
                var codeCondition = CreateCondition(eventCode, ABTestsExperimentConditionsKeys.KeyEquals.GetKey(), code);
                codeCondition.SearchPath = new []{"code"};
                conditions.Add(codeCondition);
                return conditions.ToArray();
            }
            
            foreach (var keyValue in conditionJObject.Properties())
            {
                // Skipped at every level unless code is the object's only property, which is
                // handled above.
                if (keyValue.Name == "code" || keyValue.Name == "type")
                    continue;
                
                ABTestsExperimentConditionsKeys key;
                // A recognized condition key becomes a comparison with an empty path. A primitive
                // value is used as it is, an array keeps only its primitive items, and any other
                // value adds nothing.
                if (ABTestsExperimentConditionsKeysExtension.TryParse(keyValue.Name, out key))
                {
                    object primitive;
                    if (keyValue.Value.TryGetBoxedPrimitiveValue(out primitive))
                    {
                        conditions.Add(CreateCondition(eventCode, keyValue.Name, primitive));    
                    }
                    else if (keyValue.Value is JArray jArray)
                    {
                        var values = new List<object>();            
                        foreach (var token in jArray)
                        {
                            if (token.TryGetBoxedPrimitiveValue(out var value))
                            {
                                values.Add(value);
                            }    
                        }

                        conditions.Add(CreateCondition(eventCode, keyValue.Name, values.ToArray()));
                    }
                }
                else
                {
                    // Any other name is a path step. An object is searched with this name as the
                    // parent. A boolean such as vip: true is rewritten as an object holding the
                    // boolean key and searched the same way, which gives one condition with path
                    // [vip].
                    switch (keyValue.Value.Type)
                    {
                        case JTokenType.Object:
                            var nestedJObject = (JObject) keyValue.Value;
                            conditions.AddRange(GetConditions(eventCode, nestedJObject, keyValue.Name));                   
                            break;
                        case JTokenType.Boolean:
                            var booleanConditionJObject = new JObject();
                            booleanConditionJObject.Add(ABTestsExperimentConditionsKeys.KeyBoolean.GetKey(), keyValue.Value.Value<bool>());
                            conditions.AddRange(GetConditions(eventCode, booleanConditionJObject, keyValue.Name));
                            break;
                        default:
                            continue;
                    }            
                }
            }

            // Example, with K a recognized key: {code: buy, item: {price: {K: 10}}} gives one
            // condition. Its path is [price] at the item level and [price, item] on return, and
            // ReadJson reverses it to [item, price].
            if (parentKey != null)
            {
                foreach (var cond in conditions)
                {
                    cond.SearchPath = cond.SearchPath.Add(parentKey);   
                }
            }
            return conditions.ToArray();
        }
        
        private ABTestsExperimentConditionJson CreateCondition(string eventCode, string key, object value)
        {            
            var comparisonJson = new ABTestsComparisonJson { Key = key, Value = value };
            // The type is Backend when the event code parses as an audience key and Local
            // otherwise. Every condition starts unchecked with an empty path.
            var conditionsType = ABTestsExperimentAudienceKeysExtension.TryParse(eventCode, out var audience) ? ABTestsConditionsTypeJson.Backend : ABTestsConditionsTypeJson.Local;
            return new ABTestsExperimentConditionJson {EventCode = eventCode, ConditionsType = conditionsType, Comparison = comparisonJson, IsChecked = false, SearchPath = new string[0]};
        }
    }
}
