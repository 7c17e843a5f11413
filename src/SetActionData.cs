/*
 * Changes data on the running action. The only supported field replaces the action's parent entity
 * with the first entity of a grouping. SetActionData picks the field and delegates to
 * ActionDataSetter, which resolves the grouping and applies the result through the current action.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace MatchLogic
{
  public class ActionDataSetter {
    private readonly MatchAction _parentAction;
    private readonly MatchEntity _selfEntity;
    private readonly StateInformation _stateInformation;

    public ActionDataSetter(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation){
      _parentAction = parentAction;
      _selfEntity = selfEntity;
      _stateInformation = stateInformation;
    }

    /// <summary>
    /// Returns false for a null grouping, a pending input or an empty result. When the grouping
    /// yields several entities, only the first is used.
    /// </summary>
    public bool SetActionEntity(EntityGrouping entityToSetTo) {
			if(entityToSetTo == null)
			{
				return false;
			}
			var entities = entityToSetTo.GetEntities(_selfEntity, _stateInformation);
			if (_stateInformation.matchOperation.status == OperationStatus.WaitingForInput) return false;
			if(entities.Count == 0)
			{
				return false;
			}
			var newEntity = entities[0];
			_stateInformation.currentAction.SetParentEntityData(newEntity, _parentAction, _stateInformation.matchOperation.workingBoard);
			return true;
    }
  }

	public class SetActionData : SubAction
	{
    public enum ActionDataFields {
      NONE = 0,
      ActionEntity
    }

		[JsonProperty]
		public EntityGrouping newActionEntity = new EntityGrouping();

    [JsonProperty]
    public ActionDataFields actionDataField;

		public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
		{
      var dataSetter = new ActionDataSetter(parentAction, selfEntity, stateInformation);

      // NONE, or any other field, does nothing and succeeds; only a failed ActionEntity update
      // returns false.
      if(actionDataField == ActionDataFields.ActionEntity
      && !dataSetter.SetActionEntity(newActionEntity)) {
        return false;
      }

		  return true;
		}

		internal override List<Tuple<string, string>> GetLocParams()
		{
		  return new List<Tuple<string, string>>();
		}

		public override SubActionType GetSubActionType()
		{
		  return SubActionType.SetActionData;
		}
	}
}
