/*
 * Builds a string by repeating one string variable's value as many times as a number variable
 * evaluates to, e.g. "ab" with 3 gives "ababab".
 */
using Newtonsoft.Json;
using System;
using System.Text;

namespace MatchLogic
{
	[Serializable]
	public class ForEachStringVariableTotal : StringVariableTotal
	{
		[JsonProperty]
		public NumberVariable numberVariable = new NumberVariable();

		[JsonProperty]
		public StringVariable stringVariable = new StringVariable();

        public override string GetValue(MatchEntity selfEntity, StateInformation stateInformation)
		{
			StringBuilder returnValue = new StringBuilder();
			// A null number variable counts as 0, and a count of 0 or less never runs the loop, so
			// the result is an empty string.
			var number = numberVariable?.GetVariableValue(selfEntity, stateInformation).value ?? 0;
			var stringValue = stringVariable?.GetValue(selfEntity, stateInformation) ?? "";
			for (int i = 0; i < number; i++)
			{
				returnValue.Append(stringValue);
			}
			return returnValue.ToString();
		}
	}
}
