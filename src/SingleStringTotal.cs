/*
 * Returns the wrapped string variable's value, or an empty string when the variable is null or
 * returns null.
 */
using Newtonsoft.Json;
using System;

namespace MatchLogic
{
	[Serializable]
	public class SingleStringTotal : StringVariableTotal
	{
		[JsonProperty]
		public StringVariable stringVariable;

		public override string GetValue(MatchEntity selfEntity, StateInformation stateInformation)
		{
			return stringVariable?.GetValue(selfEntity, stateInformation) ?? "";
		}
	}
}
