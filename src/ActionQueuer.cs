/*
 * Builds ordered lists of QueuedAction entries for a match. Given a MatchEvent, QueueActions
 * collects the valid board-level actions, then the valid triggered actions of card and player
 * entities visited in a fixed board-position order, sorts that batch by priority and merges it
 * into a list the caller supplies. The public Queue* methods turn one operation into a chain of
 * events, usually a before-event, the action entry itself and then the main event, and they check
 * rules through the injected IOperationRulesValidator first. When a check fails they return
 * without adding anything. Queuing is recursive: a triggered ability, trainer, attack or special
 * energy found inside QueueActions calls back into QueueActions, so nested chains land in the same
 * batch. Several methods read and write flags on the shared MatchOperation, so the end-turn,
 * checkup and start-turn methods work as a sequence in which each step sets the flag for the next.
 */
using System;
using System.Collections.Generic;

namespace MatchLogic
{
	public class ActionQueuer : IActionQueuer
	{
		/// <summary>
		/// QueueDebug skips the UseDebug rule check for an action with exactly this name. The
		/// availability check still applies to it.
		/// </summary>
		private const string ForceWinDebugActionName = "ForceWin";

		/// <summary>
		/// Shared operation state. Its workingBoard is the board every lookup here reads, and its
		/// flags and checkUpAbilityCards list are written by the attack and between-turn methods.
		/// </summary>
		private readonly MatchOperation _matchOperation;

		/// <summary>
		/// Consulted only on the paths where a rule must pass. A false result makes the calling
		/// method return with the target list unchanged.
		/// </summary>
		private readonly IOperationRulesValidator _operationRulesValidator;

		public ActionQueuer(MatchOperation matchOperation, IOperationRulesValidator operationRulesValidator)
		{
			_matchOperation = matchOperation;
			_operationRulesValidator = operationRulesValidator;
		}

		/// <summary>
		/// Asks MatchEventTriggerGetter which events these modifications raise on the working
		/// board. Each event's actions are then appended to queueToAddTo in the order the events
		/// are returned, never in front.
		/// </summary>
		public void QueueActionsTriggeredByModifications(IEnumerable<ActionModification> modifications, List<QueuedAction> queueToAddTo)
		{
			var eventsTriggeredByModifications = new MatchEventTriggerGetter().GetEventsTriggeredByModifications(_matchOperation.workingBoard, modifications);
			foreach (var matchEvent in eventsTriggeredByModifications)
			{
				QueueActions(matchEvent, queueToAddTo);
			}
		}

		/// <summary>
		/// Gathers everything into a local batch first, so the priority sort covers only this
		/// event's actions plus whatever the nested Queue* calls add to that batch. It never
		/// touches entries already in addedActions. ignoredCard holds entity IDs whose
		/// card-triggered actions are skipped; null means nothing is skipped. toFront decides where
		/// the batch is merged.
		/// </summary>
		public void QueueActions(MatchEvent matchEvent, List<QueuedAction> addedActions, bool toFront = false, List<string> ignoredCard = null)
		{
			// The null-conditional reads let the log line run even when matchEvent or its trigger
			// entity is null.
			PelnetorServiceLogger.Log(string.Format("\nTrigger Event {0} from {1}", matchEvent?.matchEventType, matchEvent?.triggerEntity?.ToLogString()), PelnetorServiceLogger.LogLevel.LOG);

			var queuedActions = new List<QueuedAction>();
			// One StateInformation is built per call and shared by every IsValid check and every
			// status-effect update below. All of them therefore see the same operation and event.
			var stateInformation = new StateInformation(_matchOperation, matchEvent);
			// Board-level actions are checked before any entity's triggered actions, so they enter
			// the batch first; the sort later decides their final place.
			var gameActions = _matchOperation.workingBoard.boardEntity.GetAllActions();

			for (int i = 0, gameActionsCount = gameActions.Count; i < gameActionsCount; i++)
			{
				var matchAction = gameActions[i];
				if (matchAction.IsValid(_matchOperation.workingBoard.boardEntity, stateInformation))
				{
					PelnetorServiceLogger.Log("\tQueue Action " + matchAction.actionName, PelnetorServiceLogger.LogLevel.LOG);
					// The owner of a board-level action is the event's trigger entity. If the
					// event or its trigger entity is null, the board entity owns it instead.
					var entity = matchEvent?.triggerEntity ?? _matchOperation.workingBoard.boardEntity;
					queuedActions.Add(new QueuedAction(entity, matchAction, matchEvent, _matchOperation.workingBoard));
				}
			}

			// The visiting order of entities decides the order in which triggered actions enter
			// the batch before sorting. Two actions the sorter ranks equally may therefore still
			// depend on this order.
			foreach (var entity in GetEntitiesToCheckForTriggeredActionsInOrder(_matchOperation.workingBoard))
			{
				if (entity is CardEntity cardEntity)
				{
					// A card is skipped entirely when IsEarlierEvolutionDaldedor holds or its ID
					// is in ignoredCard. The continue also skips the status-effect update at the
					// end of this loop body for that card.
					if (IsEarlierEvolutionDaldedor(cardEntity) || IsIgnoredCard(cardEntity, ignoredCard))
					{
						continue;
					}

					var triggeredActions = cardEntity.GetTriggeredActions(true, stateInformation);
					triggeredActions.ForEach(action =>
					{
						// A card's triggered action counts only if it is flagged worksOutOfPlay or
						// the card is in play. It must then also pass IsValid against the card.
						if (action.worksOutOfPlay || cardEntity.IsInPlay())
						{
							if (action.IsValid(entity, stateInformation))
							{
								PelnetorServiceLogger.Log("\tQueue triggered action " + action.actionName, PelnetorServiceLogger.LogLevel.LOG);
								// Each route passes isTriggered as true where the method takes it.
								// The rule-validator checks in those methods are skipped, and
								// triggered metadata is set on the event instead. Trainer and
								// Stadium both go through QueueUseTrainer. Any other action type
								// is not queued.
								switch (action.actionType)
								{
									case ActionType.Ability:
										QueueAbility(true, action, cardEntity, matchEvent.triggerEntity, queuedActions, matchEvent.targetEntity);
										break;
									case ActionType.Trainer:
									case ActionType.Stadium:
										QueueUseTrainer(true, action, cardEntity, matchEvent.triggerEntity, matchEvent.targetEntity, queuedActions);
										break;
									case ActionType.Attack:
										QueueAttack(true, action, cardEntity, matchEvent.triggerEntity, queuedActions);
										break;
									case ActionType.SpecialEnergy:
										QueueSpecialEnergyTrigger(action, cardEntity, matchEvent.triggerEntity, queuedActions);
										break;
									case ActionType.Game:
										QueueUseGameAction(action, cardEntity, queuedActions);
										break;
								}
							}
						}
					});
				}
				else if (entity is PlayerEntity playerEntity)
				{
					// Player entities get no in-play filter. Only Ability, Trainer, Attack and
					// SpecialEnergy have cases here, so a player's Stadium or Game action is not
					// queued.
					playerEntity.GetTriggeredActions().ForEach(action =>
					{
						if (action.IsValid(entity, stateInformation))
						{
							PelnetorServiceLogger.Log("\tQueue triggered action " + action.actionName, PelnetorServiceLogger.LogLevel.LOG);
							switch (action.actionType)
							{
								case ActionType.Ability:
									QueueAbility(true, action, playerEntity, matchEvent.triggerEntity, queuedActions, matchEvent.targetEntity);
									break;
								case ActionType.Trainer:
									QueueUseTrainer(true, action, playerEntity, matchEvent.triggerEntity, matchEvent.targetEntity, queuedActions);
									break;
								case ActionType.Attack:
									QueueAttack(true, action, playerEntity, matchEvent.triggerEntity, queuedActions);
									break;
								case ActionType.SpecialEnergy:
									QueueSpecialEnergyTrigger(action, playerEntity, matchEvent.triggerEntity, queuedActions);
									break;
							}
						}
					});
				}

				// Runs for every visited entity that was not skipped above, card or player. Status
				// effects are updated with the same StateInformation used for validation.
				var statusEffectUpdater = new StatusEffectUpdater();
				statusEffectUpdater.UpdateStatusEffectsEnabledStateForEntity(stateInformation, entity);
			}

			// The whole batch is sorted, including chains that the nested Queue* calls built in
			// before/action/after order. Their final positions follow QueuedActionSorter.
			QueuedActionSorter.SortByPriority(queuedActions);
			QueueActions(addedActions, queuedActions, toFront);
		}

		/// <summary>
		/// Merges a batch into a target list. With queueInFront and a non-empty target, the batch
		/// goes in starting at index 1, after the head entry: [A,B] plus [X,Y] gives [A,X,Y,B].
		/// Otherwise it is appended, giving [A,B,X,Y]. An empty target always takes the append
		/// path, since InsertRange at index 1 on an empty list would throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void QueueActions(List<QueuedAction> toQueueInto, List<QueuedAction> toQueue, bool queueInFront)
		{
			if (queueInFront && toQueueInto.Count > 0)
			{
				toQueueInto.InsertRange(1, toQueue);
			}
			else
			{
				toQueueInto.AddRange(toQueue);
			}
		}

		/// <summary>
		/// Iterator method: the retriever is created and queried only when the caller's foreach
		/// starts, not when this method is called. Entities are yielded position by position,
		/// following the key order of the grouped result returned for the array below.
		/// </summary>
		private IEnumerable<MatchEntity> GetEntitiesToCheckForTriggeredActionsInOrder(MatchBoard matchBoard)
		{
			// Order used: board, the players, visible then hidden pending zones, actives, benches,
			// stadium, hands, decks, discards, lost zones, prizes. At each level player 1 comes
			// before player 2.
			var boardPositionsWithTriggeredActionsOrder = new[]
			{
				BoardPos.Board,
				BoardPos.Player1,
				BoardPos.Player2,
				BoardPos.Player1VisiblePending,
				BoardPos.Player2VisiblePending,
				BoardPos.Player1HiddenPending,
				BoardPos.Player2HiddenPending,
				BoardPos.Player1Active,
				BoardPos.Player2Active,
				BoardPos.Player1Bench,
				BoardPos.Player2Bench,
				BoardPos.BoardStadium,
				BoardPos.Player1Hand,
				BoardPos.Player2Hand,
				BoardPos.Player1Deck,
				BoardPos.Player2Deck,
				BoardPos.Player1Discard,
				BoardPos.Player2Discard,
				BoardPos.Player1LostZone,
				BoardPos.Player2LostZone,
				BoardPos.Player1Prize,
				BoardPos.Player2Prize
			};

			var matchBoardEntityRetriever = new MatchBoardEntityRetriever(matchBoard);
			var entitiesInOrder = matchBoardEntityRetriever.GetReferenceToAllEntitiesAtPositionsGroupedByPosition(boardPositionsWithTriggeredActionsOrder);
			foreach (var boardPos in entitiesInOrder.Keys)
			{
				foreach (var entity in entitiesInOrder[boardPos])
				{
					yield return entity;
				}
			}
		}

		#region Specific Queue Functions
		/// <summary>
		/// Each event carries the action's actionGuid. A player-chosen ability (isTriggered false)
		/// must pass SelectAbility, then Ability, then VStarAbility if it is a CardAction with that
		/// property. Every path, triggered or not, then requires the ability not to be blocked on a
		/// card and the action to be available. Queued order: triggers of BeforeUsingAbility, the
		/// ability entry, then triggers of UsingAbility.
		/// </summary>
		public void QueueAbility(bool isTriggered, MatchAction selectedAction, MatchEntity fromEntity, MatchEntity triggerEntity, List<QueuedAction> addedActions, MatchEntity targetEntity = null)
		{
			// Both events are built before any check, because the rule and availability checks
			// take abilityEvent as input.
			var beforeAbilityOperation = _matchOperation.CreateEvent(MatchEventType.BeforeUsingAbility, triggerEntity, _matchOperation.operationPlayer, targetEntity, BoardPos.NONE, selectedAction.actionGuid);
			var abilityEvent = _matchOperation.CreateEvent(MatchEventType.UsingAbility, triggerEntity, _matchOperation.operationPlayer, targetEntity, BoardPos.NONE, selectedAction.actionGuid);

			if (!isTriggered)
			{
				if (!_operationRulesValidator.CheckOperationRules(RuleType.SelectAbility, abilityEvent))
				{
					return;
				}

				if (!_operationRulesValidator.CheckOperationRules(RuleType.Ability, abilityEvent))
				{
					return;
				}

				// Only CardAction exposes actionProperties, so other MatchAction kinds never reach
				// the VStarAbility rule.
				if (selectedAction is CardAction cardAction && cardAction.actionProperties.Contains(ActionProperties.VStarAbility) && !_operationRulesValidator.CheckOperationRules(RuleType.VStarAbility, abilityEvent))
				{
					return;
				}
			}

			// The blocked check applies to triggered abilities too, so a blocked ability is
			// dropped even when queued from QueueActions.
			if (fromEntity is CardEntity cardEntity && cardEntity.IsAbilityBlocked(selectedAction.actionName))
			{
				return;
			}

			if (!_matchOperation.IsActionAvailable(selectedAction, fromEntity, abilityEvent))
			{
				return;
			}

			// Metadata is written only once every check has passed, so a rejected triggered
			// ability leaves the event untouched.
			if(isTriggered)
			{
				_matchOperation.SetTriggeredActionMetaData(selectedAction, triggerEntity, abilityEvent);
			}
			
			QueueActions(beforeAbilityOperation, addedActions);
			addedActions.Add(new QueuedAction(fromEntity, selectedAction, abilityEvent, _matchOperation.workingBoard));
			QueueActions(abilityEvent, addedActions);
		}

		public void QueueUseTrainer(bool isTriggered, MatchAction selectedAction, MatchEntity fromEntity, MatchEntity triggerEntity, MatchEntity targetEntity, List<QueuedAction> addedActions)
		{
			// CheckForActionReplacement takes selectedAction by ref and may reassign it. The
			// events below read selectedAction after this call, so they carry the guid of whatever
			// action it holds then.
			var replacedAction = _matchOperation.CheckForActionReplacement(ref selectedAction, fromEntity);
			var attemptToPlayTrainerEvent = _matchOperation.CreateEvent(MatchEventType.AttemptToPlayTrainer, triggerEntity, _matchOperation.operationPlayer, targetEntity, BoardPos.NONE, selectedAction.actionGuid);
			var beforeUseTrainerEvent = _matchOperation.CreateEvent(MatchEventType.BeforePlayingTrainer, triggerEntity, _matchOperation.operationPlayer, targetEntity, BoardPos.NONE, selectedAction.actionGuid);
			var usedTrainerEvent = _matchOperation.CreateEvent(MatchEventType.PlayingTrainer, triggerEntity, _matchOperation.operationPlayer, targetEntity, BoardPos.NONE, selectedAction.actionGuid);
			
			// Rule checks depend on the card's current format. A supporter needs PlayTrainer and
			// PlaySupporter, a stadium only UseStadium, and an item or TrainerItemDaldedor
			// PlayTrainer and PlayItem. Other formats go straight to the availability check, which
			// also receives replacedAction.
			if (!isTriggered && fromEntity is CardEntity fromCardEntity)
			{
				var cardFormat = fromCardEntity.GetCardFormat(_matchOperation.workingBoard);
				if (cardFormat == CardFormat.TrainerSupporter)
				{
					if (!_operationRulesValidator.CheckOperationRules(RuleType.PlayTrainer, usedTrainerEvent) || !_operationRulesValidator.CheckOperationRules(RuleType.PlaySupporter, usedTrainerEvent))
					{
						return;
					}
				}

				if (cardFormat == CardFormat.TrainerStadium)
				{
					if (!_operationRulesValidator.CheckOperationRules(RuleType.UseStadium, usedTrainerEvent))
					{
						return;
					}
				}

				if (cardFormat == CardFormat.TrainerItem || cardFormat == CardFormat.TrainerItemDaldedor)
				{
					if (!_operationRulesValidator.CheckOperationRules(RuleType.PlayTrainer, usedTrainerEvent) || !_operationRulesValidator.CheckOperationRules(RuleType.PlayItem, usedTrainerEvent))
					{
						return;
					}
				}
				if (!_matchOperation.IsActionAvailable(selectedAction, fromEntity, usedTrainerEvent, replacedAction))
				{
					return;
				}
			}
			else //if its triggered, we dont need to check state for availability
			{
				// This branch also runs for a player-initiated trainer whose fromEntity is not a
				// CardEntity. That case gets no rule or availability check.
				_matchOperation.SetTriggeredActionMetaData(selectedAction, triggerEntity, usedTrainerEvent);
			}

			// Queued order: triggers of AttemptToPlayTrainer, then BeforePlayingTrainer, then the
			// trainer entry, then triggers of PlayingTrainer.
			QueueActions(attemptToPlayTrainerEvent, addedActions);
			QueueActions(beforeUseTrainerEvent, addedActions);
			addedActions.Add(new QueuedAction(fromEntity, selectedAction, usedTrainerEvent, _matchOperation.workingBoard));
			QueueActions(usedTrainerEvent, addedActions);
		}

		/// <summary>
		/// Both events target operationTarget rather than a parameter. A player-chosen attack must
		/// pass the Attack rule and availability, then GXAttack or VStarAttack when the CardAction
		/// has those properties. Triggered attacks skip all of that and only receive metadata.
		/// </summary>
		public void QueueAttack(bool isTriggered, MatchAction selectedAction, MatchEntity fromEntity, MatchEntity triggerEntity, List<QueuedAction> addedActions)
		{
			var beforeAttackMatchEvent = _matchOperation.CreateEvent(MatchEventType.BeforeAttacking, triggerEntity, _matchOperation.operationPlayer, _matchOperation.operationTarget, BoardPos.NONE, selectedAction.actionGuid);
			var attackMatchEvent = _matchOperation.CreateEvent(MatchEventType.Attacking, triggerEntity, _matchOperation.operationPlayer, _matchOperation.operationTarget, BoardPos.NONE, selectedAction.actionGuid);

			if (!isTriggered)
			{
				if (!_operationRulesValidator.CheckOperationRules(RuleType.Attack, attackMatchEvent) || !_matchOperation.IsActionAvailable(selectedAction, fromEntity, attackMatchEvent))
				{
					return;
				}

				if (selectedAction is CardAction cardAction && cardAction.actionProperties.Contains(ActionProperties.GxAttack) && !_operationRulesValidator.CheckOperationRules(RuleType.GXAttack, attackMatchEvent))
				{
					return;
				}

				if (selectedAction is CardAction cardAction2 && cardAction2.actionProperties.Contains(ActionProperties.VStarAttack) && !_operationRulesValidator.CheckOperationRules(RuleType.VStarAttack, attackMatchEvent))
				{
					return;
				}

				// Set only on the player-chosen path and only after every check passed, so a
				// rejected or triggered attack leaves the end-turn state untouched.
				_matchOperation.shouldQueueEndTurnEvents = true;
				_matchOperation.endTurnReason = EndTurnReason.UsedAttack;
			}
			else
			{
				_matchOperation.SetTriggeredActionMetaData(selectedAction, triggerEntity, attackMatchEvent);
			}

			// Queued order: triggers of BeforeAttacking, the attack entry, then triggers of
			// Attacking.
			QueueActions(beforeAttackMatchEvent, addedActions);
			addedActions.Add(new QueuedAction(fromEntity, selectedAction, attackMatchEvent, _matchOperation.workingBoard));
			QueueActions(attackMatchEvent, addedActions);
		}

		public void QueueBeforeKOEffects(List<QueuedAction> actionQueue)
		{
			// Raises a BeforeKnockoutCheck event for each active (when present) and each bench
			// entity, starting with the operating player's side. If player 2 is operating, the
			// order is p2 active, p2 bench, p1 active, p1 bench. These events are built directly
			// rather than through CreateEvent, so only the type, trigger entity and its ID are
			// set. Each call appends, so results stay grouped per entity in that order.
			if (_matchOperation.operationPlayer.isPlayer1)
			{
				var p1ActiveEntity = _matchOperation.workingBoard.p1Active;
				if (p1ActiveEntity != null)
				{
					var beforeKOCheckMatchEvent = new MatchEvent()
					{
						matchEventType = MatchEventType.BeforeKnockoutCheck,
						triggerEntity = p1ActiveEntity,
						triggerEntityID = p1ActiveEntity.entityID,
					};
					QueueActions(beforeKOCheckMatchEvent, actionQueue);
				}

				foreach (var entity in _matchOperation.workingBoard.p1Bench)
				{
					var beforeKOCheckMatchEvent = new MatchEvent()
					{
						matchEventType = MatchEventType.BeforeKnockoutCheck,
						triggerEntity = entity,
						triggerEntityID = entity.entityID,
					};
					QueueActions(beforeKOCheckMatchEvent, actionQueue);
				}

				var p2ActiveEntity = _matchOperation.workingBoard.p2Active;
				if (p2ActiveEntity != null)
				{
					var beforeKOCheckMatchEvent = new MatchEvent()
					{
						matchEventType = MatchEventType.BeforeKnockoutCheck,
						triggerEntity = p2ActiveEntity,
						triggerEntityID = p2ActiveEntity.entityID,
					};
					QueueActions(beforeKOCheckMatchEvent, actionQueue);
				}

				foreach (var entity in _matchOperation.workingBoard.p2Bench)
				{
					var beforeKOCheckMatchEvent = new MatchEvent()
					{
						matchEventType = MatchEventType.BeforeKnockoutCheck,
						triggerEntity = entity,
						triggerEntityID = entity.entityID,
					};
					QueueActions(beforeKOCheckMatchEvent, actionQueue);
				}
			}
			else
			{
				var p2ActiveEntity = _matchOperation.workingBoard.p2Active;
				if (p2ActiveEntity != null)
				{
					var beforeKOCheckMatchEvent = new MatchEvent()
					{
						matchEventType = MatchEventType.BeforeKnockoutCheck,
						triggerEntity = p2ActiveEntity,
						triggerEntityID = p2ActiveEntity.entityID,
					};
					QueueActions(beforeKOCheckMatchEvent, actionQueue);
				}

				foreach (var entity in _matchOperation.workingBoard.p2Bench)
				{
					var beforeKOCheckMatchEvent = new MatchEvent()
					{
						matchEventType = MatchEventType.BeforeKnockoutCheck,
						triggerEntity = entity,
						triggerEntityID = entity.entityID,
					};
					QueueActions(beforeKOCheckMatchEvent, actionQueue);
				}

				var p1ActiveEntity = _matchOperation.workingBoard.p1Active;
				if (p1ActiveEntity != null)
				{
					var beforeKOCheckMatchEvent = new MatchEvent()
					{
						matchEventType = MatchEventType.BeforeKnockoutCheck,
						triggerEntity = p1ActiveEntity,
						triggerEntityID = p1ActiveEntity.entityID,
					};
					QueueActions(beforeKOCheckMatchEvent, actionQueue);
				}

				foreach (var entity in _matchOperation.workingBoard.p1Bench)
				{
					var beforeKOCheckMatchEvent = new MatchEvent()
					{
						matchEventType = MatchEventType.BeforeKnockoutCheck,
						triggerEntity = entity,
						triggerEntityID = entity.entityID,
					};
					QueueActions(beforeKOCheckMatchEvent, actionQueue);
				}
			}
		}

		//Queue both player's koCheck events after
		public void QueueKOCheck(List<QueuedAction> actionQueue)
		{
			// Same event shape as QueueBeforeKOEffects, but with the opposite side order: the
			// operating player's opponent is checked first. If player 1 is operating, the order is
			// p2 active, p2 bench, p1 active, p1 bench.
			if (_matchOperation.operationPlayer.isPlayer1)
			{
				var p2ActiveEntity = _matchOperation.workingBoard.p2Active;
				if (p2ActiveEntity != null)
				{
					var koCheckMatchEvent = new MatchEvent()
					{
						matchEventType = MatchEventType.KnockoutCheck,
						triggerEntity = p2ActiveEntity,
						triggerEntityID = p2ActiveEntity.entityID,
					};
					QueueActions(koCheckMatchEvent, actionQueue);
				}

				foreach (var entity in _matchOperation.workingBoard.p2Bench)
				{
					var koCheckMatchEvent = new MatchEvent()
					{
						matchEventType = MatchEventType.KnockoutCheck,
						triggerEntity = entity,
						triggerEntityID = entity.entityID,
					};
					QueueActions(koCheckMatchEvent, actionQueue);
				}

				var p1ActiveEntity = _matchOperation.workingBoard.p1Active;
				if (p1ActiveEntity != null)
				{
					var koCheckMatchEvent = new MatchEvent()
					{
						matchEventType = MatchEventType.KnockoutCheck,
						triggerEntity = p1ActiveEntity,
						triggerEntityID = p1ActiveEntity.entityID,
					};
					QueueActions(koCheckMatchEvent, actionQueue);
				}

				foreach (var entity in _matchOperation.workingBoard.p1Bench)
				{
					var koCheckMatchEvent = new MatchEvent()
					{
						matchEventType = MatchEventType.KnockoutCheck,
						triggerEntity = entity,
						triggerEntityID = entity.entityID,
					};
					QueueActions(koCheckMatchEvent, actionQueue);
				}
			}
			else
			{
				var p1ActiveEntity = _matchOperation.workingBoard.p1Active;
				if (p1ActiveEntity != null)
				{
					var koCheckMatchEvent = new MatchEvent()
					{
						matchEventType = MatchEventType.KnockoutCheck,
						triggerEntity = p1ActiveEntity,
						triggerEntityID = p1ActiveEntity.entityID,
					};
					QueueActions(koCheckMatchEvent, actionQueue);
				}

				foreach (var entity in _matchOperation.workingBoard.p1Bench)
				{
					var koCheckMatchEvent = new MatchEvent()
					{
						matchEventType = MatchEventType.KnockoutCheck,
						triggerEntity = entity,
						triggerEntityID = entity.entityID,
					};
					QueueActions(koCheckMatchEvent, actionQueue);
				}

				var p2ActiveEntity = _matchOperation.workingBoard.p2Active;
				if (p2ActiveEntity != null)
				{
					var koCheckMatchEvent = new MatchEvent()
					{
						matchEventType = MatchEventType.KnockoutCheck,
						triggerEntity = p2ActiveEntity,
						triggerEntityID = p2ActiveEntity.entityID,
					};
					QueueActions(koCheckMatchEvent, actionQueue);
				}

				foreach (var entity in _matchOperation.workingBoard.p2Bench)
				{
					var koCheckMatchEvent = new MatchEvent()
					{
						matchEventType = MatchEventType.KnockoutCheck,
						triggerEntity = entity,
						triggerEntityID = entity.entityID,
					};
					QueueActions(koCheckMatchEvent, actionQueue);
				}
			}
		}

		public void QueueStartGameOperation(List<QueuedAction> addedActions)
		{
			PelnetorServiceLogger.Log("MatchLogicAdapter QueueStartGameOperation", PelnetorServiceLogger.LogLevel.LOG);
			// Three events are queued in a fixed order with no rule checks: StartGame,
			// StartingCoinFlip, StartingDeal. Each has the board entity as trigger and an empty
			// guid.
			var startGameEvent = _matchOperation.CreateEvent(MatchEventType.StartGame, _matchOperation.workingBoard.boardEntity, _matchOperation.operationPlayer, null, BoardPos.NONE, "");
			QueueActions(startGameEvent, addedActions);
			var startingCoinFlipEvent = _matchOperation.CreateEvent(MatchEventType.StartingCoinFlip, _matchOperation.workingBoard.boardEntity, _matchOperation.operationPlayer, null, BoardPos.NONE, "");
			QueueActions(startingCoinFlipEvent, addedActions);
			var startingDealEvent = _matchOperation.CreateEvent(MatchEventType.StartingDeal, _matchOperation.workingBoard.boardEntity, _matchOperation.operationPlayer, null, BoardPos.NONE, "");
			QueueActions(startingDealEvent, addedActions);
		}

		public void QueueDuringEndTurnOperation(List<QueuedAction> addedActions)
		{
			PelnetorServiceLogger.Log("MatchLogicAdapter QueueDuringEndTurnOperation", PelnetorServiceLogger.LogLevel.LOG);
			// The operating player is both trigger and player. If the EndTurn rule fails, nothing
			// is queued.
			var duringEndTurnEvent = _matchOperation.CreateEvent(MatchEventType.DuringEndTurn, _matchOperation.operationPlayer, _matchOperation.operationPlayer, null, BoardPos.NONE, "");
			if (!_operationRulesValidator.CheckOperationRules(RuleType.EndTurn, duringEndTurnEvent))
			{
				return;
			}

			QueueActions(duringEndTurnEvent, addedActions);
		}

		public void QueueAfterEndTurnOperation(List<QueuedAction> addedActions)
		{
			PelnetorServiceLogger.Log("MatchLogicAdapter QueueAfterEndTurnOperation", PelnetorServiceLogger.LogLevel.LOG);
			// Starts the between-turn sequence; the special-conditions checkup step reads this
			// flag and clears it.
			_matchOperation.queueBetweenTurnSC = true;

			if (_matchOperation.operationPlayer is PlayerEntity player)
			{
				// Adds whole seconds since the turn start stored by QueueStartTurnOperation. For a
				// turn that started 90.7 s ago, the int cast adds 90 to PlayerMatchTime. This runs
				// only when operationPlayer is a PlayerEntity.
				var utcNow = TimeProvider.source.DateTimeProvider.UtcNowTimeTraveled;
				int timePlayed = (int)(utcNow.Subtract(new DateTime(_matchOperation.workingBoard.currentTurnStartTime))).TotalSeconds;
				player.IncrementMatchData(MatchBattleFlag.PlayerMatchTime, timePlayed);
				// The last turn played comes from the board's TotalTurnCount metadata, or -1 when
				// that key is absent.
				player.SetLastTurnPlayed(_matchOperation.workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.TotalTurnCount, -1));
			}

			var afterEndTurnEvent = _matchOperation.CreateEvent(MatchEventType.AfterEndTurn, _matchOperation.operationPlayer, _matchOperation.operationPlayer, null, BoardPos.NONE, "");
			QueueActions(afterEndTurnEvent, addedActions);
		}

		public void QueueDaldedorCheckupSpecialConditionsOperation(List<QueuedAction> addedActions)
		{
			PelnetorServiceLogger.Log("MatchLogicAdapter QueueDaldedorCheckupSpecialConditionsOperation", PelnetorServiceLogger.LogLevel.LOG);
			// The event is queued only when shouldProcessDaldedorCheckup is set. The phase flags
			// below advance either way: special conditions off, stadium on.
			if (_matchOperation.shouldProcessDaldedorCheckup)
			{
				var daldedorCheckupEvent = _matchOperation.CreateEvent(MatchEventType.DaldedorCheckupSpecialConditions, _matchOperation.workingBoard.boardEntity, _matchOperation.operationPlayer, null, BoardPos.NONE, "");
				QueueActions(daldedorCheckupEvent, addedActions);
			}
			_matchOperation.queueBetweenTurnSC = false;
			_matchOperation.queueBetweenTurnStadium = true;
		}

		public void QueueDaldedorCheckupStadiumOperation(List<QueuedAction> addedActions)
		{
			PelnetorServiceLogger.Log("MatchLogicAdapter QueueDaldedorCheckupStadiumOperation", PelnetorServiceLogger.LogLevel.LOG);
			if (_matchOperation.shouldProcessDaldedorCheckup)
			{
				var daldedorCheckupEvent = _matchOperation.CreateEvent(MatchEventType.DaldedorCheckupStadium, _matchOperation.workingBoard.boardEntity, _matchOperation.operationPlayer, null, BoardPos.NONE, "");
				// checkUpAbilityCards is passed as the ignored list, so card IDs recorded by the
				// abilities step are skipped here. The flags then move from the stadium step to
				// the abilities step.
				QueueActions(daldedorCheckupEvent, addedActions, false, _matchOperation.checkUpAbilityCards);
			}
			_matchOperation.queueBetweenTurnStadium = false;
			_matchOperation.queueBetweenTurnAB = true;
		}

		public void QueueDaldedorCheckupAbilitiesOperation(List<QueuedAction> addedActions)
		{
			PelnetorServiceLogger.Log("MatchLogicAdapter QueueDaldedorCheckupAbilitiesOperation", PelnetorServiceLogger.LogLevel.LOG);
			if (_matchOperation.shouldProcessDaldedorCheckup)
			{
				var daldedorCheckupEvent = _matchOperation.CreateEvent(MatchEventType.DaldedorCheckupAbilities, _matchOperation.workingBoard.boardEntity, _matchOperation.operationPlayer, null, BoardPos.NONE, "");
				// Cards already recorded in checkUpAbilityCards are skipped. Afterwards the
				// parentEntityID of every entry now in addedActions is recorded, including entries
				// that were in the list before this call.
				QueueActions(daldedorCheckupEvent, addedActions, false, _matchOperation.checkUpAbilityCards);
			}
			for (var i = 0; i < addedActions.Count; i++)
			{
				_matchOperation.checkUpAbilityCards.Add(addedActions[i].parentEntityID);
			}
			// The phase ends only when addedActions is empty. If a pass queues two ability
			// actions, the count is 2, the abilities flag stays set, and those cards are ignored
			// on the next pass. Once a pass leaves the list empty, the abilities flag is cleared
			// and start-turn is set.
			if (addedActions.Count == 0)
			{
				_matchOperation.queueBetweenTurnAB = false;
				_matchOperation.queueStartTurn = true;
			}
		}

		public void QueueStartTurnOperation(List<QueuedAction> addedActions)
		{
			PelnetorServiceLogger.Log("MatchLogicAdapter QueueStartTurnOperation", PelnetorServiceLogger.LogLevel.LOG);
			// Stored as ticks; QueueAfterEndTurnOperation turns this back into a DateTime to
			// measure the turn length.
			_matchOperation.workingBoard.currentTurnStartTime = TimeProvider.source.DateTimeProvider.UtcNowTimeTraveled.Ticks;
			var nextPlayerValue = _matchOperation.workingBoard.boardEntity?.GetMetaData<int>(MetaDataKey.GameNextPlayer, -1);
			MatchEntity nextPlayerEntity;

			// GameNextPlayer metadata picks the player: 1 is player1, 2 is player2. Any other
			// value goes to the default case, which picks the operating player's opponent. That
			// includes the -1 default for a missing key and the 0 used when boardEntity is null.
			switch (nextPlayerValue ?? 0)
			{
				case 1:
					nextPlayerEntity = _matchOperation.workingBoard.player1;
					break;

				case 2:
					nextPlayerEntity = _matchOperation.workingBoard.player2;
					break;

				default:
					nextPlayerEntity = _matchOperation.operationPlayer.isPlayer1
						? _matchOperation.workingBoard.player2
						: _matchOperation.workingBoard.player1;
					break;
			}

			// The chosen next player is both trigger and target of the StartTurn event.
			var duringEndTurnEvent = _matchOperation.CreateEvent(MatchEventType.StartTurn, nextPlayerEntity, _matchOperation.operationPlayer, nextPlayerEntity, BoardPos.NONE, "");
			QueueActions(duringEndTurnEvent, addedActions);
		}

		public void QueueRetreatOperation(List<QueuedAction> addedActions)
		{
			MatchEntity activeEntity;
			BoardPos benchPos;
			// The active entity and bench position are taken from the operating player's side.
			// Both events carry that bench position.
			if (_matchOperation.operationPlayer.isPlayer1)
			{
				activeEntity = _matchOperation.workingBoard.p1Active;
				benchPos = BoardPos.Player1Bench;
			}
			else
			{
				activeEntity = _matchOperation.workingBoard.p2Active;
				benchPos = BoardPos.Player2Bench;
			}

			PelnetorServiceLogger.Log("MatchLogicAdapter QueueRetreatOperation", PelnetorServiceLogger.LogLevel.LOG);
			var beforeRetreatingDaldedorEvent = _matchOperation.CreateEvent(MatchEventType.BeforeRetreatingDaldedor, activeEntity, _matchOperation.operationPlayer, null, benchPos, "");
			var retreatingDaldedorEvent = _matchOperation.CreateEvent(MatchEventType.RetreatingDaldedor, activeEntity, _matchOperation.operationPlayer, null, benchPos, "");

			// Only the Retreat rule is checked, against the main event. On success, the before
			// event's triggers are queued ahead of the retreat event's.
			if (!_operationRulesValidator.CheckOperationRules(RuleType.Retreat, retreatingDaldedorEvent))
			{
				return;
			}

			QueueActions(beforeRetreatingDaldedorEvent, addedActions);
			QueueActions(retreatingDaldedorEvent, addedActions);
		}

		public void QueueAttachEnergyOperation(MatchAction selectedAction, CardEntity fromEntity, CardEntity toEntity, List<QueuedAction> addedActions)
		{
			PelnetorServiceLogger.Log("MatchLogicAdapter QueueAttachOperation", PelnetorServiceLogger.LogLevel.LOG);
			// Returns before building any event when there is no source card.
			if (fromEntity == null)
			{
				return;
			}

			var beforeAttachEnergyEvent = _matchOperation.CreateEvent(MatchEventType.BeforeAttachingEnergy, fromEntity, _matchOperation.operationPlayer, toEntity, BoardPos.NONE, "");
			MatchEvent attachEnergyEvent;
			MatchEvent attachSpecificEnergyEvent;
			var isBasicEnergyCard = fromEntity.GetCardFormat(_matchOperation.workingBoard) == CardFormat.BasicEnergy;
			// A basic energy must pass AttachEnergy and AttachBasicEnergy. Any other card format
			// takes the special branch, which also needs AttachSpecialEnergy and a positive
			// IsAttachAvailable check.
			if (isBasicEnergyCard)
			{
				attachEnergyEvent = _matchOperation.CreateEvent(MatchEventType.AttachingEnergy, fromEntity, _matchOperation.operationPlayer, toEntity, BoardPos.NONE, "");
				attachSpecificEnergyEvent = _matchOperation.CreateEvent(MatchEventType.AttachingBasicEnergy, fromEntity, _matchOperation.operationPlayer, toEntity, BoardPos.NONE, "");
				if (!_operationRulesValidator.CheckOperationRules(RuleType.AttachEnergy, attachEnergyEvent) || !_operationRulesValidator.CheckOperationRules(RuleType.AttachBasicEnergy, attachSpecificEnergyEvent))
				{
					return;
				}
			}
			else //special energy card
			{
				attachEnergyEvent = _matchOperation.CreateEvent(MatchEventType.AttachingEnergy, fromEntity, _matchOperation.operationPlayer, toEntity, BoardPos.NONE, "");
				attachSpecificEnergyEvent = _matchOperation.CreateEvent(MatchEventType.AttachingSpecialEnergy, fromEntity, _matchOperation.operationPlayer, toEntity, BoardPos.NONE, "");
				if (!_operationRulesValidator.CheckOperationRules(RuleType.AttachEnergy, attachEnergyEvent))
				{
					return;
				}
				if (!_operationRulesValidator.CheckOperationRules(RuleType.AttachSpecialEnergy, attachSpecificEnergyEvent))
				{
					return;
				}
				// The attach target here is looked up from playerOperation.targetID, not taken
				// from the toEntity parameter.
				var toTargetEntity = _matchOperation.workingBoard.GetEntityByID(_matchOperation.playerOperation.targetID);
				var isAttachAvailable = MatchUtils.IsAttachAvailable(fromEntity, toTargetEntity, new StateInformation(_matchOperation, attachSpecificEnergyEvent));
				if (!isAttachAvailable)
				{
					return;
				}
			}

			// Queued order: triggers of BeforeAttachingEnergy, then the generic AttachingEnergy,
			// then the basic- or special-specific event.
			QueueActions(beforeAttachEnergyEvent, addedActions);
			QueueActions(attachEnergyEvent, addedActions);
			QueueActions(attachSpecificEnergyEvent, addedActions);
		}

		public void QueueAttachToolOperation(CardEntity fromEntity, CardEntity toEntity, List<QueuedAction> addedActions)
		{
			PelnetorServiceLogger.Log("MatchLogicAdapter QueueAttachOperation", PelnetorServiceLogger.LogLevel.LOG);
			if (fromEntity == null)
			{
				return;
			}

			var attemptToUseTrainerEvent = _matchOperation.CreateEvent(MatchEventType.AttemptToPlayTrainer, fromEntity, _matchOperation.operationPlayer, toEntity, BoardPos.NONE, "");
			var useTrainerEvent = _matchOperation.CreateEvent(MatchEventType.PlayingTrainer, fromEntity, _matchOperation.operationPlayer, toEntity, BoardPos.NONE, "");
			var attachToolEvent = _matchOperation.CreateEvent(MatchEventType.AttachingTool, fromEntity, _matchOperation.operationPlayer, toEntity, BoardPos.NONE, "");
			// All three rules must pass; PlayTrainer is checked against the playing event, while
			// PlayItem and AttachTool are checked against the attach event. Unlike
			// QueueUseTrainer, no BeforePlayingTrainer event is raised.
			if (!_operationRulesValidator.CheckOperationRules(RuleType.PlayTrainer, useTrainerEvent) || !_operationRulesValidator.CheckOperationRules(RuleType.PlayItem, attachToolEvent) || !_operationRulesValidator.CheckOperationRules(RuleType.AttachTool, attachToolEvent))
			{
				return;
			}

			// As with special energy, attach availability is checked against the entity found by
			// playerOperation.targetID.
			var toTargetEntity = _matchOperation.workingBoard.GetEntityByID(_matchOperation.playerOperation.targetID);
			var isAttachAvailable = MatchUtils.IsAttachAvailable(fromEntity, toTargetEntity, new StateInformation(_matchOperation, attachToolEvent));
			if (!isAttachAvailable)
			{
				return;
			}

			QueueActions(attemptToUseTrainerEvent, addedActions);
			QueueActions(useTrainerEvent, addedActions);
			QueueActions(attachToolEvent, addedActions);
		}

		public void QueueEvolveOperation(CardEntity fromEntity, CardEntity toEntity, List<QueuedAction> addedActions)
		{
			PelnetorServiceLogger.Log("MatchLogicAdapter QueueEvolveOperation", PelnetorServiceLogger.LogLevel.LOG);
			// All three events read toEntity.currentPos, so toEntity must be non-null here. Only
			// the Evolve rule is checked.
			var beforeEvolveEvent = _matchOperation.CreateEvent(MatchEventType.BeforeEvolvingDaldedor, fromEntity, _matchOperation.operationPlayer, toEntity, toEntity.currentPos, "");
			var evolveEvent = _matchOperation.CreateEvent(MatchEventType.EvolvingDaldedor, fromEntity, _matchOperation.operationPlayer, toEntity, toEntity.currentPos, "");
			var placeDaldedorEvent = _matchOperation.CreateEvent(MatchEventType.PlacingDaldedor, fromEntity, _matchOperation.operationPlayer, toEntity, toEntity.currentPos, "");
			if (!_operationRulesValidator.CheckOperationRules(RuleType.Evolve, evolveEvent))
			{
				return;
			}

			// PlacingDaldedor is queued first, before the before-evolve and evolve events.
			QueueActions(placeDaldedorEvent, addedActions);
			QueueActions(beforeEvolveEvent, addedActions);
			QueueActions(evolveEvent, addedActions);
		}

		public void QueuePlaceDaldedorOperation(CardEntity fromEntity, BoardPos toPos, List<QueuedAction> addedActions)
		{
			PelnetorServiceLogger.Log("MatchLogicAdapter QueuePlaceOperation", PelnetorServiceLogger.LogLevel.LOG);
			var isActive = (toPos == BoardPos.Player1Active || toPos == BoardPos.Player2Active);
			var isBench = (toPos == BoardPos.Player1Bench || toPos == BoardPos.Player2Bench);
			// Only active and bench positions are accepted; any other position returns with
			// nothing queued.
			if (!isActive && !isBench)
			{
				return;
			}

			// For example, Player2Bench gives PlacingDaldedorBench and RuleType.PlaceBench, while
			// Player1Active gives the Active pair.
			var placeEventType = isActive
											? MatchEventType.PlacingDaldedorActive
											: MatchEventType.PlacingDaldedorBench;
			var ruleType = isActive
									? RuleType.PlaceActive
									: RuleType.PlaceBench;

			var placeDaldedorEvent = _matchOperation.CreateEvent(MatchEventType.PlacingDaldedor, fromEntity, _matchOperation.operationPlayer, null, toPos, "");
			var placeSpecificEvent = _matchOperation.CreateEvent(placeEventType, fromEntity, _matchOperation.operationPlayer, null, toPos, "");
			if (!_operationRulesValidator.CheckOperationRules(ruleType, placeSpecificEvent))
			{
				return;
			}

			// A card whose base format is TrainerItemDaldedor also raises the three trainer events
			// ahead of the placing events. No PlayTrainer or PlayItem rule is checked for it here.
			if (fromEntity.baseCardFormat == CardFormat.TrainerItemDaldedor)
			{
				var attemptToUseTrainerEvent = _matchOperation.CreateEvent(MatchEventType.AttemptToPlayTrainer, fromEntity, _matchOperation.operationPlayer, null, toPos, "");
				var beforeUseTrainerEvent = _matchOperation.CreateEvent(MatchEventType.BeforePlayingTrainer, fromEntity, _matchOperation.operationPlayer, null, toPos, "");
				var usedTrainerEvent = _matchOperation.CreateEvent(MatchEventType.PlayingTrainer, fromEntity, _matchOperation.operationPlayer, null, toPos, "");

				QueueActions(attemptToUseTrainerEvent, addedActions);
				QueueActions(beforeUseTrainerEvent, addedActions);
				QueueActions(usedTrainerEvent, addedActions);
			}

			// The generic PlacingDaldedor event is queued before the active- or bench-specific
			// one.
			QueueActions(placeDaldedorEvent, addedActions);
			QueueActions(placeSpecificEvent, addedActions);
		}

		public void QueuePlaceStadiumOperation(CardEntity fromEntity, List<QueuedAction> addedActions)
		{
			PelnetorServiceLogger.Log("MatchLogicAdapter QueuePlaceOperation", PelnetorServiceLogger.LogLevel.LOG);
			// All three events target the current stadium entity on the board and carry
			// BoardStadium as position.
			var attemptToUseTrainerEvent = _matchOperation.CreateEvent(MatchEventType.AttemptToPlayTrainer, fromEntity, _matchOperation.operationPlayer, _matchOperation.workingBoard.stadium, BoardPos.BoardStadium, "");
			var useTrainerEvent = _matchOperation.CreateEvent(MatchEventType.PlayingTrainer, fromEntity, _matchOperation.operationPlayer, _matchOperation.workingBoard.stadium, BoardPos.BoardStadium, "");
			var placeStadiumEvent = _matchOperation.CreateEvent(MatchEventType.PlacingStadium, fromEntity, _matchOperation.operationPlayer, _matchOperation.workingBoard.stadium, BoardPos.BoardStadium, "");
			// Both PlayTrainer and PlaceStadium must pass. Then the attempt, playing and placing
			// events are queued in that order.
			if (!_operationRulesValidator.CheckOperationRules(RuleType.PlayTrainer, useTrainerEvent) || !_operationRulesValidator.CheckOperationRules(RuleType.PlaceStadium, placeStadiumEvent))
			{
				return;
			}

			QueueActions(attemptToUseTrainerEvent, addedActions);
			QueueActions(useTrainerEvent, addedActions);
			QueueActions(placeStadiumEvent, addedActions);
		}

		public void QueueSpecialEnergyTrigger(MatchAction selectedAction, MatchEntity fromEntity, MatchEntity triggerEntity, List<QueuedAction> addedActions)
		{
			// No rule, availability or metadata step here; callers reach this only from
			// QueueActions after IsValid. Queued order: triggers of the before event, the energy
			// entry, then triggers of the using event.
			var beforeUsingSpecialEnergyEvent = _matchOperation.CreateEvent(MatchEventType.BeforeUsingSpecialEnergy, triggerEntity, _matchOperation.operationPlayer, null, BoardPos.NONE, selectedAction.actionGuid);
			var useSpecialEnergyEvent = _matchOperation.CreateEvent(MatchEventType.UsingSpecialEnergy, triggerEntity, _matchOperation.operationPlayer, null, BoardPos.NONE, selectedAction.actionGuid);

			QueueActions(beforeUsingSpecialEnergyEvent, addedActions);
			addedActions.Add(new QueuedAction(fromEntity, selectedAction, useSpecialEnergyEvent, _matchOperation.workingBoard));
			QueueActions(useSpecialEnergyEvent, addedActions);
		}

		public void QueueUseGameAction(MatchAction selectedAction, MatchEntity fromEntity, List<QueuedAction> addedActions)
		{
			var useGameActionEvent = _matchOperation.CreateEvent(MatchEventType.UsingGameAction, fromEntity, _matchOperation.operationPlayer, null, BoardPos.NONE, selectedAction.actionGuid);
			// Only availability is checked. The entry is added directly, with no before or after
			// events, so it raises no further triggers here.
			if (!_matchOperation.IsActionAvailable(selectedAction, fromEntity, useGameActionEvent))
			{
				return;
			}

			addedActions.Add(new QueuedAction(fromEntity, selectedAction, useGameActionEvent, _matchOperation.workingBoard));
		}

		public void QueueDebug(MatchAction matchAction, List<QueuedAction> queuedActions)
		{
			var debugEvent = _matchOperation.CreateEvent(MatchEventType.DebugActions, _matchOperation.operationPlayer, _matchOperation.operationPlayer, null, BoardPos.NONE, matchAction.actionGuid);
			// A ForceWin action bypasses the UseDebug rule. Every debug action, ForceWin included,
			// must still be available for the operating player.
			if ((matchAction?.actionName != ForceWinDebugActionName && !_operationRulesValidator.CheckOperationRules(RuleType.UseDebug, debugEvent)) || !_matchOperation.IsActionAvailable(matchAction, _matchOperation.operationPlayer, debugEvent))
			{
				return;
			}

			// The debug entry is owned by the operating player, not by any card.
			queuedActions.Add(new QueuedAction(_matchOperation.operationPlayer, matchAction, debugEvent, _matchOperation.workingBoard));
		}

		public void QueueQuitOperation(List<QueuedAction> queuedActions)
		{
			// The quit event is queued with no rule checks, with the operating player as both
			// trigger and player.
			var quitEvent = _matchOperation.CreateEvent(MatchEventType.Quit, _matchOperation.operationPlayer, _matchOperation.operationPlayer, null, BoardPos.NONE, "");
			QueueActions(quitEvent, queuedActions);
		}
		#endregion

		private bool IsEarlierEvolutionDaldedor(CardEntity cardEntity)
		{
			// True only for a card whose current format is Daldedor and whose
			// currentParentEntityID is non-empty. QueueActions skips such cards' triggered
			// actions.
			return cardEntity.GetCardFormat(_matchOperation.workingBoard) == CardFormat.Daldedor &&
				   !string.IsNullOrEmpty(cardEntity.currentParentEntityID);
		}

		private bool IsIgnoredCard(CardEntity cardEntity, List<string> ignoredCards)
		{
			// Cards are matched by entityID; a null list means no card is ignored.
			return ignoredCards != null && ignoredCards.Contains(cardEntity.entityID);
		}
	}
}
