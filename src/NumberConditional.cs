/*
 * Compares two numeric variable totals, or checks the first total against a list of integers,
 * using one of eight comparison operators. A missing total counts as 0. The static NumberCompare
 * holds the comparison itself. EvaluateConditionalVariable wraps it with conditionalResult and
 * with an override for calculations that involved private cards, and it returns both operand
 * values with the result.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace MatchLogic
{
	[System.Serializable]
	public class NumberConditional : ConditionalVariable
	{
		public enum ConditionalType
		{
			NONE,
			LessThan,
			LessThanEqual,
			GreaterThan,
			GreaterThanEqual,
			Equal,
			NotEqual,
			Contained,
			NotContained,
		}

		[JsonProperty]
		public NumberVariableTotal value1 = new NumberVariableTotal();
		[JsonProperty]
		public NumberVariableTotal value2 = new NumberVariableTotal();
		[JsonProperty][DefaultValue(ConditionalType.Equal)] public ConditionalType conditionalType;
		[JsonProperty]
		public List<int> containedValueList = new List<int>();

		public override ConditionalVariableValue EvaluateConditionalVariable( MatchEntity selfEntity, StateInformation stateInformation)
		{
			// A null total becomes a default value of 0, so comparisons still run.
			NumberVariableValue n1 = this.value1?.GetVariableValue(selfEntity, stateInformation) ?? new DefaultVariableValue(0);
			NumberVariableValue n2 = this.value2?.GetVariableValue(selfEntity, stateInformation) ?? new DefaultVariableValue(0);

			bool eval = NumberCompare(this.conditionalType, n1.value, n2.value, this.containedValueList);
			List<NumberVariableValue> values = new List<NumberVariableValue>(){ n1, n2 };

			// During an action outcome with passPrivateConditions set, any operand computed from
			// private cards forces a true result, whatever the comparison or conditionalResult.
			if (stateInformation.isActionOutcome && stateInformation.passPrivateConditions)
			{
				if (n1.calculationInvolvedPrivateCards || n2.calculationInvolvedPrivateCards)
				{
					return new NumberConditionalValue(true, values);
				}
			}

			if (eval && this.conditionalResult == ConditionalResult.TRUE)
			{
				return new NumberConditionalValue(true, values);
			}

			// For example, LessThan with 3 and 5 gives eval true, so TRUE returns true and FALSE
			// returns false.
			return new NumberConditionalValue((!eval &&
			                                   this.conditionalResult == ConditionalResult.FALSE ),
				                      values);
		}
		
		public static bool NumberCompare(ConditionalType type, int val1, int val2, List<int> valueList = null)
		{
			switch (type)
			{
			case ConditionalType.LessThan:
				return (val1 < val2);
			case ConditionalType.LessThanEqual:
				return (val1 <= val2);
			case ConditionalType.GreaterThan:
				return (val1 > val2);
			case ConditionalType.GreaterThanEqual:
				return (val1 >= val2);
			case ConditionalType.Equal:
				return (val1 == val2);
			case ConditionalType.NotEqual:
				return (val1 != val2);
			case ConditionalType.Contained:
				// The list variants ignore val2; a null list makes Contained false and, since null
				// == false is false, makes NotContained false too.
				return valueList?.Contains(val1) == true;
			case ConditionalType.NotContained:
				return valueList?.Contains(val1) == false;
			default:
				// NONE and any unlisted value never match.
				return false;
			}
		}

		public override List<Tuple<string, string>> GetLocParams(string filteredObjectName)
		{
			return new List<Tuple<string, string>>();
		}
    }
}
