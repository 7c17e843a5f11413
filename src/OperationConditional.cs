/*
 * Tests facts about the action the match operation is currently running. It can check whether a
 * sub-action at an index succeeded, whether that sub-action's type is in a list of types, or a
 * boolean stored earlier under a variable name. Every result except NONE is inverted when
 * conditionalResult is not TRUE. No localization parameters are produced.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
	public class OperationConditional : ConditionalVariable
	{
		public enum ConditionalType
		{
			NONE,
			SubActionSuccessState,
			SubActionType,
			SavedConditionalResult,
		}

		[JsonProperty][DefaultValue(ConditionalType.SubActionType)] public ConditionalType conditionalType;
		[JsonProperty]
		public string variableName = "";
		[JsonProperty]
		public bool useCurrentSubAction = false;
		[JsonProperty]
		public List<SubAction.SubActionType> subActionTypes = new List<SubAction.SubActionType>();
		[JsonProperty]
		public int comparedIndex = 0;

		public override ConditionalVariableValue EvaluateConditionalVariable(MatchEntity selfEntity, StateInformation stateInformation)
		{
			// Writes the current process index into the comparedIndex field, which replaces the
			// configured value on this instance for later evaluations too.
			if (useCurrentSubAction)
			{
				comparedIndex = stateInformation.matchOperation.GetCurrentAction().GetCurrentProcessIndex();
			}

			switch (conditionalType)
			{
				case ConditionalType.NONE:
					// NONE is false regardless of conditionalResult.
					return new ConditionalVariableValue(false);

				case ConditionalType.SubActionSuccessState:
					bool subActionSuccess = stateInformation.matchOperation.GetCurrentAction().GetSubActionSuccess(comparedIndex);
					return new ConditionalVariableValue( conditionalResult == ConditionalResult.TRUE ? subActionSuccess : !subActionSuccess );

				case ConditionalType.SubActionType:
					bool actionTypeValid = false;
					// An empty type list never matches, giving false, or true when inverted.
					foreach (SubAction.SubActionType subActionType in subActionTypes)
					{
						if (stateInformation.matchOperation.GetCurrentAction().GetSubActionType(comparedIndex) == subActionType)
						{
							actionTypeValid = true;
							break;
						}
					}
					return new ConditionalVariableValue(conditionalResult == ConditionalResult.TRUE ? actionTypeValid : !actionTypeValid );
				case ConditionalType.SavedConditionalResult:
					// Reads the value stored under variableName on the match operation.
					bool variableResult = stateInformation.matchOperation.GetVariable<bool>(variableName);
					return new ConditionalVariableValue(conditionalResult == ConditionalResult.TRUE ? variableResult : !variableResult );

				default:
					throw new System.ArgumentOutOfRangeException("conditionalType", "Unhandled Conditional of type: " + this.conditionalType.ToString());
			}
		}

		public override List<Tuple<string, string>> GetLocParams( string filteredObjectName)
		{
			return new List<Tuple<string, string>>();
		}
    }
}
