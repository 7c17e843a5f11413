/*
 * Models a player's choice among match actions. The constructor turns each (entity ID, action)
 * pair into an ActionOption marked selectable or not, and selectedIndex later records which option
 * was picked. Validate, the timeout path and the AI path set or check selectedIndex against the
 * options list. GetSelectedAction, GetSelectedActionOption and GetSelectionResultModification read
 * it back, so they assume a valid index has already been set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

 namespace MatchLogic
 {
 	public class ActionOption
 	{
 		[JsonProperty]
 		public string parentEntityID { get; private set; }
 		[JsonProperty]
 		public string actionGUID { get; private set; }
 		[JsonProperty]
 		public string actionSourceID { get; private set; }
 		[JsonProperty]
 		public bool isSelectable { get; private set; }
 		
 		[JsonConstructor]
 		public ActionOption()
 		{
 		}

 		/// <summary>
 		/// Keeps only the action's GUID and source ID, so an option holds strings and a flag.
 		/// GetSelectedAction later resolves the GUID back to an action on the working board.
 		/// </summary>
 		public ActionOption(bool selectable, string entityID, MatchAction action)
 		{
 			isSelectable = selectable;
 			parentEntityID = entityID;
 			actionGUID = action.actionGuid;
 			actionSourceID = action.actionSourceID;
 		}
 	}
 	
	public class ActionSelection : VariableSelection
	{
		public enum EnergyFillDisplayMode
		{
			NONE,
			ShowPlayerEnergyFill,
			ShowOpponentEnergyFill
		}
		
		[JsonProperty]
		public bool selfMeetsEnergyReqs;
		[JsonProperty]
		public string selectionOriginActionID;
		[JsonProperty]
		public EnergyFillDisplayMode energyFillDisplayMode;
		[JsonProperty]
		public List<ActionOption> options = new List<ActionOption>();
		/// <summary>
		/// -1 means nothing has been chosen yet, and Validate rejects it.
		/// </summary>
		[JsonProperty, DefaultValue(-1)]
		public int selectedIndex = -1;

		[JsonConstructor]
		public ActionSelection()
		{   //required constructor for Json conversion methods
		}

		public ActionSelection(EnergyFillDisplayMode displayMode, bool selfMeetsEnergyReqs, string actionOriginID, HashSet<MatchAction> selectableActions, List<Tuple<string,MatchAction>> matchActions, VariableSelectionSettings variableSelectionSettings, MatchEntity parentEntity, StateInformation stateInformation)
		{
			subActionType = stateInformation.currentAction.GetSubActionType();
			this.variableSelectionSettings = variableSelectionSettings;
			energyFillDisplayMode = displayMode;
			this.selfMeetsEnergyReqs = selfMeetsEnergyReqs;
			selectionOriginActionID = actionOriginID;
			// Options keep the order of matchActions, so selectedIndex indexes into that order. A
			// null selectableActions makes every option selectable; otherwise an action is
			// selectable only if it is in the set. For example, three actions and a set holding
			// only the second give the flags false, true, false.
			foreach (var matchAction in matchActions)
			{
				if(selectableActions == null)
					options.Add(new ActionOption(true, matchAction.Item1, matchAction.Item2));
				else
					options.Add(new ActionOption(selectableActions.Contains(matchAction.Item2), matchAction.Item1, matchAction.Item2));
			}
			DetermineCardFocus(parentEntity, stateInformation);
			DetermineSelectionPlayer(parentEntity, stateInformation);
			SetSelectionMethod(parentEntity, stateInformation);
			SetActionLocParams(parentEntity, stateInformation);
		}

		public override bool Validate()
		{
			return selectedIndex >= 0 && selectedIndex < options.Count;
		}
		
		public override bool PerformAutoSelection(StateInformation stateInformation)
		{
			// Always returns false, so this selection never chooses an option automatically.
			return false;
		}
		
		public override void TimeOutAutoSelection()
		{
			// A timeout takes the first option whether or not it is selectable. With no options,
			// index 0 still fails Validate.
			selectedIndex = 0;
		}

		public override void AISelection(MatchBoard board)
		{
			// Only selectable options are chosen when any exist. Otherwise the index is in
			// 0..Count-1 (upper bound is exclusive); with no options it is 0, which fails Validate.
			List<int> selectableIndices = new List<int>();
			for (int i = 0; i < options.Count; i++)
			{
				if (options[i].isSelectable)
					selectableIndices.Add(i);
			}
			int selection = selectableIndices.Count > 0
				? selectableIndices[new Random().Next(0, selectableIndices.Count)]
				: new Random().Next(0, options.Count);
			selectedIndex = selection;
		}
		
		void SetSelectionMethod(MatchEntity parentEntity, StateInformation stateInformation)
		{
			selectionMethod = VariableSelectionSettings.SelectionMethod.Action;
		}
		
		void SetActionLocParams(MatchEntity parentEntity, StateInformation stateInformation)
		{
			// SetParams receives a fresh, empty list.
			List<Tuple<string, string>> newParams = new List<Tuple<string, string>>();
			SetParams(newParams, parentEntity, stateInformation);
		}

		internal override List<string> GetReferencedEntities()
		{
			// Collects each distinct parent entity ID in option order, and the Contains check
			// drops repeats. For example, options on entities A, B, A give [A, B].
			List<string> entityIDs = new List<string>();
			foreach (ActionOption option in options)
			{
				if(!entityIDs.Contains(option.parentEntityID))
					entityIDs.Add(option.parentEntityID);
			}
			return entityIDs;
		}
		
		public Tuple<string, MatchAction> GetSelectedAction(StateInformation stateInformation)
		{
			// Requires a selectedIndex that passes Validate; otherwise the list indexer throws.
			return stateInformation.matchOperation.workingBoard.GetParentActionPairByGUID(options[selectedIndex].actionGUID);
		}
		
		public ActionOption GetSelectedActionOption()
		{
			return options[selectedIndex];
		}

		public override void MatchInputUpdateSimulation(MatchOperation operation, StateInformation stateInformation,
			ref List<ActionModification> actionModifications)
		{
		}

		public override SelectionResultModification GetSelectionResultModification(string actionGuid, string actionOriginEntityID, string actionProcessID, string subActionProcessID)
		{
			// Passes the chosen option itself rather than its index, so it has the same
			// valid-index precondition.
			return new ActionSelectionResultModification(GetSelectedActionOption(), SelectingPlayer, actionGuid,
				actionOriginEntityID, actionProcessID, subActionProcessID);
		}
	}
}
