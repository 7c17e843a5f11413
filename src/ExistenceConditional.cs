/*
 * Tests whether an entity grouping resolves to any entities. By default the result is true when at
 * least one entity exists; when conditionalResult is not TRUE, it is true when none exists. The
 * resolved list and the grouping are carried in the result value. GetLocParams builds localization
 * parameters from the grouping's first location and its card filters.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
	[System.Serializable]
	public class ExistenceConditional : ConditionalVariable
	{
		[JsonProperty]
		public EntityGrouping entity = new EntityGrouping();

		[JsonConstructor]
		public ExistenceConditional() : base()
		{
		}

		public override ConditionalVariableValue EvaluateConditionalVariable(MatchEntity selfEntity, StateInformation stateInformation)
		{
			List<MatchEntity> entities = entity.GetEntities(selfEntity, stateInformation);
			// Entities are resolved again on every evaluation, so the answer follows the current
			// board state.
			if (conditionalResult == ConditionalResult.TRUE)
				return new ExistenceConditionalValue(entities.Count > 0, entities, entity );
			else
				return new ExistenceConditionalValue(entities.Count == 0, entities, entity );
		}

		public override List<Tuple<string, string>> GetLocParams(string filteredObjectName)
		{
			var locParams = new LocParameterCollection();
			LocParameterNameProvider provider = new LocParameterNameProvider(filteredObjectName);

			// Only the first location is read, so the grouping needs at least one entry;
			// categories other than these two add no player parameter.
			if (entity.entityLocations[0].category == EntityCategory.SelfPlayer)
			{
				locParams.AddOrUpdateParameter(provider.GetPlayerLocParameterName(), "mine");
			}
			else if (entity.entityLocations[0].category == EntityCategory.SelfOpponent)
			{
				locParams.AddOrUpdateParameter(provider.GetPlayerLocParameterName(), "theirs");
			}

			if (entity.entityLocations[0].entityPositions != null)
			{
				foreach (EntityPosition entityPosition in entity.entityLocations[0].entityPositions)
				{
					// Each position is put in brackets, lowercased and appended to the single
					// location parameter, so two positions both land in that one parameter.
					string formattedTargetLocation = string.Format("[{0}]", entityPosition);
					locParams.AddOrAppendToParameter(provider.GetLocationLocParameterName(), formattedTargetLocation.ToLower());
				}
			}

			foreach (EntityFilter filter in entity.groupFilters)
			{
				if (filter is CardFilter cardFilter)
				{
					// Each card filter adds its own parameters and passes its notFilter flag so a
					// negated filter can be described.
					cardFilter.GetFilterLocParams(locParams, provider, cardFilter.notFilter);
				}
			}

			return locParams.GetLocParametersAsTupleCollection().ToList();
		}
    }
}
