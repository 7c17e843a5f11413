/*
 * Records named values into the match operation, one per specification, in list order. Each
 * SavedVariableSpecification picks its value by type: a number, a string, a semicolon-joined list
 * of entity IDs, or whether all its conditions pass. Entity values can come from an earlier player
 * selection, as inputs or reparent targets, instead of a fresh grouping lookup.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MatchLogic
{
	[Serializable]
    public class SavedVariableSpecification
    {
		[JsonProperty] public string variableName = "";

		[JsonProperty]
		[DefaultValue(SaveVariableType.Number)]
		public SaveVariableType saveVariableType;

		[JsonProperty] public EntityGrouping entityValue = new EntityGrouping();

		[JsonProperty] public NumberVariableTotal numberValue = new NumberVariableTotal();

		[JsonProperty] public StringVariableTotal stringValue = new StringVariableTotal();

		[JsonProperty] public List<ConditionalVariable> conditionalVariables = new List<ConditionalVariable>();

		/// <summary>
		/// usePreviousInput takes priority over usePreviousTarget; the grouping is evaluated
		/// normally only when both are off.
		/// </summary>
		internal List<MatchEntity> GetEntities(StateInformation stateInformation, MatchEntity selfEntity)
		{
			if(entityValue.usePreviousInput)
			{
				return GetInputs(stateInformation);
			}
			if(entityValue.usePreviousTarget)
			{
				return GetTargets(stateInformation.matchOperation);
			}

			return entityValue.GetEntities(selfEntity, stateInformation);
		}

		/// <summary>
		/// Finds the selection by selection index and sub-action index. Entity selections are
		/// resolved against every board entity to unique entities, and reparent selections return
		/// their selected entities. Any other selection, or none, yields an empty list.
		/// </summary>
		private List<MatchEntity> GetInputs(StateInformation stateInformation){
			var prevSelection = stateInformation.matchOperation.GetPlayerSelectionByIndex(entityValue.prevSelectionIndex, entityValue.prevSubActionIndex);
			if(prevSelection != null
			   && prevSelection.variableSelection is EntitySelection)
			{
				return ((EntitySelection)prevSelection.variableSelection).GetUniqueSelection(stateInformation.matchOperation.workingBoard.AllEntityList());
			}
			if(prevSelection != null
			   && prevSelection.variableSelection is ReparentSelection)
			{
				return ((ReparentSelection)prevSelection.variableSelection).GetSelection(stateInformation);
			}
			return new List<MatchEntity>();
		}

		/// <summary>
		/// Only reparent selections supply targets; anything else gives an empty list.
		/// </summary>
		private List<MatchEntity> GetTargets(MatchOperation operation){
			var prevSelection = operation.GetPlayerSelectionByIndex(entityValue.prevSelectionIndex, entityValue.prevSubActionIndex);
			if(prevSelection != null
			   && prevSelection.variableSelection is ReparentSelection)
			{
				return ((ReparentSelection)prevSelection.variableSelection).GetTargets(operation.workingBoard);
			}
			return new List<MatchEntity>();
		}
    }

    [Serializable]
    public class SaveVariable : SubAction
    {
        [JsonProperty]
        public List<SavedVariableSpecification> savedVariableSpecs = new List<SavedVariableSpecification>();

        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
			// A pending input partway through the list returns false, but variables from earlier
			// specs have already been recorded and stay written.
			foreach (var savedVariableSpec in savedVariableSpecs)
			{
				// A spec whose type matches no case records nothing.
				switch (savedVariableSpec.saveVariableType)
				{
					case SaveVariableType.Number:
						// A null number source records 0 instead of failing.
						var number = savedVariableSpec.numberValue?.GetValue(selfEntity, stateInformation) ?? 0;
						if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput) return false;
						stateInformation.matchOperation.RecordVariable(savedVariableSpec.variableName, number);

						break;

					case SaveVariableType.String:
						// A null string source records an empty string.
						var stringValue = savedVariableSpec.stringValue?.GetValue(selfEntity, stateInformation) ?? "";
						if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput) return false;
						stateInformation.matchOperation.RecordVariable(savedVariableSpec.variableName, stringValue);
						break;

					case SaveVariableType.EntityGrouping:
						var entities = savedVariableSpec.GetEntities(stateInformation, selfEntity);
						if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput) return false;

						// For example, entities with IDs 4, 9 and 12 give "4;9;12", and no
						// entities record an empty string.
						var entityIDList = "";
						foreach (var matchEntity in entities)
						{
							if (!string.IsNullOrEmpty(entityIDList))
							{
								entityIDList += ";";
							}

							entityIDList += matchEntity.entityID;
						}
						stateInformation.matchOperation.RecordVariable(savedVariableSpec.variableName, entityIDList);
						break;

					case SaveVariableType.Conditional:
						// Conditional specs record a bool and do not check for pending input.
						var allConditions = MatchUtils.AllConditionalVariablesPassed(selfEntity, stateInformation, savedVariableSpec.conditionalVariables);
						stateInformation.matchOperation.RecordVariable(savedVariableSpec.variableName, allConditions);
						break;
				}
			}

            return true;
        }

		internal override List<Tuple<string, string>> GetLocParams()
		{
			return new List<Tuple<string, string>>();
		}

		public override SubActionType GetSubActionType()
		{
			return SubActionType.SaveVariable;
		}
	}
}
