/*
 * Checks that a base entity grouping contains everything named by a second source. That source is
 * either the entities of another grouping or a list of card source IDs read from a string
 * variable. The base grouping is resolved first, then each required item is looked up, and the
 * first missing one ends evaluation with the failing result. The passing and failing outcomes swap
 * when conditionalResult is FALSE. GetLocParams describes only the base grouping.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
	[System.Serializable]
	public class GroupingContainsConditional : ConditionalVariable
	{
		public enum GroupingContainsType
		{
			NONE,
			CardGroupings,
			CardSourceIDs,
		}

		[JsonProperty]
		public EntityGrouping baseGrouping = new EntityGrouping();
		[JsonProperty]
		public EntityGrouping containedGrouping = new EntityGrouping();
		[JsonProperty][DefaultValue(GroupingContainsType.CardGroupings)] public GroupingContainsType groupingType = GroupingContainsType.CardGroupings;
		[JsonProperty]
		public StringVariableTotal stringVariableTotal = new StringVariableTotal();

		[JsonConstructor]
		public GroupingContainsConditional() : base()
		{
		}

		public override ConditionalVariableValue EvaluateConditionalVariable(MatchEntity selfEntity, StateInformation stateInformation)
		{
			List<MatchEntity> baseEntities = baseGrouping.GetEntities(selfEntity, stateInformation);

			// This local copy shadows the field; NONE matches no case and falls through to the
			// passing result.
			GroupingContainsType groupingType = this.groupingType;

			switch (groupingType)
			{
				case GroupingContainsType.CardGroupings:
					List<MatchEntity> containedEntities = containedGrouping.GetEntities(selfEntity, stateInformation);

					// Membership uses List.Contains, so matching depends on the entities'
					// equality; an empty contained grouping passes.
					foreach (MatchEntity containedEntity in containedEntities)
					{
						if (!(baseEntities.Contains(containedEntity)))
						{
							return new ConditionalVariableValue(this.conditionalResult == ConditionalResult.FALSE);
						}
					}
					break;
				case GroupingContainsType.CardSourceIDs:
					// Expects a semicolon-separated list such as "[a];[b];"; the empty piece left
					// by a trailing separator is skipped.
					string[] containedIDs = stringVariableTotal.GetValue(selfEntity, stateInformation).Split(';');

					foreach (string containedIDVariable in containedIDs)
					{
						if (!(String.IsNullOrEmpty(containedIDVariable)))
						{
							// Strips the brackets, so "[a]" becomes "a" before it is compared with
							// each card's cardSourceID.
							string containedID = containedIDVariable.TrimStart('[').TrimEnd(']');
							bool containsID = false;

							foreach (MatchEntity entity in baseEntities)
							{
								// Entities that are not cards can never satisfy an ID.
								if (entity is CardEntity card && card.cardSourceID.Equals(containedID))
								{
									containsID = true;
									break;
								}
							}

							if (!containsID)
							{
								return new ConditionalVariableValue(this.conditionalResult == ConditionalResult.FALSE);
							}
						}
					}
					break;
			}

			// Reached when nothing was missing, or for NONE.
			return new ConditionalVariableValue(this.conditionalResult == ConditionalResult.TRUE);
		}

		public override List<Tuple<string, string>> GetLocParams(string filteredObjectName)
		{
			var locParams = new LocParameterCollection();
			LocParameterNameProvider provider = new LocParameterNameProvider(filteredObjectName);

			// Only the first location is read, so the base grouping needs at least one entry; the
			// positions below are put in brackets but, unlike in ExistenceConditional, are not
			// lowercased.
			if (baseGrouping.entityLocations[0].category == EntityCategory.SelfPlayer)
			{
				locParams.AddOrUpdateParameter(provider.GetPlayerLocParameterName(), "mine");
			}
			else if (baseGrouping.entityLocations[0].category == EntityCategory.SelfOpponent)
			{
				locParams.AddOrUpdateParameter(provider.GetPlayerLocParameterName(), "theirs");
			}

			if (baseGrouping.entityLocations[0].entityPositions != null)
			{
				foreach (EntityPosition entityPosition in baseGrouping.entityLocations[0].entityPositions)
				{
					string formattedTargetLocation = string.Format("[{0}]", entityPosition);
					locParams.AddOrAppendToParameter(provider.GetLocationLocParameterName(), formattedTargetLocation);
				}
			}

			foreach (EntityFilter filter in baseGrouping.groupFilters)
			{
				if (filter is CardFilter cardFilter)
				{
					cardFilter.GetFilterLocParams(locParams, provider, cardFilter.notFilter);
				}
			}

			return locParams.GetLocParametersAsTupleCollection().ToList();
		}
    }
}
