/*
 * Carries the context for one match operation, triggering event or queued action, and maps entity
 * categories to the entities that fill them. A category can hold entity IDs, which are looked up
 * on the operation's working board, or direct entity references, and ID entries win when both
 * exist. Parent categories such as TargetedEntity and CoinFlipEntity come with player and opponent
 * categories that are set and cleared together. PlayerInputIsBlocked also records a blocked-action
 * modification on the operation when it finds a block.
 */
using System.Collections.Generic;
namespace MatchLogic
{
	public class StateInformation
	{
		public readonly MatchEvent? triggerEvent;
		public readonly MatchOperation? matchOperation;
		public readonly QueuedAction? currentAction;
		public readonly bool autoSelect;

		public readonly BoardPos actionOriginPos;

		public int statusEffectPasses = 0;

		public bool isActionOutcome = false;

		public bool isGameActive = false;
		public bool passPrivateConditions = false;

		public Dictionary<string, string>? modcRestoreEffectIDMappings;

		public AppliedStatusEffectAction? currentEffectCheck { get; private set; }

		public Dictionary<EntityCategory, List<string>> EntityCategoryIDList { get { return _entityCategoryIDList; } }

		public HashSet<AppliedStatusEffect> runningEffectChecks = new HashSet<AppliedStatusEffect>();
		/// <summary>
		/// Kept apart from the ID map. GetEntitiesByCategory reads this map only when the ID map
		/// has no non-empty list for the category.
		/// </summary>
		private Dictionary<EntityCategory, List<string>> _entityCategoryIDList = new Dictionary<EntityCategory, List<string>>();
		private Dictionary<EntityCategory, List<MatchEntity>> _entityCategoryReferenceMap = new Dictionary<EntityCategory, List<MatchEntity>>();
		public StateInformation() { }
		/// <summary>
		/// Fills categories from whichever sources are non-null. A missing operation origin or
		/// target still stores a one-entry ID list rather than leaving the category unset.
		/// </summary>
		public StateInformation(MatchOperation? matchOperation, MatchEvent? triggerEvent = null, QueuedAction? currentAction = null)
		{
			this.matchOperation = matchOperation;
			this.triggerEvent = triggerEvent;
			this.currentAction = currentAction;
			//Set category IDs
			if (matchOperation != null)
			{
				SetEntityCategory(EntityCategory.OperationOrigin, matchOperation.operationOrigin?.entityID ?? "");
				SetEntityCategory(EntityCategory.OperationTarget, matchOperation.operationTarget?.entityID ?? "");
			}
			if (triggerEvent != null)
			{
				SetEntityCategory(EntityCategory.EventTrigger, triggerEvent.triggerEntityID);
				SetEntityCategory(EntityCategory.EventTarget, triggerEvent.targetEntityID);
			}
			if (currentAction != null)
			{
				SetEntityCategory(EntityCategory.ActionEntity, currentAction.parentEntityID);
				// Stays at its default when there is no action or the action has no parent entity.
				actionOriginPos = currentAction.parentEntity?.currentPos ?? default;
			}

			isGameActive = MatchUtils.IsGameActive(matchOperation);
		}

		public void SetCurrentStatusEffectCheck(AppliedStatusEffectAction appliedStatusEffect)
		{
			this.currentEffectCheck = appliedStatusEffect;
		}

		/// <summary>
		/// Reuses any existing list for the category and replaces its contents with exactly one ID.
		/// </summary>
		public void SetEntityCategory(EntityCategory category, string entityID)
		{
			if (!_entityCategoryIDList.ContainsKey(category))
			{
				_entityCategoryIDList.Add(category, new List<string>());
			}

			_entityCategoryIDList[category].Clear();
			_entityCategoryIDList[category].Add(entityID);
		}

		/// <summary>
		/// Stores the caller's list object itself, so later changes to that list show through here,
		/// and ClearEntityCategory will empty it. The empty list created just above is overwritten
		/// at once.
		/// </summary>
		public void SetEntityCategory(EntityCategory category, List<string> entityIDs)
		{
			if (!_entityCategoryIDList.ContainsKey(category))
			{
				_entityCategoryIDList.Add(category, new List<string>());
			}

			_entityCategoryIDList[category] = entityIDs;
		}

		/// <summary>
		/// Writes only to the reference map. An ID entry for the same category still hides this
		/// reference in GetEntitiesByCategory.
		/// </summary>
		public void SetEntityCategory(EntityCategory category, MatchEntity matchEntity)
		{
			if (!_entityCategoryReferenceMap.ContainsKey(category))
			{
				_entityCategoryReferenceMap.Add(category, new List<MatchEntity>());
			}
			_entityCategoryReferenceMap[category].Clear();
			_entityCategoryReferenceMap[category].Add(matchEntity);
		}

		/// <summary>
		/// Example: with IDs ["a"] and a stored reference X, this returns only the board's entity
		/// for "a". The ID path needs matchOperation to be non-null.
		/// </summary>
		public List<MatchEntity> GetEntitiesByCategory(EntityCategory category)
		{
			//Search through the entity IDs first
			if (_entityCategoryIDList.TryGetValue(category, out List<string>? entityIDs) && entityIDs.Count > 0)
			{
				//We can assume that this will not return nullish since entityIDs aren't nullable
				List<MatchEntity> entities = new List<MatchEntity>();
				foreach (var id in entityIDs)
				{
					entities.Add(matchOperation!.workingBoard.GetEntityByID(id)!);
				}
                return entities;
			}
			//Otherwise check the object references
			if(_entityCategoryReferenceMap.TryGetValue(category, out List<MatchEntity>? entities_) && entities_.Count > 0)
			{
				//We can assume that this will not return nullish since entityList aren't nullable
				List<MatchEntity> entityList = new List<MatchEntity>();
				// Copies into a new list, so callers cannot change the stored references.
				foreach (MatchEntity? entity in entities_)
				{
					entityList.Add(entity);
				}
				return entityList;
			}

			// Neither map has a non-empty list, so an empty list is returned, not null.
			return new List<MatchEntity>();
		}

		/// <summary>
		/// Empties the lists but keeps their keys. Empty lists are skipped on lookup, so the
		/// category then reads as empty.
		/// </summary>
		public void ClearEntityCategory(EntityCategory entityCategory)
		{
			if (_entityCategoryIDList.ContainsKey(entityCategory))
			{
				_entityCategoryIDList[entityCategory].Clear();
			}
			if (_entityCategoryReferenceMap.ContainsKey(entityCategory))
			{
				_entityCategoryReferenceMap[entityCategory].Clear();
			}
		}

		/// <summary>
		/// Removes the keys entirely, unlike ClearEntityCategory.
		/// </summary>
		public void ClearAllCategories()
		{
			_entityCategoryIDList.Clear();
			_entityCategoryReferenceMap.Clear();
		}

		/// <summary>
		/// Clears a parent category together with its player and opponent categories. Any other
		/// category is only logged as an error and nothing is cleared.
		/// </summary>
		public void ResetParentEntityCategory(EntityCategory entityCategory)
		{
			switch (entityCategory)
			{
				case EntityCategory.TargetedEntity:
				ClearEntityCategory(EntityCategory.TargetedEntity);
				ClearEntityCategory(EntityCategory.TargetedEntityPlayer);
				ClearEntityCategory(EntityCategory.TargetedEntityOpponent);
				return;

				case EntityCategory.CoinFlipEntity:
				ClearEntityCategory(EntityCategory.CoinFlipEntity);
				ClearEntityCategory(EntityCategory.CoinFlipPlayer);
				ClearEntityCategory(EntityCategory.CoinFlipOpponent);
				return;

				default:
				PelnetorServiceLogger.Log($"Unable to reset EntityCategory {entityCategory} in StateInformation. No case set.", PelnetorServiceLogger.LogLevel.ERROR);
				return;
			}
		}

		public void UpdateParentEntityCategory(EntityCategory entityCategory, bool isBoardEntity, bool isPlayer1, string entityId)
		{
			// A null or empty ID leaves all earlier values in place.
			if (string.IsNullOrEmpty(entityId)) return;
			switch (entityCategory)
			{
				case EntityCategory.TargetedEntity:
				{
					SetEntityCategory(EntityCategory.TargetedEntity, entityId);
					// Here isPlayer1 alone decides which board player becomes "Player", and the
					// other one becomes "Opponent". isBoardEntity is ignored in this case.
					if (isPlayer1)
					{
						SetEntityCategory(EntityCategory.TargetedEntityPlayer, matchOperation!.workingBoard!.player1.entityID);
						SetEntityCategory(EntityCategory.TargetedEntityOpponent, matchOperation.workingBoard.player2.entityID);
					}
					else
					{
						SetEntityCategory(EntityCategory.TargetedEntityPlayer, matchOperation!.workingBoard!.player2.entityID);
						SetEntityCategory(EntityCategory.TargetedEntityOpponent, matchOperation.workingBoard.player1.entityID);
					}
					return;
				}
				case EntityCategory.CoinFlipEntity:
				{
					SetEntityCategory(EntityCategory.CoinFlipEntity, entityId);
					// For a board entity, the player side comes from the operation's own player
					// rather than from isPlayer1, and the opponent is the other board player.
					if (isBoardEntity)
					{
						SetEntityCategory(EntityCategory.CoinFlipPlayer, matchOperation!.operationPlayer!.entityID);
						SetEntityCategory(EntityCategory.CoinFlipOpponent, matchOperation!.operationPlayer!.isPlayer1 ? matchOperation!.workingBoard.player2.entityID : matchOperation!.workingBoard.player1.entityID);
					}
					else
					{
						if (isPlayer1)
						{
							SetEntityCategory(EntityCategory.CoinFlipPlayer, matchOperation!.workingBoard!.player1.entityID);
							SetEntityCategory(EntityCategory.CoinFlipOpponent, matchOperation.workingBoard.player2.entityID);
						}
						else
						{
							SetEntityCategory(EntityCategory.CoinFlipPlayer, matchOperation!.workingBoard!.player2.entityID);
							SetEntityCategory(EntityCategory.CoinFlipOpponent, matchOperation.workingBoard.player1.entityID);
						}
					}

					return;
				}
				default:
				PelnetorServiceLogger.Log($"Unable to update EntityCategory {entityCategory} in StateInformation. No case set.", PelnetorServiceLogger.LogLevel.ERROR);
				return;
			}
		}

		/// <summary>
		/// Picks the board player for the requested side and checks its active BlockPlayerInput
		/// effects in order. The first effect whose conditions pass adds a
		/// BlockedActionModification to the operation and ends the search. Because of this, each
		/// blocked call records another modification.
		/// </summary>
		public bool PlayerInputIsBlocked(bool isForPlayer1)
		{
			PlayerEntity player = isForPlayer1 ? matchOperation!.workingBoard!.player1 : matchOperation!.workingBoard!.player2;
			List<AppliedStatusEffect> blockInputs = matchOperation.workingBoard!.GetActiveStatusEffectsByType(typeof(BlockPlayerInput), player, this);
			foreach (AppliedStatusEffect effect in blockInputs)
			{
				if (effect.statusEffect is BlockPlayerInput blockInput)
				{
					if (blockInput.DoesIncomingMeetConditions(player, this))
					{
						//Send a status effect update event to keep the client in sync
						BlockedActionModification mod = new BlockedActionModification(matchOperation!);
						mod.AddBlockedDelta(player, matchOperation, effect);
						matchOperation.AddModification(mod);
						return true;
					}
				}
			}
			// No block effect matched, or none were active.
			return false;
		}

		public bool IsRuleSet2023()
		{
			// Gives false when the working board is null.
			return matchOperation!.GetWorkingBoard()?.IsRuleSet2023 ?? false;
		}
	}
}
