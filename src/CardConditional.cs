/*
 * Evaluates one configurable yes/no test about a group of match entities, with the test chosen by
 * conditionalType and tuned by the serialized fields. EvaluateConditionalVariable resolves
 * entityGrouping into the entities to test and stops early on an empty group or a private first
 * entity during an action outcome. Otherwise it dispatches on the type to a helper, and
 * conditionalResult TRUE keeps that answer while any other value inverts it. The final answer is
 * wrapped in a CardConditionalValue together with the entities and filters. Many helpers share
 * anyMatch to choose between "some entity qualifies" and "every entity qualifies". GetLocParams
 * builds localization parameters from the same settings, and PopulateConditionalsForParameters
 * reports the type.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace MatchLogic
{
	/// <summary>
	/// Each instance is configured through its [JsonProperty] fields; most fields matter to only a
	/// few conditional types, noted beside each field below.
	/// </summary>
	public class CardConditional : ConditionalVariable
	{
		/// <summary>
		/// Constructed in code, the field starts at NONE, the zero member; the DefaultValue
		/// attribute is consulted only by Json.NET's default-value handling.
		/// </summary>
		[JsonProperty][DefaultValue(ConditionalType.HasEnergyString)]
		public ConditionalType conditionalType;
		/// <summary>
		/// Both attachment flags are read only by IsAttachable, which passes them to
		/// MatchUtils.RemoveInvalidAttachments and skips that call when both are false.
		/// </summary>
		[JsonProperty] public bool validateCardAttachmentConditions;
		[JsonProperty] public bool validateCardAttachmentEntityGroupings;
		/// <summary>
		/// Used by IsPlayerCard, by MovementOnSpecifiedPlayersLastTurnMatches to pick whose last
		/// turn is checked, and by GetLocParams to choose "mine" or "theirs".
		/// </summary>
		[JsonProperty][DefaultValue(EntityCategoryPlayerSubset.Both)]	public EntityCategoryPlayerSubset player;
		/// <summary>
		/// When true, most multi-entity helpers pass as soon as one entity qualifies; when false,
		/// they fail at the first entity that does not.
		/// </summary>
		[JsonProperty] public bool anyMatch;
		/// <summary>
		/// The location tested by Position, PreviousPosition and PreviousPositionThisTurn, the only
		/// supported value for LastCardInPosition is Hand, and it is the starting position of the
		/// movement checked by MovementOnSpecifiedPlayersLastTurnMatches.
		/// </summary>
		[JsonProperty][DefaultValue(EntityPosition.Hand)] public EntityPosition entityPosition;
		/// <summary>
		/// Destination position of the movement that MovementOnSpecifiedPlayersLastTurnMatches
		/// looks for.
		/// </summary>
		[JsonProperty] public EntityPosition secondaryPosition;
		/// <summary>
		/// Passed to MatchUtils.IsPlayable for the IsPlayable type.
		/// </summary>
		[JsonProperty] public CardFormat cardFormatOverride;
		/// <summary>
		/// When true, HasAbility counts abilities even on a card that reports a blocked ability.
		/// </summary>
		[JsonProperty] public bool ignoreRemovedAbilities;

		/// <summary>
		/// Resolved on every evaluation into the entities under test; an empty result ends
		/// evaluation before any type-specific check.
		/// </summary>
		[JsonProperty] public EntityGrouping entityGrouping = new EntityGrouping();
		/// <summary>
		/// Attach targets for IsAttachable; an empty result makes that check false.
		/// </summary>
		[JsonProperty] public EntityGrouping attachEntityGrouping = new EntityGrouping();
		/// <summary>
		/// Filters for MatchFilters, each applied with its notFilter inversion; the list is also
		/// handed to every returned CardConditionalValue and read by GetLocParams.
		/// </summary>
		[JsonProperty] public List<EntityFilter> comparisonFilters = new List<EntityFilter>();

		/// <summary>
		/// Its text means different things per type: required energy for HasEnergyString, excluded
		/// ability names for HasAbility, and a bracketed, semicolon-separated name list for
		/// AllLocationsAreKnown.
		/// </summary>
		[JsonProperty] public StringVariableTotal stringVariableTotal = new StringVariableTotal();
		/// <summary>
		/// Minimum count per name for AllLocationsAreKnown; zero makes that check false.
		/// </summary>
		[JsonProperty] public NumberVariableTotal numberVariableTotal = new NumberVariableTotal();
		/// <summary>
		/// Properties every qualifying attack must carry for HasActionProperties; an AnyAttack
		/// entry stops the property check at its position in the list.
		/// </summary>
		[JsonProperty] public List<ActionProperties> actionProperties = new List<ActionProperties>();

		/// <summary>
		/// Members carry explicit numbers that do not follow declaration order; a stored number
		/// keeps its meaning only while its member's value is left unchanged.
		/// </summary>
		public enum ConditionalType
		{
			NONE = 0,
			IsPlayerCard = 1,
			MatchFilters = 2,
			RetreatMet = 3,
			LastCardInPosition = 26,
			Position = 5,
			PreviousPosition = 6,
			PreviousPositionThisTurn = 14,
			HasAbility = 13,
			HasActionProperties = 18,
			HasEnergyString = 4,
			HasRuleBox = 19,
			IsDamaged = 8,
			IsAttachable = 20,
			IsEvolutionDaldedor = 15,
			IsEvolved = 16,
			IsFlippedPrize = 7,
			IsPlayable = 17,
			KnockedOut = 9,
			KnockedOutByDamage = 10,
			KnockedOutByEffects = 11,
			KnockedOutBySpecialConditions = 12,
			WillBeKnockedOut = 21,
			WillBeKnockedOutByDamage = 22,
			WillBeKnockedOutByEffects = 23,
			WillBeKnockedOutBySpecialConditions = 24,
			WillBeKnockedOutByAttack = 25,
			AllLocationsAreKnown = 27,
			CanWorkOutOfPlay = 28,
			MovementOnSpecifiedPlayersLastTurnMatches = 29,
		};

		/// <summary>
		/// Order matters: the empty check runs first so that comparisonEntities[0] exists for the
		/// privacy checks, and the type switch runs only after both have been passed.
		/// </summary>
		public override ConditionalVariableValue EvaluateConditionalVariable(MatchEntity selfEntity, StateInformation stateInformation)
		{
			// The grouping result also carries UsePreviousStoredGroupFilters, which is passed
			// through untouched into every returned value.
			EntityGroupingCalculationResult groupingResult = entityGrouping.CalculateEntitiesInGrouping(selfEntity, stateInformation);
			List<MatchEntity> comparisonEntities = groupingResult.EntitiesInGrouping;
			List<EntityFilter> usePreviousStoredGroupFilters = groupingResult.UsePreviousStoredGroupFilters;

			// With nothing to test, no helper runs and the answer is set directly: true exactly
			// when conditionalResult is FALSE, so an empty group satisfies only a negated
			// conditional.
			if (comparisonEntities.Count == 0)
			{
				//there was an empty comparison. Return early.
				bool conditionalIsTrue = conditionalResult == ConditionalResult.FALSE; //reverse logic determines that "conditional is false"
				return new CardConditionalValue(conditionalIsTrue, comparisonEntities, entityGrouping, comparisonFilters, usePreviousStoredGroupFilters);
			}
			else if (stateInformation.isActionOutcome && stateInformation.passPrivateConditions && comparisonEntities[0].IsPrivate(stateInformation.isActionOutcome, stateInformation.matchOperation.playerOperation.accountID))
			{
				// During an action outcome a private first entity is not inspected;
				// passPrivateConditions alone decides, only the first entity's privacy is checked,
				// and conditionalResult is not applied.
				return new CardConditionalValue(true, comparisonEntities, entityGrouping, comparisonFilters, usePreviousStoredGroupFilters);
			}
			else if (stateInformation.isActionOutcome && comparisonEntities[0].IsPrivate(stateInformation.isActionOutcome, stateInformation.matchOperation.playerOperation.accountID))
			{
				// Reached only when passPrivateConditions is false, so a private first entity
				// makes the conditional fail whatever conditionalResult says.
				return new CardConditionalValue(false, comparisonEntities, entityGrouping, comparisonFilters, usePreviousStoredGroupFilters);
			}

			bool returnValue = false;
			// Every named member has a case; NONE leaves the answer false, which the inversion
			// below turns into true when conditionalResult is not TRUE.
			switch (conditionalType)
			{
				case ConditionalType.IsPlayerCard:
					returnValue = MatchUtils.IsPlayerMatch(player, comparisonEntities, selfEntity, stateInformation);
					break;
				case ConditionalType.MatchFilters:
					returnValue = MatchesFilters(comparisonEntities, selfEntity, stateInformation);
					break;
				case ConditionalType.RetreatMet:
					returnValue = RetreatMet(comparisonEntities, selfEntity, stateInformation);
					break;
				case ConditionalType.HasEnergyString:
					returnValue = HasEnergyString(comparisonEntities, selfEntity, stateInformation);
					break;
				case ConditionalType.Position:
					returnValue = IsInPosition(comparisonEntities, selfEntity, stateInformation, false);
					break;
				case ConditionalType.PreviousPosition:
					returnValue = IsInPosition(comparisonEntities, selfEntity, stateInformation, true);
					break;
				case ConditionalType.IsFlippedPrize:
					returnValue = IsFlippedPrize(comparisonEntities, selfEntity, stateInformation);
					break;
				case ConditionalType.IsDamaged:
					returnValue = IsDamaged(comparisonEntities, selfEntity, stateInformation);
					break;
				case ConditionalType.KnockedOut:
					// True when any card carries any of the three knocked-out metadata keys; the
					// checks short-circuit in the order damage, effects, special conditions.
					returnValue = WasKnockedOut(comparisonEntities, MetaDataKey.PlayerCardKnockedOutByDamage) ||
									WasKnockedOut(comparisonEntities, MetaDataKey.PlayerCardKnockedOutByEffects) ||
									WasKnockedOut(comparisonEntities, MetaDataKey.PlayerCardKnockedOutBySpecialConditions);
					break;
				case ConditionalType.KnockedOutByDamage:
					returnValue = WasKnockedOut(comparisonEntities, MetaDataKey.PlayerCardKnockedOutByDamage);
					break;
				case ConditionalType.KnockedOutByEffects:
					returnValue = WasKnockedOut(comparisonEntities, MetaDataKey.PlayerCardKnockedOutByEffects);
					break;
				case ConditionalType.KnockedOutBySpecialConditions:
					returnValue = WasKnockedOut(comparisonEntities, MetaDataKey.PlayerCardKnockedOutBySpecialConditions);
					break;
				case ConditionalType.WillBeKnockedOut:
					// Same combination for the forward-looking check; the attack-based cause is
					// not part of it.
					returnValue = WillBeKnockedOut(comparisonEntities, selfEntity, stateInformation, MetaDataKey.PlayerCardKnockedOutByDamage) ||
									WillBeKnockedOut(comparisonEntities, selfEntity, stateInformation, MetaDataKey.PlayerCardKnockedOutByEffects) ||
									WillBeKnockedOut(comparisonEntities, selfEntity, stateInformation, MetaDataKey.PlayerCardKnockedOutBySpecialConditions);
					break;
				case ConditionalType.WillBeKnockedOutByDamage:
					returnValue = WillBeKnockedOut(comparisonEntities, selfEntity, stateInformation, MetaDataKey.PlayerCardKnockedOutByDamage);
					break;
				case ConditionalType.WillBeKnockedOutByEffects:
					returnValue = WillBeKnockedOut(comparisonEntities, selfEntity, stateInformation, MetaDataKey.PlayerCardKnockedOutByEffects);
					break;
				case ConditionalType.WillBeKnockedOutBySpecialConditions:
					returnValue = WillBeKnockedOut(comparisonEntities, selfEntity, stateInformation, MetaDataKey.PlayerCardKnockedOutBySpecialConditions);
					break;
				case ConditionalType.WillBeKnockedOutByAttack:
					returnValue = WillBeKnockedOut(comparisonEntities, selfEntity, stateInformation, MetaDataKey.CardKnockedOutByAction);
					break;
				case ConditionalType.HasAbility:
					returnValue = HasAbility(comparisonEntities, selfEntity, stateInformation);
					break;
				case ConditionalType.PreviousPositionThisTurn:
					returnValue = IsInPosition(comparisonEntities, selfEntity, stateInformation, true, true);
					break;
				case ConditionalType.IsEvolutionDaldedor:
					returnValue = IsEvolutionDaldedor(comparisonEntities, selfEntity, stateInformation);
					break;
				case ConditionalType.IsEvolved:
					returnValue = IsEvolved(comparisonEntities, selfEntity, stateInformation);
					break;
				case ConditionalType.IsPlayable:
					returnValue = MatchUtils.IsPlayable(comparisonEntities, stateInformation, cardFormatOverride);
					break;
				case ConditionalType.IsAttachable:
					returnValue = IsAttachable(comparisonEntities, selfEntity, stateInformation);
					break;
				case ConditionalType.HasActionProperties:
					returnValue = HasActionProperties(comparisonEntities, selfEntity, stateInformation);
					break;
				case ConditionalType.HasRuleBox:
					returnValue = HasRuleBox(comparisonEntities, selfEntity, stateInformation);
					break;
				case ConditionalType.LastCardInPosition:
					returnValue = LastCardInPosition(comparisonEntities, stateInformation);
					break;
				case ConditionalType.AllLocationsAreKnown:
					// The name list and count are computed on every evaluation, so they can depend
					// on selfEntity and the current state.
					string combinedEntityNames = stringVariableTotal.GetValue(selfEntity, stateInformation);
					int amountToCheck = numberVariableTotal.GetValue(selfEntity, stateInformation);
					returnValue = new CardConditionalEvaluator().AllLocationsAreKnown(comparisonEntities, combinedEntityNames, amountToCheck);
					break;
				case ConditionalType.CanWorkOutOfPlay:
					returnValue = CanWorkOutOfPlay(comparisonEntities, selfEntity, stateInformation);
					break;
				case ConditionalType.MovementOnSpecifiedPlayersLastTurnMatches:
					returnValue = MovementOnSpecifiedPlayersLastTurnMatches(comparisonEntities, selfEntity, stateInformation);
					break;
				case ConditionalType.NONE:
					break;
				default:
					// Reached only for numeric values with no named member, such as a number in
					// serialized data that matches none of the enum's values.
					throw new ArgumentOutOfRangeException(nameof(conditionalType), "Unhandled Conditional of type: " + conditionalType);
			}

			// Helpers return the plain answer and the flip happens here.
			if (conditionalResult == ConditionalResult.TRUE)
			{
				return new CardConditionalValue(returnValue, comparisonEntities, entityGrouping, comparisonFilters, usePreviousStoredGroupFilters);
			}
			else
			{
				//flip the return value to check false instead of true
				return new CardConditionalValue(!returnValue, comparisonEntities, entityGrouping, comparisonFilters, usePreviousStoredGroupFilters);
			}
		}

		public override List<Tuple<string, string>> GetLocParams(string filteredObjectName)
		{
			// Parameters are collected by name; types without a case below produce an empty list.
			var parameters = new LocParameterCollection();
			var nameProvider = new LocParameterNameProvider(filteredObjectName);

			switch (conditionalType)
			{
				case ConditionalType.IsPlayerCard:
					// Self-side subsets map to "mine" and opponent-side ones to "theirs"; any
					// other subset, such as Both, adds no player parameter.
					if (player == EntityCategoryPlayerSubset.SelfPlayer ||
						player == EntityCategoryPlayerSubset.ActionPlayer ||
						player == EntityCategoryPlayerSubset.OperationPlayer ||
						player == EntityCategoryPlayerSubset.EventTriggerPlayer)
					{
						parameters.AddOrUpdateParameter(nameProvider.GetPlayerLocParameterName(), "mine");
					}
					else if (player == EntityCategoryPlayerSubset.SelfOpponent ||
							player == EntityCategoryPlayerSubset.ActionOpponent ||
							player == EntityCategoryPlayerSubset.OperationOpponent ||
							player == EntityCategoryPlayerSubset.EventTriggerOpponent)
					{
						parameters.AddOrUpdateParameter(nameProvider.GetPlayerLocParameterName(), "theirs");
					}
					break;

				case ConditionalType.Position:
					// The position name is lowercased, so Hand becomes "hand".
					parameters.AddOrUpdateParameter(nameProvider.GetLocationLocParameterName(), entityPosition.ToString().ToLower());
					break;

				case ConditionalType.MatchFilters:
					foreach (EntityFilter filter in comparisonFilters)
					{
						if (filter is CardFilter cardFilter)
						{
							// Equality binds tighter than ^, so this is notFilter XOR
							// (conditionalResult is FALSE); for example, notFilter true with
							// result FALSE gives false, and notFilter true with result TRUE gives
							// true.
							var useContains = filter.notFilter ^ conditionalResult == ConditionalResult.FALSE;
							cardFilter.GetFilterLocParams(parameters, nameProvider, useContains);
						}
					}
					break;
			}

			return parameters.GetLocParametersAsTupleCollection().ToList();
		}

		private bool MatchesFilters(List<MatchEntity> comparisonEntities, MatchEntity selfEntity, StateInformation stateInformation)
		{
			// Starts true so that, without anyMatch, a group whose entities all pass every filter
			// stays true; an empty filter list leaves every entity passing.
			bool returnBool = true;
			foreach (MatchEntity comparisonEntity in comparisonEntities)
			{
				// Each entity is registered in stateInformation under EntityFilterCard before its
				// filters run, replacing the previous entity.
				stateInformation.SetEntityCategory(EntityCategory.EntityFilterCard, comparisonEntity.entityID);
				bool within = true; //needed for tracking anyMatch for multiple entity matching
				foreach (EntityFilter filter in comparisonFilters)
				{
					within = filter.ContainedInFilter(comparisonEntity, selfEntity, stateInformation);
					// Inverts a filter marked notFilter: ContainedInFilter true with notFilter
					// true yields false and stops the filter loop for this entity.
					within ^= filter.notFilter;
					if (!within) //if it does not match this filter, break the rest, no need to continue
						break;
				}

				if(!within)
				{
					returnBool = false;
					if(!anyMatch)  //if it does not match, and we need all to match, stop processing
						break;
				}
				// Example with anyMatch: entity A fails (answer set to false, loop continues),
				// then entity B passes every filter (answer set to true, loop stops), so the
				// result is true.
				if (anyMatch & within) //if any match is true, and we found a match, also stop processing
				{
					returnBool = true;
					break;
				}
			}
			// Runs on every path, because the early breaks only leave the loop, so the category is
			// never left set after this call.
			stateInformation.ClearEntityCategory(EntityCategory.EntityFilterCard);
			return returnBool;
		}

		private bool RetreatMet(List<MatchEntity> comparisonEntities, MatchEntity selfEntity, StateInformation stateInformation)
		{
			// Only the first entity is checked; a non-card first entity gives false.
			CardEntity comparisonEntity = comparisonEntities[0] as CardEntity;

			if (comparisonEntity == null)
				return false;

			// Each closing brace counts as one energy unit, so a total-energy string containing
			// three '}' characters meets a retreat cost of 2 or 3.
			int totalEnergy = comparisonEntity.GetTotalEnergy(stateInformation).ToCharArray().Count(c => c == '}'); //can be just # of }
			
			// The plain answer is returned; the caller applies conditionalResult.
			return totalEnergy >= comparisonEntity.GetRetreatCost(stateInformation);
		}

		private bool HasEnergyString(List<MatchEntity> comparisonEntities, MatchEntity selfEntity, StateInformation stateInformation)
		{
			CardEntity comparisonEntity = comparisonEntities[0] as CardEntity;

			if (comparisonEntity == null)
				return false;

			// An attached card defers to its parent, and the recursion climbs until it reaches an
			// entity that has no parent.
			if (!string.IsNullOrEmpty(comparisonEntity?.currentParentEntityID))
			{
				//Then the card's parent should be used as the comparisonEntities since we are starting from the entity that was used as the comparisonEntity
				List<MatchEntity> parentEntity = new List<MatchEntity>() { stateInformation.matchOperation.workingBoard.GetEntityByID(comparisonEntity.currentParentEntityID) };
				// If the parent lookup yields something that is not a card, the recursive call
				// returns false.
				return HasEnergyString(parentEntity, selfEntity, stateInformation);
			}
			// A null stringVariableTotal is treated as an empty required string.
			return MatchUtils.EnergyValueContained(comparisonEntity.GetTotalEnergy(stateInformation),
													stringVariableTotal?.GetValue(selfEntity, stateInformation) ?? "",
													null
													);
		}

		private bool IsInPosition(List<MatchEntity> comparisonEntities, MatchEntity selfEntity, StateInformation stateInformation, bool usePrevPos, bool thisTurn = false)
		{
			CardEntity comparisonEntity = comparisonEntities[0] as CardEntity;

			if (comparisonEntity == null)
				return false;

			// Without thisTurn and with usePrevPos false, currentPos is read twice, so only the
			// current location is compared; with usePrevPos true, a match on either previousPos or
			// previousGamePos is enough.
			if (!thisTurn)
			{
				EntityPosition currentLocation = EntityLocation.GetLocationFromBoardPos(usePrevPos ? comparisonEntity.previousPos : comparisonEntity.currentPos);
				EntityPosition previousTurnLocation = EntityLocation.GetLocationFromBoardPos(usePrevPos ? comparisonEntity.previousGamePos : comparisonEntity.currentPos);

				return currentLocation == entityPosition || previousTurnLocation == entityPosition;
			}
			else if (Enum.TryParse(comparisonEntity.GetMetaData<string>(MetaDataKey.CardPrevBoardPosTurn), out BoardPos previousBoardPositionThisTurn))
			{
				return EntityLocation.GetLocationFromBoardPos(previousBoardPositionThisTurn) == entityPosition;
			}

			// Reached when the previous-position metadata is missing or does not parse as a
			// BoardPos.
			return false;
		}

		private bool IsFlippedPrize(List<MatchEntity> comparisonEntities, MatchEntity selfEntity, StateInformation stateInformation)
		{
			// Ignores anyMatch: every entity, card or not, must carry CardIsRevealed.
			return comparisonEntities.All(x => x.HasMetaData(MetaDataKey.CardIsRevealed));
		}

		private bool IsDamaged(List<MatchEntity> comparisonEntities, MatchEntity selfEntity, StateInformation stateInformation)
		{
			// The same any/all pattern is used by HasAbility, IsEvolutionDaldedor, IsEvolved,
			// HasActionProperties and HasRuleBox: non-card entities are skipped, anyMatch true
			// stops at the first qualifying card, and anyMatch false stops with false at the first
			// card that fails. Example with anyMatch false: damage counters of 2 then 0 give
			// false. With no card entities the result is false.
			bool foundDamagedCard = false;
			foreach (MatchEntity comparisonEntity in comparisonEntities)
			{
				if (comparisonEntity is CardEntity comparisonCard)
				{
					bool isDamagedCard = comparisonCard.damageCounters > 0;

					if(isDamagedCard)
					{
						foundDamagedCard = true;

						//if we don't need all, we can return early. Otherwise check all.
						if (anyMatch)
							break;
					}

					if(!anyMatch && !isDamagedCard)
					{
						foundDamagedCard = false;
						break; //early return, since we needed all and this one didn't match. No reason to continue.
					}
				}
			}

			return foundDamagedCard;
		}

		private bool WasKnockedOut(List<MatchEntity> comparisonEntities, MetaDataKey knockedOutType)
		{
			// Returns true as soon as any card carries the given key; non-card entities and an
			// empty list give false.
			if (comparisonEntities == null)
				return false;

			foreach (MatchEntity comparisonEntity in comparisonEntities)
			{
				if (comparisonEntity is CardEntity comparisonCard && comparisonCard.HasMetaData(knockedOutType))
					return true;
			}
			return false;
		}

		// IMPORTANT - The knock out conditions are checked before match logic processes the actions and damage. Therefore, this conditional will verify if the card
		// will KO rather than it has KO'ed by the comparison time
		private bool WillBeKnockedOut(List<MatchEntity> comparisonEntities, MatchEntity selfEntity, StateInformation stateInformation, MetaDataKey knockedOutType)
		{
			// Only the first entity is considered.
			CardEntity comparisonCard = comparisonEntities[0] as CardEntity;

			if (comparisonCard == null)
				return false;

			// Check if the card has a KO flag. This way as this card reaches the bench, it will trigger when.
			bool foundKnockedOutCard = comparisonCard.GetRemainingHP(stateInformation) <= 0 || comparisonCard.HasMetaData(MetaDataKey.CardFlagForKnockOut);

			// Without zero or less remaining HP or the knockout flag, no cause is examined at all.
			if (!foundKnockedOutCard)
				return false;

			switch (knockedOutType)
			{
				// This is because damage is pre-applied before the knockouts check and we need to determine that this damage put the card into KO.
				// As this is called after an end turn the last end turn will reset the new modifications after this check
				case MetaDataKey.PlayerCardKnockedOutByDamage:
					// Scans only modifications recorded since the last knockout check, from
					// actionModsSinceKoCheck to the end; with the index at 4 and 7 modifications,
					// entries 4, 5 and 6 are examined.
					for (int i = stateInformation.matchOperation.actionModsSinceKoCheck; i < stateInformation.matchOperation.actionModifications.Count; i++)
					{
						if (stateInformation.matchOperation.actionModifications[i] is ApplyDamageModification applyDamage && applyDamage.isFinal)
						{
							// A final damage modification counts when it holds a positive damage
							// delta for this card.
							bool causedKnockOut = applyDamage.appliedDamageDeltas.Any(delta => delta.cardAddress.entityID == comparisonCard.entityID && delta.damageAmount > 0);

							if (causedKnockOut && comparisonCard.GetRemainingHP(stateInformation) <= 0)
							{
								return true;
							}
						}
					}

					break;
				case MetaDataKey.PlayerCardKnockedOutByEffects:
					for (int i = stateInformation.matchOperation.actionModsSinceKoCheck; i < stateInformation.matchOperation.actionModifications.Count; i++)
					{
						ActionModification mod = stateInformation.matchOperation.actionModifications[i];
						// Any modification that updated this card and is neither a trigger
						// creation nor damage counts as an effect.
						if (!(mod is CreateTriggerModification) && !(mod is ApplyDamageModification) && mod.HasUpdatedEntity(comparisonCard.entityID))
						{
							return true;
						}
					}
					break;
				case MetaDataKey.PlayerCardKnockedOutBySpecialConditions:
					for (int i = stateInformation.matchOperation.actionModsSinceKoCheck; i < stateInformation.matchOperation.actionModifications.Count; i++)
					{
						ActionModification mod = stateInformation.matchOperation.actionModifications[i];
						if (!(mod is CreateTriggerModification) && !(mod is ApplyDamageModification) && mod.HasUpdatedEntity(comparisonCard.entityID))
						{
							// Unlike the effects case, the updating modification must also come
							// from an action with one of the two special-condition names.
							string actionName = stateInformation.matchOperation.workingBoard.GetActionByGUID(mod.actionGUID).actionName;
							//Special condition actions are recognised by their hard coded names
							if (actionName == "Handle burn" || actionName == "Handle poison")
							{
								return true;
							}
						}
					}
					break;
				case MetaDataKey.CardKnockedOutByAction:
					for (int i = stateInformation.matchOperation.actionModsSinceKoCheck; i < stateInformation.matchOperation.actionModifications.Count; i++)
					{
						ActionModification mod = stateInformation.matchOperation.actionModifications[i];
						if (!(mod is CreateTriggerModification) && !(mod is ApplyDamageModification) && mod.HasUpdatedEntity(comparisonCard.entityID))
						{
							// The first non-damage, non-trigger modification touching this card
							// decides: true only when its action is an Attack, and any other
							// action type returns false without scanning further.
							var action = stateInformation.matchOperation.workingBoard.GetActionByGUID(mod.actionGUID);
							return action.actionType == ActionType.Attack;
						}
					}
					break;
			}
			
			// When no recent modification decided, the key stored on the card itself is the
			// answer, for example CardKnockedOutByAction in the attack case.
			return comparisonCard.HasMetaData(knockedOutType);
		}

		private bool HasAbility(List<MatchEntity> comparisonEntities, MatchEntity selfEntity, StateInformation stateInformation)
		{
			// Excluded ability names; a null or empty value excludes nothing.
			string excludedAbilities = stringVariableTotal?.GetValue(selfEntity, stateInformation);

			bool returnValue = false;
			foreach (MatchEntity comparisonEntity in comparisonEntities)
			{
				if (comparisonEntity is CardEntity comparisonCard)
				{
					bool hasAbility = false;
					// Only actions directly on the card of type Ability are scanned, and the card
					// qualifies once one of them passes AbilityPresenceIsValid.
					foreach (IAction action in comparisonCard.GetAllActionsDirectlyOnCard())
					{
						if (action.GetActionType() == ActionType.Ability)
						{
							hasAbility = AbilityPresenceIsValid(comparisonCard, action.GetName(), excludedAbilities);
							if (hasAbility)
								break;
						}
					}

					if (hasAbility)
					{
						returnValue = true;
						//if we don't need all, we can return early. Otherwise check all.
						if (anyMatch)
							break;
					}

					if (!anyMatch && !hasAbility)
					{
						returnValue = false;
						break; //early return, since we needed all and this one didn't match. No reason to continue.
					}
				}
			}

			return returnValue;
		}

		private bool AbilityPresenceIsValid(CardEntity cardEntity, string actionName, string excludedAbilities)
		{
			if (cardEntity == null)
				return false;

			// An ability is excluded when StringConditional's Contain comparison between its name
			// and the excluded-names string succeeds.
			if (!string.IsNullOrEmpty(excludedAbilities) && StringConditional.StringCompare(StringConditional.ConditionalType.Contain, actionName, excludedAbilities))
				return false;

			// The blocked-ability check applies to the whole card, so a card reporting a blocked
			// ability fails for every ability unless ignoreRemovedAbilities is set.
			return ignoreRemovedAbilities || !cardEntity.HasBlockedAbility();
		}

		private bool IsEvolutionDaldedor(List<MatchEntity> comparisonEntities, MatchEntity selfEntity, StateInformation stateInformation)
		{
			bool foundEvolvableCard = false;
			foreach (MatchEntity comparisonEntity in comparisonEntities)
			{
				if (comparisonEntity is CardEntity comparisonCard)
				{
					//if there is a comparedEntity value on the card (and the name isn't the same OR if there is a level included name change), then it is an evolution
					var evolutionDaldedor = !string.IsNullOrEmpty(comparisonCard.evolvesFrom) && !comparisonCard.cardName.Equals(comparisonCard.evolvesFrom);

					if (evolutionDaldedor)
					{
						foundEvolvableCard = true;

						//if we don't need all, we can return early. Otherwise check all.
						if (anyMatch)
							break;
					}

					if (!anyMatch && !evolutionDaldedor)
					{
						foundEvolvableCard = false;
						break; //early return, since we needed all and this one didn't match. No reason to continue.
					}
				}
			}

			return foundEvolvableCard;
		}

		private bool IsEvolved(List<MatchEntity> comparisonEntities, MatchEntity selfEntity, StateInformation stateInformation)
		{
			bool foundEvolvableCard = false;
			foreach (MatchEntity comparisonEntity in comparisonEntities)
			{
				if (comparisonEntity is CardEntity comparisonCard)
				{
					// A card counts when at least one attachedDaldedor entry has
					// attachedFragmentCard set to false.
					var evolutionDaldedor = comparisonCard.attachedDaldedor.Any(attachedDaldedor => !attachedDaldedor.attachedFragmentCard);
					
					if (evolutionDaldedor)
					{
						foundEvolvableCard = true;

						//if we don't need all, we can return early. Otherwise check all.
						if (anyMatch)
							break;
					}

					if (!anyMatch && !evolutionDaldedor)
					{
						foundEvolvableCard = false;
						break; //early return, since we needed all and this one didn't match. No reason to continue.
					}
				}
			}

			return foundEvolvableCard;
		}

		private bool IsAttachable(List<MatchEntity> comparisonEntities, MatchEntity selfEntity, StateInformation stateInformation)
		{
			// The attach targets come from a separate grouping, and without any target nothing can
			// be attached.
			var attachedGroup = attachEntityGrouping.GetEntities(selfEntity, stateInformation);
			if (attachedGroup.Count == 0)
				return false;

			// The pruning receives the same list instance that EvaluateConditionalVariable later
			// stores in its returned value, so any entries it removes are absent there too.
			if (validateCardAttachmentConditions || validateCardAttachmentEntityGroupings)
				MatchUtils.RemoveInvalidAttachments(comparisonEntities, attachedGroup, stateInformation, validateCardAttachmentConditions, validateCardAttachmentEntityGroupings);

			foreach (MatchEntity parentEntity in comparisonEntities)
			{
				//look on the parent for BlockCardPlay status effects
				List<AppliedStatusEffect> blockPlayEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(BlockCardPlay), parentEntity, stateInformation);

				// The first parent without an active BlockCardPlay effect makes the whole check
				// true, and later parents are not examined.
				if (blockPlayEffects.Count == 0)
					return true;

				foreach (AppliedStatusEffect blockEffect in blockPlayEffects)
				{
					if (blockEffect.statusEffect is BlockCardPlay statusEffect)
					{
						// Only effects tagged BlockCardPlay whose incoming conditions hold for a
						// card parent can still allow attachment here; any other effect is passed
						// over, and then the next parent is tried.
						if(parentEntity is CardEntity parentCard && statusEffect.effectTag == BlockCardPlay.EffectTag.BlockCardPlay && statusEffect.DoesIncomingMeetConditions(parentEntity, stateInformation))
						{
							//if the names don't match, then it can attach. The strVal contains the blocked name
							if (!string.IsNullOrEmpty(blockEffect.strVal) && !blockEffect.strVal.Equals(parentCard.cardName))
								return true;

							//not blocking all, but blocking by a evaluation stack
							if(!statusEffect.blockAllAttachTargets)
							{
								// The partial block is evaluated relative to the entity the effect
								// is applied to; a single attach target outside
								// blockPartialAttachTargets is enough.
								MatchEntity blockEntity = stateInformation.matchOperation.workingBoard.GetEntityByID(blockEffect.appliedToEntityID);
								foreach (var attachTarget in attachedGroup)
								{
									//If it doesn't pass the conditions for blocking (so it is the blocked entity that was on top of the mat at the time) then it can be attached
									if (!statusEffect.blockPartialAttachTargets.Includes(attachTarget, blockEntity, stateInformation))
									{
										return true; //pass this if the blockPartialAttachTargets don't include these cards
									}
								}
							}
						}
					}
				}
			}

			// False when every parent had block effects that allowed none of the routes above, or
			// when no comparison entities remain.
			return false;
		}

		private bool HasActionProperties(List<MatchEntity> comparisonEntities, MatchEntity selfEntity, StateInformation stateInformation)
		{
			bool returnValue = false;
			foreach (MatchEntity comparisonEntity in comparisonEntities)
			{
				if (comparisonEntity is CardEntity comparisonCard)
				{
					bool hasActions = false;
					foreach (MatchAction action in comparisonCard.GetAllActions())
					{
						// Only attacks are considered; with an empty actionProperties list any
						// attack qualifies.
						if (action.actionType == ActionType.Attack)
						{
							bool hasProperties = true;
							// Properties listed before AnyAttack must still be present: with
							// [AnyAttack, X] any attack qualifies, while with [X, AnyAttack] the
							// attack must carry X.
							foreach (ActionProperties actionProperty in actionProperties)
							{
								//We are not concerned about what attacks actions the comparison card has since we want to find if ANY action has the properties
								if (actionProperty == ActionProperties.AnyAttack)
									break;

								//verification that this attack has all the desired properties
								if (!action.actionProperties.Contains(actionProperty))
								{
									hasProperties = false;
									break;
								}
							}

							if (hasProperties)
							{
								hasActions = true;
								break;
							}
						}
					}
					if (hasActions)
					{
						returnValue = true;
						//if we don't need all, we can return early. Otherwise check all.
						if (anyMatch)
							break;
					}

					if (!anyMatch && !hasActions)
					{
						returnValue = false;
						break; //early return, since we needed all and this one didn't match. No reason to continue.
					}
				}
			}

			return returnValue;
		}

		private bool HasRuleBox(List<MatchEntity> comparisonEntities, MatchEntity selfEntity, StateInformation stateInformation)
		{
			bool foundRuleBoxCard = false;
			foreach (MatchEntity comparisonEntity in comparisonEntities)
			{
				if (comparisonEntity is CardEntity comparisonCard)
				{
					bool hasRuleBox = comparisonCard.HasRuleBox();

					if (hasRuleBox)
					{
						foundRuleBoxCard = true;

						//if we don't need all, we can return early. Otherwise check all.
						if (anyMatch)
							break;
					}

					if (!anyMatch && !hasRuleBox)
					{
						foundRuleBoxCard = false;
						break; //early return, since we needed all and this one didn't match. No reason to continue.
					}
				}
			}

			return foundRuleBoxCard;
		}

		private bool LastCardInPosition(List<MatchEntity> comparisonEntities, StateInformation stateInformation)
		{
			// Requires exactly one entity; a null list also fails, because the null-conditional
			// count is then null rather than 1.
			if (entityPosition == EntityPosition.NONE || comparisonEntities?.Count != 1)
				return false;

			MatchEntity comparisonEntity = comparisonEntities[0];

			int numberOfCardsInPosition = 0;
			// The hand is chosen by isPlayer1. Example: if the card is in a hand that holds 1
			// card, it is the last one and the check is true; a card outside the hand passes only
			// when that hand is empty.
			if (entityPosition == EntityPosition.Hand)
			{
				if (comparisonEntity.isPlayer1)
				{
					numberOfCardsInPosition = stateInformation.matchOperation.workingBoard.p1Hand.Count;
				}
				else
				{
					numberOfCardsInPosition = stateInformation.matchOperation.workingBoard.p2Hand.Count;
				}

				if (MatchUtils.IsHand(comparisonEntity.currentPos))
				{
					return numberOfCardsInPosition == 1;
				}
				else
				{
					return numberOfCardsInPosition == 0;
				}
			}

			// Any position other than Hand (NONE has already returned false) throws instead of
			// returning a value.
			throw new ArgumentOutOfRangeException(nameof(entityPosition), "Position " + entityPosition + " needs to be added to the list of cases to handle for the LastCardInPosition CardConditional.");
		}

		private bool CanWorkOutOfPlay(List<MatchEntity> comparisonEntities, MatchEntity selfEntity, StateInformation stateInformation)
		{
			bool returnValue = false;
			foreach (MatchEntity comparisonEntity in comparisonEntities)
			{
				if (comparisonEntity is CardEntity comparisonCard)
				{
					// A card counts when any of its use actions is a CardAction with
					// worksOutOfPlay set.
					bool successfulMatch = comparisonCard.GetUseActions(stateInformation).Any(x => x is CardAction action && action.worksOutOfPlay);
					if (successfulMatch)
					{
						returnValue = true;
						continue;
					}
				}
				returnValue = false;
			}
			return returnValue;
		}

		private bool MovementOnSpecifiedPlayersLastTurnMatches(List<MatchEntity> comparisonEntities, MatchEntity selfEntity, StateInformation stateInformation)
		{
			bool movementMatches = false;

			// The player category resolves to an ID; any ID other than player1's owner ID selects
			// player2.
			string playerID = MatchUtils.GetPlayerIdByCategory(player, selfEntity, stateInformation);
			PlayerEntity comparedPlayer = playerID == stateInformation.matchOperation.workingBoard.player1.ownerPlayerId
				? stateInformation.matchOperation.workingBoard.player1
				: stateInformation.matchOperation.workingBoard.player2;

			// Compared against the board's TotalTurnCount; if the chosen player's last played turn
			// equals it, the check fails before any card is examined.
			int totalTurnCount = stateInformation.matchOperation.workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.TotalTurnCount);

			// We are checking for the player who it is not the player's last turn
			if (comparedPlayer.lastTurnPlayed == totalTurnCount)
				return false;

			foreach (MatchEntity comparisonEntity in comparisonEntities)
			{
				if (comparisonEntity is CardEntity comparisonCard)
				{
					// Every card needs a history entry moving from entityPosition to
					// secondaryPosition on that player's last played turn; for example,
					// lastTurnPlayed 7 accepts only a matching move with turnMoved 7. Non-card
					// entities are skipped, and a group without cards gives false.
					bool successfulMovement = comparisonCard.cardMovementHistory
						.Any(movement => movement.newPosition == secondaryPosition
							&& movement.previousPosition == entityPosition
							&& movement.turnMoved == comparedPlayer.lastTurnPlayed);
					if (!successfulMovement)
					{
						return false;
					}
					movementMatches = true;
				}
			}

			return movementMatches;
		}

		public override void PopulateConditionalsForParameters(ConditionParameters result)
		{
			// Contributes this conditional's type to the parameter conditionals collected in
			// result.
			result.parameterConditionals.Add(conditionalType);
		}
	}
}
