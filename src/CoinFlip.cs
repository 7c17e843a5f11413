using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace MatchLogic
{
	[Serializable]
	public class FlipCase
	{
		[JsonProperty]
		public int headsCount;

		[JsonProperty]
		[DefaultValue(NumberConditional.ConditionalType.Equal)]
		public NumberConditional.ConditionalType conditionalType;

		[JsonProperty]
		public int jumpTo;
		
		[JsonProperty]
		public bool goToNext;

	}

	/// <summary>
	/// A SubAction that controls flipping coins.  By default it flips one coin, or flips the CoinFlip
	/// status effect 'Skin' the player was using.
	/// </summary>
	[Serializable]
	public class CoinFlip : SubAction
	{
		[JsonProperty] [DefaultValue(CoinFlipType.JustFlip)]
		public CoinFlipType coinFlipType;
		[JsonProperty]
		public NumberVariableTotal flipCount = new NumberVariableTotal();
		[JsonProperty]
		public StringVariableTotal uiMessageOverride = new StringVariableTotal();
		[JsonProperty]
		public bool useOpponentsCoin;
		[JsonProperty]
		public bool stayOpen;
		[JsonProperty]
		public bool untilHeads;
		[JsonProperty]
		public bool untilTails;
		[JsonProperty]
		public List<int> subActionsToPerformOnEachHeads = new List<int>();
		[JsonProperty]
		public List<int> subActionsToPerformOnEachTails= new List<int>();
		[JsonProperty]
		public List<FlipCase> coinFlipCases = new List<FlipCase>();

		/// <summary>
		/// This is the hard upper bound on flips in one StartFlipCoins pass, so an "until tails"
		/// run that is forced to heads every time still ends.
		/// </summary>
		[JsonIgnore]
		private const int MaximumFlipCount = 1000;

		/// <summary>
		/// These are the characters used in the randomness and result strings sent to the client:
		/// '1' is heads and '0' is tails.
		/// </summary>
		public const char HeadsCharacter = '1';
		public const char TailsCharacter = '0';

		/// <summary>
		/// Flips the coins and then jumps to or inserts the configured subactions based on the result.
		/// Adds the coin flip Modification so it serializes the information out to the view code.
		/// </summary>
		/// <param name="parentAction"></param>
		/// <param name="selfEntity"></param>
		/// <param name="stateInformation"></param>
		/// <returns>Whether this flip coin effect was successful or not</returns>
		public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
		{
			// flipCount can ask for input. The method returns false and is run again later, so
			// nothing is flipped before every value is available.
			int numberOfCoins = flipCount?.GetValue(selfEntity,stateInformation) ?? 0;
			if(stateInformation.matchOperation.status == OperationStatus.WaitingForInput) return false;

			string messageOverride = uiMessageOverride?.GetValue(selfEntity,stateInformation) ?? "";
			if(stateInformation.matchOperation.status == OperationStatus.WaitingForInput) return false;
			
			// Validate if subaction is blocked
			IRandomBoolGetter randomBoolGetter = stateInformation.matchOperation.GetCoinFlipRandomBoolGetter();
			// Blocking is checked against the opponent of selfEntity. A blocked flip adds only a
			// fizzle effect and returns false without flipping.
			var opponent = selfEntity.isPlayer1 ? stateInformation.matchOperation.workingBoard.player2 : stateInformation.matchOperation.workingBoard.player1;
			SubAction.SubActionDataObject subactionDataObject = new SubActionDataObject { SubActionType = GetSubActionType() };
			bool blocked = MatchUtils.IsSubActionBlocked(opponent, subactionDataObject, parentAction, false, stateInformation);
			if(blocked)
			{
				var actionProcessID = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
				var subActionProcessID = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
				MatchUtils.AddFizzleVfxModification(parentAction, selfEntity, stateInformation, actionProcessID, subActionProcessID, selfEntity.entityID);
				return false;
			}
			
			// FlipCoins may stop partway for a player choice. On a rerun it resumes from the
			// stored coin flip state, so the same flips are not rolled twice.
			int numberOfHeads = FlipCoins(parentAction, selfEntity, stateInformation, randomBoolGetter, numberOfCoins, stayOpen, untilTails, true, useOpponentsCoin, messageOverride).HeadsCount;
			if(stateInformation.matchOperation.status == OperationStatus.WaitingForInput) return false;
			
			// This is a bit of a clunky way to do this, but the effect was created after the parameter was added
			// so if they don't insert actions this will be false and not force us to create a new effect
			if (coinFlipType == CoinFlipType.GoToSubAction)
			{
				// Cases are checked in list order, and the first match jumps. If no case matches,
				// processing just continues at the next subaction.
				foreach (var flipCase in coinFlipCases)
				{
					bool doJump = false;
					switch (flipCase.conditionalType)
					{
                        case NumberConditional.ConditionalType.LessThan:
							doJump = numberOfHeads < flipCase.headsCount;
							break;
						case NumberConditional.ConditionalType.LessThanEqual: 
							doJump = numberOfHeads <= flipCase.headsCount;
							break;
						case NumberConditional.ConditionalType.GreaterThan: 
							doJump = numberOfHeads > flipCase.headsCount;
							break;
						case NumberConditional.ConditionalType.GreaterThanEqual: 
							doJump = numberOfHeads >= flipCase.headsCount;
							break;
						case NumberConditional.ConditionalType.Equal: 
							doJump = numberOfHeads == flipCase.headsCount;
							break;
						case NumberConditional.ConditionalType.NotEqual:
							doJump = numberOfHeads != flipCase.headsCount; 
							break;
						// A NONE case never jumps. Any value not listed in this switch throws.
						default:
							throw new ArgumentOutOfRangeException(nameof(flipCase.conditionalType), $"Unhandled Conditional of type: {flipCase.conditionalType}");
						case NumberConditional.ConditionalType.NONE:
							break;
					}
		
					if (doJump)
					{
						// Set the current process index to "JumpTo".  On the next call to RunNextAction
						// in the parent action, the process will resume at the new action
						stateInformation.matchOperation.GetCurrentAction().SetCurrentProcessIndex(flipCase.jumpTo, true);
						break;	// break out of for loop, we want the first condition that's True evaluated
					}
				}
			}
			else if (coinFlipType == CoinFlipType.InsertActions)
			{
				// The heads subactions are inserted once per head, so 3 heads with a list of 2
				// inserts 6 subactions.
				if (numberOfHeads > 0 && subActionsToPerformOnEachHeads.Count > 0)
				{
					for (int i = 0; i < numberOfHeads; i++)
					{
						stateInformation.matchOperation.GetCurrentAction().InsertSubActionsByIndex(
							subActionsToPerformOnEachHeads, parentAction, "", stateInformation.matchOperation.workingBoard);
					}
				}

				// Tails are counted from the requested coin count. In an until-tails run the real
				// flip count can differ, so this count may not match the coins shown.
				int numberOfTails = numberOfCoins - numberOfHeads;
				if (numberOfTails > 0 && subActionsToPerformOnEachTails.Count > 0)
				{
					for (int i = 0; i < numberOfTails; i++)
					{
						stateInformation.matchOperation.GetCurrentAction().InsertSubActionsByIndex(
							subActionsToPerformOnEachTails, parentAction, "", stateInformation.matchOperation.workingBoard);
					}
				}
			}

			return true;
			
		}

		/// <summary>
		/// Flip the coin that the player currently owns. This coin will begin spinning and finish on heads or tails.
		/// </summary>
		/// <param name="blockAction">Action causing the flip. This is provided from a SubAction's CoinFlipBlock.</param>
		/// <param name="stateInformation">State Information with which to run the CoinFlip within.</param>
		/// <param name="flipCount">How many coins to flip</param>
		/// <returns></returns>
		public static IReadOnlyCoinFlipState FlipCoinsForStatusEffect(AppliedStatusEffectAction blockAction, StateInformation stateInformation, int flipCount)
		{
			// Set the current status effect check for this action so the effect state is tracked reliably
			stateInformation.SetCurrentStatusEffectCheck(blockAction);
			// The status effect check is set only for this call and cleared right after, so later
			// checks do not see this block action.
			var flipState = FlipCoins(blockAction, blockAction.parent, stateInformation, stateInformation.matchOperation.GetCoinFlipRandomBoolGetter(), flipCount);
			stateInformation.SetCurrentStatusEffectCheck(null);
			return flipState;
		}

		/// <summary>
		/// Flips the coin for the player and possibly the opponent.
		/// </summary>
		/// <param name="parentAction"></param>
		/// <param name="selfEntity"></param>
		/// <param name="stateInformation"></param>
		/// <param name="randomBoolGetter"></param>
		/// <param name="flipCountTotal"></param>
		/// <param name="stayOpen"></param>
		/// <param name="untilTails"></param>
		/// <param name="forActionsOnCard"></param>
		/// <param name="useOpponentsCoin"></param>
		/// <param name="messageOverride"></param>
		/// <returns>The state of the coin flip, including the number of flips which resulted in heads</returns>
		public static CoinFlipState FlipCoins(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation,
			IRandomBoolGetter randomBoolGetter, int flipCountTotal = 1, bool stayOpen = false, bool untilTails = false,
			bool forActionsOnCard = false, bool useOpponentsCoin = false, string messageOverride = "") 
		{
			bool isBoard = selfEntity is BoardEntity;
			// A null selfEntity counts as player 2 here. useOpponentsCoin then swaps the side.
			bool player1 = selfEntity?.isPlayer1 == true;
			string selfID = selfEntity?.entityID;

			// this exists as the call back would need to know what coin to flip as not all of us keep our coins (which is technically the coin flip entity's owner).
			if (useOpponentsCoin)
			{
				player1 = !player1;
			}

			stateInformation.UpdateParentEntityCategory(EntityCategory.CoinFlipEntity, isBoard, player1, selfID);

			// The state comes from the match operation and survives between calls. That lets an
			// input wait resume, and it is cleared only when flipping finishes.
			var flipState = stateInformation.matchOperation.GetCoinFlipState();
			while (flipState.ContinueFlipping)
			{
				flipState.ContinueFlipping = false;	// Assume this is the last iteration by default

				// When resuming after a reflip prompt, no new flips are rolled. The loop only
				// collects the player's answer to the earlier prompt.
				if (!flipState.AwaitingPlayerReflipChoice)
				{
					// If the player isn't waiting to choose to flip again, start a new set of flips
					flipState.HeadsCount = StartFlipCoins(parentAction, selfEntity, stateInformation, flipState, 
						randomBoolGetter, flipCountTotal, stayOpen, untilTails, 
						useOpponentsCoin, messageOverride);
					
					if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
					{
						// Once flip coins sets operation to waiting, return out of this function
						// Call it a second time and it will use the first flip order.
						// This exists so that only 1 animation plays for the flip since this function gets called twice when 
						// graphics have to respond.
						flipState.ContinueFlipping = true;
						return flipState;
					}
				}

				int attemptsAllowed = 0;
				AppliedStatusEffect maximumReflipAttemptStatusEffect = null;

				var coinFlipPlayer = useOpponentsCoin ? GetCoinFlipOpponent(stateInformation) : GetCoinFlipPlayer(stateInformation);
				var modifyCoinFlipStatusEffects = stateInformation.matchOperation.workingBoard.
					GetActiveStatusEffectsByType(typeof(ModifyCoinFlip), coinFlipPlayer, stateInformation);

				if (ShouldOfferReflip(forActionsOnCard, flipState, modifyCoinFlipStatusEffects) &&
				    TryGetModifyCoinFlipAppliedEffectWithMaximumReflips(
					    stateInformation, selfEntity, modifyCoinFlipStatusEffects, out maximumReflipAttemptStatusEffect))
				{
					attemptsAllowed = ((ModifyCoinFlip) maximumReflipAttemptStatusEffect.statusEffect)
						.numberOfAttempts.GetValue(selfEntity, stateInformation);
				}

				// Generate a new flip if the player has any tokens/effects that allow attempts greater than the current attempt count
				if (maximumReflipAttemptStatusEffect != null && attemptsAllowed > flipState.TotalAttempts - 1)
				{
					var playersChoice = ((ModifyCoinFlip) maximumReflipAttemptStatusEffect.statusEffect)
						.playersChoice.GetValue(selfEntity, stateInformation);
					
					if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
					{
						flipState.ContinueFlipping = flipState.AwaitingPlayerReflipChoice = true;
						flipState.CurrentReflipChoiceEffectSource = maximumReflipAttemptStatusEffect;
						return flipState;
					}

					flipState.AwaitingPlayerReflipChoice = false;
					flipState.CurrentReflipChoiceEffectSource = null;

					// Any answer other than the exact "option1_yes" ends the loop with the current
					// result.
					if (playersChoice.Equals("option1_yes"))
					{
						// Generate a new flip, and ensure the player will have time to choose if / when they'd like 
						// to make another attempt.
						flipState.ContinueFlipping = true;
						// Using a reflip clears the used player-choice skins, so they can apply
						// again to the new flip.
						maximumReflipAttemptStatusEffect.SetEffectUsed();
						flipState.FlipModificationsUsed.Clear();
						stateInformation.matchOperation.ClearSelections();
					}
					else
					{
						flipState.ContinueFlipping = false;
					}
				}
			}

			// Used statuses are consumed only after the final attempt, never during an input wait.
			RemoveAndDisableUsedCoinFlipStatuses(stateInformation, flipState);
			flipState.CoinFlipActionModification?.FinalizeCoinFlip();
			stateInformation.matchOperation.ClearCoinFlipState();
			return flipState;
		}

		internal static MatchEntity GetCoinFlipPlayer(StateInformation stateInformation)
		{
			// assume 0th entity is the player?
			var entities = stateInformation.GetEntitiesByCategory(EntityCategory.CoinFlipPlayer);
			return entities.FirstOrDefault();
		}

		internal static MatchEntity GetCoinFlipOpponent(StateInformation stateInformation)
		{
			// assume 0th entity is the player?
			var entities = stateInformation.GetEntitiesByCategory(EntityCategory.CoinFlipOpponent);
			return entities.FirstOrDefault();
		}

		private static bool ShouldOfferReflip(bool forActionsOnCard, CoinFlipState flipState,
			IEnumerable<AppliedStatusEffect> modifyCoinFlipStatusEffects)
		{
			// There must be at least one applicable status effect and the check must come from an action on a card
			return modifyCoinFlipStatusEffects.Any() && forActionsOnCard;
		}

		private static bool ModifyCoinFlipStatusEffectIsValid(AppliedStatusEffect appliedStatusEffect, 
			MatchEntity selfEntity, StateInformation stateInformation)
		{
			if (!(appliedStatusEffect.statusEffect is ModifyCoinFlip modifyCoinFlip))
			{
				return false;
			}

			return modifyCoinFlip.IsTargetAffected(selfEntity, stateInformation) && appliedStatusEffect.effectEnabled;
		}

		/// <summary>
		/// Iterates through each valid modify coin flip that allows reflip attempts and returns the one with the most
		/// allowed attempts. This is because if multiple cards with modify skins are in play the player has a choice
		/// to use but only the highest can function as an update.
		/// </summary>
		/// <param name="stateInformation"></param>
		/// <param name="selfEntity"></param>
		/// <param name="appliedModifyCoinFlipStatusEffects"></param>
		/// <param name="maximumModifyCoinFlipsAppliedEffect"></param>
		/// <returns></returns>
		private static bool TryGetModifyCoinFlipAppliedEffectWithMaximumReflips(StateInformation stateInformation, MatchEntity selfEntity,
			IEnumerable<AppliedStatusEffect> appliedModifyCoinFlipStatusEffects, out AppliedStatusEffect maximumModifyCoinFlipsAppliedEffect)
		{
			int maxReflips = 0;
			maximumModifyCoinFlipsAppliedEffect = null;
			
			foreach (var appliedModifyCoinFlipStatusEffect in appliedModifyCoinFlipStatusEffects)
			{
				var modifyCoinFlip = (ModifyCoinFlip) appliedModifyCoinFlipStatusEffect.statusEffect;
				if (!ModifyCoinFlipStatusEffectIsValid(appliedModifyCoinFlipStatusEffect, selfEntity, stateInformation) ||
				    modifyCoinFlip.effectTag != ModifyCoinFlip.EffectTag.AllowReattempt)
				{
					continue;
				}

				int currentReflips = modifyCoinFlip.numberOfAttempts.GetValue(selfEntity, stateInformation);
			
				// This uses a strict greater-than, so on a tie the first effect found wins.
				// Effects granting zero attempts are never selected.
				if (currentReflips > maxReflips)
				{
					maxReflips = currentReflips;
					maximumModifyCoinFlipsAppliedEffect = appliedModifyCoinFlipStatusEffect;
				}
			}

			return maximumModifyCoinFlipsAppliedEffect != null;
		}

		private static (CoinFlipOutcome appliedStatusEffect, AppliedStatusEffect responsibleModifyDamageStatusEffect) 
			GetOutcomeToTreatFlipAs(List<AppliedStatusEffect> modifyCoinFlipAppliedEffects, StateInformation stateInformation, MatchEntity selfEntity)
		{
			CoinFlipOutcome flipAsOutcome = CoinFlipOutcome.NONE;
			AppliedStatusEffect responsibleStatusEffect = null;

			foreach (var appliedStatusEffect in modifyCoinFlipAppliedEffects)
			{
				if (!ModifyCoinFlipStatusEffectIsValid(appliedStatusEffect, selfEntity, stateInformation))
				{
					continue;
				}

				// When several treat-as effects are valid, the last one in the list wins.
				if (appliedStatusEffect.statusEffect is ModifyCoinFlip modifyCoinFlip &&
				    modifyCoinFlip.effectTag == ModifyCoinFlip.EffectTag.TreatFlipsAsOutcome)
				{
					flipAsOutcome = modifyCoinFlip.treatFlipAsOutcome;
					responsibleStatusEffect = appliedStatusEffect;
				}
			}

			return (flipAsOutcome, responsibleStatusEffect);
		}

		private static bool TestIfOutcomeIsInPlayerChoice(string playerChoice, string outcome)
		{
			// This is a case-insensitive substring test, so "Heads" matches "option_heads".
			return playerChoice.ToLower().Contains(outcome.ToLower());
		}

		private static void RemoveAndDisableUsedCoinFlipStatuses(StateInformation stateInformation,  
			CoinFlipState flipState)
		{
			foreach (var usedStatusEffect in flipState.FlipModificationsUsed)
			{
				var modifyCoinFlip = (ModifyCoinFlip) usedStatusEffect.statusEffect;
				usedStatusEffect.SetEffectUsed();
				if (modifyCoinFlip.removedAfterUse)
				{
					stateInformation.matchOperation.workingBoard.GetEntityByID(usedStatusEffect.appliedToEntityID)
						.RemoveStatusEffectByEffectID(usedStatusEffect.effectID);
					stateInformation.matchOperation.workingBoard.InvalidateCachedEffect(typeof(ModifyCoinFlip));
				}
			}
		}

		private static int StartFlipCoins(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation, 
		    CoinFlipState flipState, IRandomBoolGetter randomBoolGetter, int flipCountTotal = 1, bool stayOpen = false, 
		    bool untilTails = false, bool opponentCoinIsBeingUsed = false, string messageOverride = "")
		{
			// An until-tails request runs even with a count of zero. Otherwise a count of zero or
			// less flips nothing and returns 0 heads.
			if (flipCountTotal <= 0 && !untilTails)
			{
				return 0;
			}
			
			StringBuilder randomnes = new StringBuilder();
			StringBuilder coinsResult = new StringBuilder();
			int numberOfHeads = 0;
			int flipCountRemaining = flipCountTotal;
			var loopCount = 0;
			
			CreateUITriggerModification uiTriggerToCreate = null;

			// If treating flips as outcome x multiple times this number could be greater than the number of flips!
			var queuedUsablePlayerChoiceSkins = new Queue<(AppliedStatusEffect, bool)>();
			var requestedUntilTails = untilTails;
			
			// The loop count is to prevent infinite loops being possible 
			// since the actions for the coin flip run after the flip itself the operation will
			// always move forward even if the player uses the modifier to get lucky (or unlucky) repeatedly.
			for (; (flipCountRemaining > 0 || untilTails) && loopCount < MaximumFlipCount; flipCountRemaining--, loopCount++)
			{
				var coinFlipPlayer = GetCoinFlipPlayer(stateInformation) ?? selfEntity;
				var modifyCoinFlipStatusEffects = stateInformation.matchOperation.workingBoard.
					GetActiveStatusEffectsByType(typeof(ModifyCoinFlip), coinFlipPlayer, stateInformation);


				foreach (var appliedStatusEffect in modifyCoinFlipStatusEffects)
				{
					if (!ModifyCoinFlipStatusEffectIsValid(appliedStatusEffect, selfEntity, stateInformation) ||
					    flipState.FlipModificationsUsed.Contains(appliedStatusEffect) ||
					    queuedUsablePlayerChoiceSkins.Any(queued => queued.Item1 == appliedStatusEffect))
					{
						continue;
					}

					if (appliedStatusEffect.statusEffect is ModifyCoinFlip modifyCoinFlip 
					    && modifyCoinFlip.effectTag == ModifyCoinFlip.EffectTag.PlayerChoice)
					{
						string playersChoice =  modifyCoinFlip.playersChoice.GetValue(selfEntity, stateInformation);
						// Returning -1 leaves the caller to see WaitingForInput. HeadsCount is set
						// to -1 until the call is repeated.
						if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
						{
							// Coin Flip UI is "enabled" here and the items will show that the player can select the 
							// modified coin flip chance
							return -1;
						}

						if (TestIfOutcomeIsInPlayerChoice(playersChoice, CoinFlipOutcome.Heads.ToString()))
						{
							queuedUsablePlayerChoiceSkins.Enqueue((appliedStatusEffect, true));
						}
						else if (TestIfOutcomeIsInPlayerChoice(playersChoice, CoinFlipOutcome.Tails.ToString()))
						{
							queuedUsablePlayerChoiceSkins.Enqueue((appliedStatusEffect, false));
						}
					}
				}
				
				bool value;

				if (queuedUsablePlayerChoiceSkins.Count == 0)
				{
					// No player choice skins are used, simple update flow applies
					value = randomBoolGetter.GetRandomBool();
				}
				else
				{
					// Dequeue and apply the next queued status effect's flip choice
					var appliedStatusEffectChoice = queuedUsablePlayerChoiceSkins.Dequeue();
     					value = appliedStatusEffectChoice.Item2;
     					flipState.FlipModificationsUsed.Add(appliedStatusEffectChoice.Item1);
    				}

				// if we're not left open to randomness (0/1) override! do so here as index and not bool to keep parity with cards in my collection.
				if (stateInformation.matchOperation.workingBoard.coinState > -1)
				{
					if (stateInformation.matchOperation.workingBoard.coinState == 0)
					{
						value = true;
					}
					else if (stateInformation.matchOperation.workingBoard.coinState == 1)
					{
						value = false;
					}
				}
					
				// This is checked again for every flip, so each coin records its raw value in
				// randomnes and its treated value in coinsResult.
				var (outcomeEffect, responsibleEffect) = GetOutcomeToTreatFlipAs(modifyCoinFlipStatusEffects, stateInformation, selfEntity);
				var flipAsGuaranteeedOutcome = outcomeEffect;
				var applicableTreatFlipAsOutcomeStatusEffect = responsibleEffect;

				// Shows 1 for Heads, 0 for Tails
				if (value)
				{
					randomnes.Append('1');

					// If a 1 flip was applied and the modifier was set to treat the flip as Tails, we force a '0'
					if (flipAsGuaranteeedOutcome == CoinFlipOutcome.Tails)
					{
						coinsResult.Append('0');
						value = false;
					}
					else
					{
						coinsResult.Append('1');
						numberOfHeads++;
					}
				}
				else
				{
					randomnes.Append('0');

					// If a 0 flip was applied and the modifier was set to treat the flip as Heads, we force a '1'
					if (flipAsGuaranteeedOutcome == CoinFlipOutcome.Heads)
					{
						coinsResult.Append('1');
						numberOfHeads++;
						value = true;
					}
					else
					{
						coinsResult.Append('0');
					}
				}

				if (flipAsGuaranteeedOutcome != CoinFlipOutcome.NONE)
				{
					uiTriggerToCreate = CreateUiTriggerMessageWhenTreatingFlipAsOutcome(selfEntity, 
						stateInformation, applicableTreatFlipAsOutcomeStatusEffect);
				}

				// Note that if we were requested "Until Tails", we add an additional flip to the total
				// so that the loop runs until the final HEADS flip is show, and then 1 more resulting in Tails.
				// The loop count check in the loop condition is there so we don't accidentally create too many flips
				if (untilTails)
				{
					// This raises only the local total. The loop is driven by untilTails and
					// MaximumFlipCount, not by this count.
					flipCountTotal++;
				}
				
				// The tails that ends the run is still recorded in both strings before the break.
				if (untilTails && !value)
				{
					break; // end the loop
				}
			}

			// Dynamically set the CoinFlip card information here
			var coinFlipEntityIsPlayer1Card = true;
			if (selfEntity is CardEntity selfCardEntity)
			{
				coinFlipEntityIsPlayer1Card = selfCardEntity.isPlayer1;
			}
			else if (stateInformation.triggerEvent.triggerEntity is CardEntity triggerEventCardEntity)
			{
				coinFlipEntityIsPlayer1Card = triggerEventCardEntity.isPlayer1;
			}

			var selfEntityToUse = selfEntity;
			if (opponentCoinIsBeingUsed)
			{
				// With the opponent's coin, the side is flipped and the entity comes from the coin
				// flip player category, which may be null.
				coinFlipEntityIsPlayer1Card = !coinFlipEntityIsPlayer1Card;
				selfEntityToUse = GetCoinFlipPlayer(stateInformation);
			}
			
			CoinFlipModification coinFlipMod = new CoinFlipModification(numberOfHeads, randomnes.ToString(), coinsResult.ToString(),
				stayOpen, requestedUntilTails, coinFlipEntityIsPlayer1Card, messageOverride, parentAction, 
				selfEntityToUse, stateInformation,
				stateInformation.matchOperation.GetCurrentAction().actionProcessID,
				stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID()
			);

			flipState.CoinFlipActionModification = coinFlipMod;
			flipState.FlipTreatedAsUiModification = uiTriggerToCreate;
			// This is incremented only when a flip modification is actually created, not on the
			// early returns.
			flipState.TotalAttempts++;
			
			stateInformation.matchOperation.AddModification(coinFlipMod);
			if (uiTriggerToCreate != null)
			{
				stateInformation.matchOperation.AddModification(uiTriggerToCreate);
			}
				
			return numberOfHeads;
		}

		private static CreateUITriggerModification CreateUiTriggerMessageWhenTreatingFlipAsOutcome(MatchEntity selfEntity, 
			StateInformation stateInformation, AppliedStatusEffect originModifyFlipStatusEffect)
		{
			const ClientTrigger triggerKey = ClientTrigger.ShowMessageBar;
			var modifyCoinFlip = originModifyFlipStatusEffect.statusEffect as ModifyCoinFlip;
			string triggerMessage = modifyCoinFlip?.treatFlipAsOutcomeLocString.GetValue(selfEntity, stateInformation) ?? string.Empty;
			int triggerMessageMs = modifyCoinFlip?.treatFlipAsOutcomeMessageDuration.GetValue(selfEntity, stateInformation) ?? 0;
					
			LocParameterProvider provider = new LocParameterProvider();
			List<Tuple<string, string>> locParams = new List<Tuple<string,string>>
			{
				provider.GetActionCardGuidParam(originModifyFlipStatusEffect.appliedByEntityID),
				provider.GetActionSourceIdParam(originModifyFlipStatusEffect.actionSourceID)
			};
					
			// The message is sent to both players with an empty action process ID, and it
			// originates from the entity that applied the effect.
			string actionProcessId = string.Empty;
			return new CreateUITriggerModification(stateInformation, actionProcessId, originModifyFlipStatusEffect.appliedByEntityID,
				true, true, triggerKey, triggerMessageMs, triggerMessage, locParams);
		}

		internal override List<Tuple<string,string>> GetLocParams()
		{
			return new List<Tuple<string, string>>();
		}

		public override SubActionType GetSubActionType()
		{
			return SubActionType.CoinFlip;
		}
	}
}
