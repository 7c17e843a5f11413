/*
 * Records the bookkeeping after an entity is knocked out: match counters, metadata about who
 * caused it and how, and a client knockout trigger. RunSubAction scans the action modifications
 * added since the last knockout check. Each one that could cause a knockout and touched the
 * trigger entity credits the origin's player and card; for card knockouts it also writes cause
 * metadata through HandleEffectKnockouts and SetMetaDataOfEntityActionAndLastTurn. If no
 * modification qualifies, the current player is credited and the knockout is named as indirect.
 * Either way a Knockout UI trigger is appended and the sub-action reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
	public class ResolveKnockOut : SubAction
	{
		/// <summary>
		/// HandleEffectKnockouts compares these names with the causing action's name to detect
		/// special-condition knockouts. INDIRECT_ACTION_NAME is the name used when no causing
		/// modification is found.
		/// </summary>
		private const string POISON_ACTION_NAME = "Handle poison";
		private const string BURN_ACTION_NAME = "Handle burn";
		private const string CONFUSE_ACTION_NAME = "Perform confusion flip";
		private const string INDIRECT_ACTION_NAME = "Indirect Knockout";

		public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
		{
			var knockOutHappened = false;
			// The knocked-out entity is the trigger entity of the event that started this
			// sub-action.
			var knockedOutEntity = stateInformation.triggerEvent.triggerEntity;

			var knockedOutPlayer =  knockedOutEntity.isPlayer1
                     ? stateInformation.matchOperation.workingBoard.player1
                     : stateInformation.matchOperation.workingBoard.player2;

            // The losing side's counter goes up once per call, however many modifications are
            // credited below.
            knockedOutPlayer.IncrementMatchData(MatchBattleFlag.SelfDaldedorKnockedOut, 1);

            var currentPlayer = stateInformation.matchOperation.workingBoard.GetCurrentPlayer();

            // Starts at actionModsSinceKoCheck, so only modifications appended after the previous
            // check are scanned. Each qualifying modification credits its origin separately, so
            // two matching modifications add two knockouts to origin counters.
            for (var i = stateInformation.matchOperation.actionModsSinceKoCheck; i < stateInformation.matchOperation.actionModifications.Count; i++)
			{
                var actionMod = stateInformation.matchOperation.actionModifications[i];

				// Only deal with Actions that could have caused the KnockOut.
				if (!actionMod.PossibleToCauseKnockoutWithModification() ||
				    !actionMod.HasUpdatedEntity(stateInformation.triggerEvent.triggerEntity.entityID)) continue;

				// Falls back to the GUID itself when the board finds no action with that GUID or
				// the action's name is null.
				var knockedOutByName = (stateInformation.matchOperation.workingBoard.GetActionByGUID(actionMod.actionGUID)?.actionName) ?? actionMod.actionGUID;

				// Get the entity for the owner of the action that caused the KO.
				var originEntity = stateInformation.matchOperation.workingBoard.GetEntityByID(actionMod.actionOriginEntityID);
				var originPlayerEntity = originEntity.isPlayer1
				  ? stateInformation.matchOperation.workingBoard.player1
				  : stateInformation.matchOperation.workingBoard.player2;

				// Increment KO count for the players.
				originPlayerEntity.IncrementMatchData(MatchBattleFlag.DaldedorKnockedOut, 1);

				if (originEntity is CardEntity cardEntityThatCausedKnockout)
				{
					cardEntityThatCausedKnockout.IncrementMatchData(MatchBattleFlag.CardEntityTotalKnockOuts, 1);
				}

				// Relative to the knocked-out entity: SelfPlayer when the origin is on the same
				// side, SelfOpponent otherwise.
				var knockedOutBy = KnockedOutBy(originEntity.isPlayer1, knockedOutEntity);

				if (knockedOutEntity is CardEntity knockedOutCardEntity)
				{
                    knockedOutCardEntity.IncrementMatchData(MatchBattleFlag.CardEntityTimesKnockedOut, 1);

					// True only for a damage modification with a positive delta on this entity
					// that also leaves its remaining HP at zero or below. Any other
					// knockout-capable modification is treated as a non-damage knockout.
					var knockedOutByDamage = actionMod is ApplyDamageModification applyDamageModification
                        && applyDamageModification.appliedDamageDeltas.Any(delta => delta.cardAddress.entityID == knockedOutEntity.entityID && delta.damageAmount > 0)
                        && knockedOutCardEntity.GetRemainingHP(stateInformation) <= 0;

					if (knockedOutByDamage)
                    {
                        // The role is judged against the current player and stored under the
                        // current player's side. For example, current player 1 knocking out a
                        // player-2 card gives SelfOpponent.
                        var playerRole = currentPlayer.isPlayer1 != knockedOutPlayer.isPlayer1
                                 ? EntityCategoryPlayerSubset.SelfOpponent.ToString()
                                 : EntityCategoryPlayerSubset.SelfPlayer.ToString();

                        knockedOutPlayer.SetMetaData(MetaDataKey.PlayerCardKnockedOutByDamage,
                                                      playerRole, currentPlayer.isPlayer1, stateInformation, PlayerDuration.UntilBeforeEndOfMyNextTurn);
                    }

                    // A knockout by damage only gets effect handling when the damage was overkill.
                    if (!knockedOutByDamage
                        || actionMod is ApplyDamageModification appliedDamageModification
                        && appliedDamageModification.appliedDamageDeltas.Any(delta => delta.cardAddress.entityID == knockedOutEntity.entityID && delta.damageAmount > 0 && delta.overkill))
                    {
						//If removal came from an actions effect directly, set the isKnockOutFromEffect flag.
						HandleEffectKnockouts(ref knockedOutByName, knockedOutBy, knockedOutCardEntity, knockedOutPlayer, originEntity, stateInformation);
                    }

                    // Called for every card knockout from a qualifying modification, after
                    // HandleEffectKnockouts may have replaced knockedOutByName with a flagged
                    // action's name.
                    SetMetaDataOfEntityActionAndLastTurn(originEntity, knockedOutByName, originPlayerEntity, stateInformation, knockedOutEntity, knockedOutPlayer);
				}
				// Set even when the knocked-out entity is not a card; this skips the indirect
				// fallback below.
				knockOutHappened = true;
			}

			// Fallback when no recent modification touched the entity: the current player is
			// credited, and the source is the entity that owns the current action.
			if (knockOutHappened == false)
			{
				var sourceEntity = stateInformation.matchOperation.workingBoard.GetEntityByID(stateInformation.currentAction.parentEntityID);
				var knockedOutBy = KnockedOutBy(currentPlayer.isPlayer1, knockedOutEntity);
				currentPlayer.IncrementMatchData(MatchBattleFlag.DaldedorKnockedOut, 1);

				if (knockedOutEntity is CardEntity knockedOutCardEntity)
				{
					knockedOutCardEntity.IncrementMatchData(MatchBattleFlag.CardEntityTimesKnockedOut, 1);

					// This name never equals the burn, poison or confusion names, so
					// HandleEffectKnockouts always takes its effects path here and may swap in a
					// flagged action's name.
					var knockedOutByName = INDIRECT_ACTION_NAME;

					// If removal didn't come from an actions effect directly, check to see if it had one set by the cards ability.
					//If the card was set to be removed by an actions effect, set the isKnockOutFromEffect flag
					HandleEffectKnockouts(ref knockedOutByName, knockedOutBy, knockedOutCardEntity, knockedOutPlayer, currentPlayer,
					                      stateInformation);

					SetMetaDataOfEntityActionAndLastTurn(sourceEntity, knockedOutByName, currentPlayer, stateInformation, knockedOutEntity, knockedOutPlayer);
				}
			}
			// With no current action both process IDs are null, and the trigger is built with
			// those nulls.
			var currentActionForParent = stateInformation.matchOperation.GetCurrentAction();
			var currentActionProcId = currentActionForParent?.actionProcessID;
			var currentSubActionProcID = currentActionForParent?.GetCurrentSubActionProcessID();

			var uiTriggerMod = new CreateUITriggerModification(
				parentAction,
				selfEntity,
				stateInformation.actionOriginPos,
				currentActionProcId,
				currentSubActionProcID,
				true,
				true,
				ClientTrigger.Knockout,
				0,
				stateInformation.triggerEvent.triggerEntityID
			);
			stateInformation.matchOperation.AddModification(uiTriggerMod);

			// Returns true even when no cause was found, since the knockout has still been
			// recorded.
			return true;
		}

		/// <summary>
		/// For example, a player-2 origin against a player-1 card gives SelfOpponent, and a
		/// player-1 origin against a player-1 card gives SelfPlayer.
		/// </summary>
		private string KnockedOutBy(bool isPlayer1, MatchEntity knockedOutEntity)
		{
			return isPlayer1 == knockedOutEntity.isPlayer1
                 ? EntityCategoryPlayerSubset.SelfPlayer.ToString()
                 : EntityCategoryPlayerSubset.SelfOpponent.ToString();
		}

        /// <summary>
        /// Writes the action name onto both the origin and the knocked-out entity under player's
        /// side. When the knocked-out card's player equals the current opponent (compared with ==),
        /// it also stores a serialized copy of the card on that opponent. The cast assumes a card
        /// is passed, which both call sites do.
        /// </summary>
        private void SetMetaDataOfEntityActionAndLastTurn(MatchEntity originEntity,
                                                          string knockoutActionName,
                                                          PlayerEntity player,
                                                          StateInformation stateInformation,
                                                          MatchEntity knockedOutEntity,
                                                          PlayerEntity playerOfKOCard)
        {
            originEntity.SetMetaData(MetaDataKey.CardKnockedOutEntityWithAction,
                                      knockoutActionName,
                                      player.isPlayer1,
                                      stateInformation,
                                      PlayerDuration.UntilBeforeEndOfMyNextTurn);

            knockedOutEntity.SetMetaData(MetaDataKey.CardKnockedOutByAction,
                                          knockoutActionName,
                                          player.isPlayer1,
                                          stateInformation,
                                          PlayerDuration.UntilBeforeEndOfMyNextTurn);

            if (stateInformation.matchOperation.workingBoard.TryGetCurrentOpponent(out var currentOpponent)
                && playerOfKOCard == currentOpponent)
            {
                var knockedOutWithSerialize = CardEntity.SerializeCard((CardEntity)knockedOutEntity);

                currentOpponent.SetMetaData(MetaDataKey.PlayerLastTurnKODaldedorStates,
                                          knockedOutWithSerialize,
                                          currentOpponent.isPlayer1,
                                          stateInformation,
                                          PlayerDuration.UntilBeforeEndOfMyNextTurn);

            }
        }

		/// <summary>
		/// For burn, poison or confusion action names, records the special-conditions key and keeps
		/// the name. Otherwise the name may be replaced by the action whose GUID is stored in the
		/// card's CardFlagForKnockOut metadata, and the effects key is recorded with the passed
		/// attribution. Both branches write the same key to the card and to its player, under the
		/// origin's side.
		/// </summary>
		private void HandleEffectKnockouts(ref string knockoutActionName, string knockedOutBy, CardEntity knockedOutCard, PlayerEntity playerOfKOCard, MatchEntity originEntity, StateInformation stateInformation)
		{
			if (knockoutActionName == BURN_ACTION_NAME || knockoutActionName == POISON_ACTION_NAME || knockoutActionName == CONFUSE_ACTION_NAME)
			{
				var statusKnockedOutBy = EntityCategoryPlayerSubset.NONE;
				// Special-condition knockouts are attributed to neither side, overriding the value
				// passed in.
				knockedOutBy = statusKnockedOutBy.ToString();

                knockedOutCard.SetMetaData(MetaDataKey.PlayerCardKnockedOutBySpecialConditions,
                                           knockedOutBy,
                                           originEntity.isPlayer1,
                                           stateInformation,
                                           PlayerDuration.UntilBeforeEndOfMyNextTurn);

                playerOfKOCard.SetMetaData(MetaDataKey.PlayerCardKnockedOutBySpecialConditions,
                                           knockedOutBy,
                                           originEntity.isPlayer1,
                                           stateInformation,
                                           PlayerDuration.UntilBeforeEndOfMyNextTurn);

                // Returning here leaves knockoutActionName unchanged and skips the flagged-action
                // lookup below.
                return;
			}

			// Replaces the passed-in name with the action flagged on the card, or keeps it
			// when none is flagged or found.
			var actionKnockOut = knockedOutCard.HasMetaData(MetaDataKey.CardFlagForKnockOut)
                ? stateInformation.matchOperation.workingBoard.GetActionByGUID(knockedOutCard.GetMetaData<string>(MetaDataKey.CardFlagForKnockOut))
               : null;

			knockoutActionName = actionKnockOut != null ? actionKnockOut.actionName : knockoutActionName;

            knockedOutCard.SetMetaData(MetaDataKey.PlayerCardKnockedOutByEffects,
                                       knockedOutBy,
                                       originEntity.isPlayer1,
                                       stateInformation,
                                       PlayerDuration.UntilBeforeEndOfMyNextTurn);

            playerOfKOCard.SetMetaData(MetaDataKey.PlayerCardKnockedOutByEffects,
                                       knockedOutBy,
                                       originEntity.isPlayer1,
                                       stateInformation,
                                       PlayerDuration.UntilBeforeEndOfMyNextTurn);
		}

		/// <summary>
		/// This sub-action supplies no localisation parameters.
		/// </summary>
		internal override List<Tuple<string, string>> GetLocParams()
		{
			return new List<Tuple<string, string>>();
		}

		public override SubActionType GetSubActionType()
		{
			return SubActionType.ResolveKnockOut;
		}
	}
}
