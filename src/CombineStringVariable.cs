/*
 * Joins the values of two string variables in order; a null variable adds nothing, and because
 * string concatenation treats null as empty, the result is never null.
 */
using Newtonsoft.Json;
using System;

namespace MatchLogic
{
	[Serializable]
	public class CombineStringVariable : StringVariableTotal
	{
		[JsonProperty]
		public StringVariable stringVariable1;

		[JsonProperty]
		public StringVariable stringVariable2;

		public override string GetValue(MatchEntity selfEntity, StateInformation stateInformation)
		{
			return stringVariable1?.GetValue(selfEntity, stateInformation) + stringVariable2?.GetValue(selfEntity, stateInformation);
		}
	}
}
