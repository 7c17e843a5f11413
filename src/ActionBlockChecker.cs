/*
 * Decides whether a match action is stopped by block-action status effects. IsActionBlocked checks
 * the effects on a given owner entity, while IsParentBlockedFromUsingAction checks those on the
 * parent entity and only honours effects flagged blockAnyMatchingActionUsedByParent. Both take the
 * typed effects streamed by BlockerEffectsOnCard and stop at the first one that blocks. Matching
 * is done against the parent action and parent entity given at construction. Coin-flip results are
 * stored on the match operation by effect ID, so a later check of the same effect reuses them.
 */
using MatchLogic;
using System.Collections.Generic;

namespace MatchLogic
{
	public class ActionBlockChecker
	{
		private readonly MatchOperation _matchOperation;
		private readonly StateInformation _stateInformation;
		private readonly MatchEntity _parentEntity;
		private readonly MatchAction _parentAction;
		private readonly string _actionProcessID;
		private readonly string _parentEntityID;
		private readonly string _currentSubActionProcessID;

		public ActionBlockChecker(MatchOperation matchOperation, StateInformation stateInformation, MatchEntity parentEntity, MatchAction parentAction, string actionProcessID, string parentEntityID, string currentSubActionProcessID)
		{
			_matchOperation = matchOperation;
			_stateInformation = stateInformation;
			_parentEntity = parentEntity;
			_parentAction = parentAction;
			_actionProcessID = actionProcessID;
			_parentEntityID = parentEntityID;
			_currentSubActionProcessID = currentSubActionProcessID;
		}

		/// <summary>
		/// Effects come from actionOwnerEntity, but each is still tested against the parent action.
		/// </summary>
		public ActionBlockEvaluationResult IsActionBlocked(MatchEntity actionOwnerEntity)
		{
			foreach (TypedAppliedStatusEffect<BlockCardActions> typedApplied in BlockerEffectsOnCard(actionOwnerEntity))
			{
				ActionBlockEvaluationResult evaluationResult = ActionIsBlockedByEffectOnEntity(actionOwnerEntity, typedApplied);
				if (evaluationResult.ActionIsBlocked)
				{
					return evaluationResult;
				}
			}
			return new ActionBlockEvaluationResult(false);
		}

		public ActionBlockEvaluationResult IsParentBlockedFromUsingAction()
		{
			foreach (TypedAppliedStatusEffect<BlockCardActions> typedApplied in BlockerEffectsOnCard(_parentEntity))
			{
				ActionBlockEvaluationResult evaluationResult = ActionIsBlockedByEffectOnEntity(_parentEntity, typedApplied);
				// The evaluation runs before the flag check, so a coin-flip effect without the
				// flag still has its flip performed and recorded.
				if (typedApplied.TypedStatusEffect.blockAnyMatchingActionUsedByParent && evaluationResult.ActionIsBlocked)
				{
					return evaluationResult;
				}
			}
			return new ActionBlockEvaluationResult(false);
		}

		/// <summary>
		/// Yields lazily and skips any applied effect whose statusEffect is not a BlockCardActions,
		/// pairing the applied instance with its typed effect.
		/// </summary>
		private IEnumerable<TypedAppliedStatusEffect<BlockCardActions>> BlockerEffectsOnCard(MatchEntity card)
		{
			List<AppliedStatusEffect> allEffectsForCard = _matchOperation.workingBoard.GetActiveStatusEffectsByType<BlockCardActions>(card, _stateInformation);
			foreach (AppliedStatusEffect effect in allEffectsForCard)
			{
				if (effect.statusEffect is BlockCardActions blockerEffect)
				{
					TypedAppliedStatusEffect<BlockCardActions> typedAppliedEffect = TypedAppliedStatusEffect<BlockCardActions>.GetInstance(effect, blockerEffect);
					yield return typedAppliedEffect;
				}
			}
		}

		private ActionBlockEvaluationResult ActionIsBlockedByEffectOnEntity(MatchEntity actionOwnerEntity, TypedAppliedStatusEffect<BlockCardActions> typedAppliedEffect)
		{
			BlockCardActions blockerEffect = typedAppliedEffect.TypedStatusEffect;
			AppliedStatusEffect definingEffect = typedAppliedEffect.AppliedStatusEffect;
			// An effect tagged None never blocks, whatever its other settings.
			if (blockerEffect.effectTag == BlockCardActions.EffectTag.None)
			{
				return new ActionBlockEvaluationResult(false);
			}

			// A null allowSpecificAction gives "", which exempts nothing; a matching name exempts
			// the parent action from this effect entirely.
			string allowedActionName = blockerEffect.allowSpecificAction?.GetValue(_parentEntity, _stateInformation) ?? "";
			if (!string.IsNullOrEmpty(allowedActionName) && allowedActionName.Equals(_parentAction.actionName))
			{
				return new ActionBlockEvaluationResult(false);
			}

			bool blocked = false;
			bool isThisAttack = false;
			// A non-empty strVal takes precedence over type, format and property checks, and a
			// mismatch returns not-blocked at once. For example, strVal "Quick Strike" and action
			// name "Strike" block in partial mode through Contains, but not in full-name mode.
			bool useFullActionName = _matchOperation.workingBoard.UseFullActionNameNotPartial;
			if (!string.IsNullOrEmpty(definingEffect.strVal))
			{
				// Detected action type.
				if (useFullActionName && definingEffect.strVal.Equals(_parentAction.actionName))
				{
					blocked = true;
				}
				else if (!useFullActionName && definingEffect.strVal.Contains(_parentAction.actionName))
				{
					blocked = true;
				}
				else
				{
					return new ActionBlockEvaluationResult(false);
				}
			}
			else if (blockerEffect.blockedCardActions == _parentAction.actionType)
			{
				// Only an exact Attack type match marks the action as an attack, which later adds
				// the fail visual.
				if (blockerEffect.blockedCardActions == ActionType.Attack)
				{
					isThisAttack = true;
				}
				blocked = true;
			}
			else if (blockerEffect.blockedCardFormats != CardFormat.NONE)
			{
				// The format rule applies only when the parent is a CardEntity; otherwise nothing
				// is blocked here.
				if (_parentEntity is CardEntity playedCard &&
					playedCard.GetCardFormat(_stateInformation.matchOperation.workingBoard) == blockerEffect.blockedCardFormats)
				{
					blocked = true;
				}
			}
			else if (MatchUtils.ActionTypeMatches(_parentAction, blockerEffect.blockedCardActions, new List<ActionProperties> { blockerEffect.blockedAttackProperties }))
			{
				// Only the attack-related properties mark the action as an attack.
				if (blockerEffect.blockedAttackProperties is ActionProperties.NormalAttack or ActionProperties.GxAttack or ActionProperties.VStarAttack or ActionProperties.AnyAttack)
				{
					isThisAttack = true;
				}
				blocked = true;
			}
			if (blocked)
			{
				AppliedStatusEffectAction refAction = new(definingEffect, _stateInformation);
				bool blockSuccess = false;
				switch (blockerEffect.effectTag)
				{
					case BlockCardActions.EffectTag.BlockCardActions:
						blockSuccess = true;
						break;

					case BlockCardActions.EffectTag.BlockCardActionsOnCoinFlipHeads:
					case BlockCardActions.EffectTag.BlockCardActionsOnCoinFlipTails:
						// A stored value of -1 means this effect has not been flipped yet, so the
						// coins are flipped once and the heads count is kept. The flip count
						// defaults to 1.
						var savedResult = _matchOperation.GetBlockedActionCoinFlipResult(definingEffect.effectID);
						var coinFlipAmount = blockerEffect.coinFlipsAmount?.GetValue(_parentEntity, _stateInformation) ?? 1;
						if (savedResult == -1)
						{
							var result = CoinFlip.FlipCoinsForStatusEffect(refAction, _stateInformation, coinFlipAmount);
							savedResult = result.HeadsCount;
							_matchOperation.RecordBlockedActionCoinFlip(definingEffect.effectID, savedResult);
							// When the flip needs player input, the action is reported as blocked
							// so it halts. The heads count is already recorded, so the next
							// evaluation skips the flip.
							if (_matchOperation.status == OperationStatus.WaitingForInput)
							{
								PelnetorServiceLogger.Log("Action WaitingForInput", PelnetorServiceLogger.LogLevel.LOG);
								return new ActionBlockEvaluationResult(true);
							}
						}

						// With 2 flips and 1 heads, both tags block (at least one heads, and 1 < 2
						// means at least one tails); with 2 heads, only the heads tag blocks.
						if (blockerEffect.effectTag == BlockCardActions.EffectTag.BlockCardActionsOnCoinFlipHeads)
						{
							// at least one heads
							blockSuccess = savedResult >= 1;
						}
						else if (blockerEffect.effectTag == BlockCardActions.EffectTag.BlockCardActionsOnCoinFlipTails)
						{
							// at least one tails
							blockSuccess = savedResult < coinFlipAmount;
						}
						break;
				}

				if (blockSuccess)
				{
					// Non-attacks return an empty modification list.
					List<ActionModification> modifications = new List<ActionModification>();
					if (isThisAttack)
					{
						string currentSubActionProcessID = _stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
						// The player whose metadata is read and set is chosen by the owner's side,
						// not the parent's.
						PlayerEntity targetPlayer = actionOwnerEntity.isPlayer1 ? _stateInformation.matchOperation.workingBoard.player1 : _stateInformation.matchOperation.workingBoard.player2;
						string priorFailEffect = targetPlayer.GetMetaData<string>(MetaDataKey.PlayerAttackFail);
						var effect = ActionVFX.NONE;
						// Only the first failure sets the metadata, lasting until before the end
						// of the turn. An existing Confusion value is kept, and any other existing
						// value leaves the effect as NONE.
						if (string.IsNullOrEmpty(priorFailEffect))
						{
							effect = ActionVFX.Fail;
							targetPlayer.SetMetaData(MetaDataKey.PlayerAttackFail, effect.ToString(), _parentEntity.isPlayer1, _stateInformation, PlayerDuration.UntilBeforeEndOfMyTurn);
						}
						else if (priorFailEffect.Equals(ActionVFX.Confusion.ToString()))
						{
							// Keep confusion effect if card is already confused.
							effect = ActionVFX.Confusion;
						}
						CreateUITriggerModification failAction = new CreateUITriggerModification(_parentAction, _parentEntity, _parentEntity.currentPos, _actionProcessID, currentSubActionProcessID, true, true, ClientTrigger.ActionEffect, (int)effect, _parentEntityID);
						modifications.Add(failAction);
					}
					return new ActionBlockEvaluationResult(true, modifications);
				}
			}
			return new ActionBlockEvaluationResult(false);
		}
	}
}
