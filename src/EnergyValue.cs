/*
 * A JSON-bound value string paired with a list of conditional variables.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
	[Serializable]
	public class EnergyValue
	{
		[JsonProperty]
		public List<ConditionalVariable> conditions = new List<ConditionalVariable>();
		[JsonProperty]
		public string value = "";
	}
}
