/*
 * Captures one progression event as an immutable snapshot and serializes it two ways. GetJson
 * builds a JObject with fixed top-level fields, a nested "parameters" object and optional "spent"
 * and "earned" resource maps, while ToString writes the same values as tab-indented text. The
 * timestamp is stamped in milliseconds when the constructor runs. The two resource dictionaries
 * are held by reference, so later edits by the caller reach both outputs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Domain.Entities.Events
{
    internal class ProgressionEventEntity : IEventEntity
    {
		private readonly long timestamp;
		private readonly long sessionId;
		private readonly long level;
		private readonly string name;
		private readonly string source;
		private readonly int? difficulty;
		private readonly bool success;
		private readonly long duration;
		private readonly string code = EventsConstants.PROGRESSION_EVENT;
		private readonly IReadOnlyDictionary<string, long> spent;
		private readonly IReadOnlyDictionary<string, long> earned;

		/// <summary>
		/// The constructor takes sessionId before level, the reverse of PeopleEventEntity, and both
		/// are long, so a swapped call still compiles.
		/// </summary>
		public ProgressionEventEntity(
			long sessionId, 
			long level, 
			string name, 
			string source, 
			int? difficulty, 
			bool success, 
			long duration, 
			IReadOnlyDictionary<string, long> spent,
			IReadOnlyDictionary<string, long> earned
		)
		{
			timestamp = Time.GetTimestampInMilliseconds();
			this.sessionId = sessionId;
			this.level = level;
			this.name = name;
			this.source = source;
			this.difficulty = difficulty;
			this.success = success;
			this.duration = duration;
			this.spent = spent;
			this.earned = earned;
		}

	    public string GetCode()
	    {
		    return code;
	    }

	    public JObject GetJson()
    	{
    		var e = new JObject();
    
    		e.Add("code", code);
    		e.Add("timestamp", timestamp);
    		e.Add("sessionId", sessionId);
    		e.Add("level", level);
    		e.Add("name", name);

    		// The "parameters" object is added even when success is its only member; whether
    		// difficulty, source and duration appear is left to the Add helpers.
    		var parameters = new JObject();
    
    		parameters.AddIfValueNotNull("difficulty", difficulty);
    		parameters.AddIfValueNotNullOrEmpty("source", source);
    		// success is a plain bool, so false is written just like true.
    		parameters.Add("success", success);
    		parameters.AddIfValueNotDefault("duration", duration);
    
    		e.Add("parameters", parameters);

    		// Null and empty maps are treated alike: the "spent" key is left out entirely rather
    		// than set to null or {}.
    		if (spent != null && spent.Count > 0)
    		{
				var jSpent = new JObject();

    			foreach (var resource in spent)
				{
					// Each amount is a long and converts implicitly to a JSON integer, e.g. gold
					// with 50 gives {"gold": 50}.
					jSpent.Add(resource.Key, resource.Value);
				}
					
    			e.Add("spent", jSpent);
    		}

    		if (earned != null && earned.Count > 0)
            {
				var jEarned = new JObject();

                foreach (var resource in earned)
				{
					jEarned.Add(resource.Key, resource.Value);
				}

				e.Add("earned", jEarned);
            }
    
    		return e;
    	}
    
    	public override string ToString()
    	{
    		var sb = new StringBuilder();
    
    		sb.Append("\t code: " + code + "\n");
    		sb.Append($"\t timestamp: {timestamp}\n");
    		sb.Append($"\t sessionId: {sessionId}\n");
    		sb.Append($"\t level: {level}\n");
    		sb.Append("\t name: " + name + "\n");

    		if (spent != null && spent.Count > 0)
			{
				sb.Append("\t spent: \n");
				var sp = spent.Select(x => $"\t\t resource: {x.Key} amount: {x.Value}").ToArray();
				sb.AppendLine(string.Join("\n", sp));
    		}
    
    		if (earned != null && earned.Count > 0)
    		{
    			sb.Append("\t earned: \n");
    			var sp = earned.Select(x => $"\t\t resource: {x.Key} amount: {x.Value}").ToArray();
    			sb.AppendLine(string.Join("\n", sp));
    		}
    
    		// The text order differs from the JSON order, because parameters come last here, after
    		// the resource blocks.
    		sb.Append("\t parameters:\n");
    		sb.Append($"\t\t success: {success}\n");
    		sb.AppendIfNotDefault(duration, $"\t\t duration: {duration}\n");
    		sb.AppendIfNotNull(difficulty, $"\t\t difficulty: {difficulty}\n");
    		sb.AppendIfNotNullOrEmpty(source, "\t\t source: " + source + "\n");
    
    		return sb.ToString().RemoveNewLineSymbolFromEnd();
    	}
    }
}
