/*
 * Reads one number about a player or the match, chosen by userField, for the player resolved from
 * the player setting relative to selfEntity. Most fields read counters from player or board
 * metadata or from limit methods on the player entity, and some subtract a counter from a limit.
 * Prizes are counted from the board's prize slots, additional prizes come from ModifyPrize
 * effects, and the first bench-discard player comes from the injected provider. The result is
 * wrapped with its field so damage terms can record which field was read.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace MatchLogic
{
	[Serializable]
	public class UserDataNumber : NumberVariable
	{
		[JsonProperty] [DefaultValue(EntityCategoryPlayerSubset.Both)]
		public EntityCategoryPlayerSubset player;

		[JsonProperty] [DefaultValue(UserField.EnergyPlayed)]
		public UserField userField;
		
		/// <summary>
		/// Not serialized; the JSON constructor fills it from UserDataNumberProvider.GetInstance,
		/// while the other constructor takes any provider.
		/// </summary>
		[JsonIgnore]
		private IUserDataNumberProvider userDataNumberProvider;

		[JsonConstructor]
		public UserDataNumber() : this(UserDataNumberProvider.GetInstance())
		{
		}
		
		public UserDataNumber(IUserDataNumberProvider userDataNumberProvider)
		{
			this.userDataNumberProvider = userDataNumberProvider;
		}

		/// <summary>
		/// The numbers are explicit and not in declaration order, so a member's position says
		/// nothing about its value, and a new member needs an unused number.
		/// </summary>
		public enum UserField
		{
			NONE = 0,
			BenchLimit = 1,
			RemainingBench = 2,
			TotalGameTurns = 3,
			RemainingPrizes = 4,
			PrizesTakenLastTurn = 5,
			PrizesTakenTotal = 15,
			AdditionalPrizesToTake = 20,
			SupportersPlayed = 6,
			SupportersRemaining = 7,
			SupporterLimit = 8,
			EnergyPlayed = 9,
			EnergyRemaining = 10,
			EnergyLimit = 11,
			StadiumsPlayed = 12,
			GXUses = 13,
			VStarPowerUses = 18,
			PreviousDamageDone = 14,
			PlayerNumber = 16,
			PlayerTurns = 17,
			FirstActivePromotionPlayer = 19,
			FirstBenchDiscardPlayer = 21
		}

		public override NumberVariableValue GetVariableValue(MatchEntity selfEntity, StateInformation stateInformation)
		{
			var result = 0;
			// useP1 picks both the player entity and, for the bench and prize fields, which side's
			// board lists are read.
			var useP1 = EntityLocation.ShouldUseP1(selfEntity, stateInformation, player);
			var playerEntity = useP1 ? stateInformation.matchOperation.workingBoard.player1 : stateInformation.matchOperation.workingBoard.player2;
			switch (userField)
			{
				case UserField.NONE:
					break;
				case UserField.BenchLimit:
					result = playerEntity.GetBenchLimit(stateInformation);
					break;
				case UserField.RemainingBench:
					// Free bench slots, e.g. a limit of 5 with 3 benched gives 2.
					result = playerEntity.GetBenchLimit(stateInformation) - (useP1 ? stateInformation.matchOperation.workingBoard.p1Bench.Count : stateInformation.matchOperation.workingBoard.p2Bench.Count);
					break;
				case UserField.TotalGameTurns:
					result = stateInformation.matchOperation.workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.TotalTurnCount, -1, true);
					break;
				case UserField.PlayerTurns:
					result = playerEntity.GetMetaData<int>(MetaDataKey.PlayerTurnCount, -1, true);
					break;
				case UserField.RemainingPrizes:
					// Counts only non-null prize slots, e.g. six slots with two null give 4.
					if (useP1)
					{
						foreach (var card in stateInformation.matchOperation.workingBoard.p1Prize)
						{
							if (card != null)
								result++;
						}
					}
					else
					{
						foreach (var card in stateInformation.matchOperation.workingBoard.p2Prize)
						{
							if (card != null)
								result++;
						}
					}
					break;
				case UserField.PrizesTakenLastTurn:
					result = playerEntity.GetMetaData<int>(MetaDataKey.PlayerPrizesTakenLastTurn, -1, true);
					break;
				case UserField.PrizesTakenTotal:
					result = playerEntity.GetMetaData<int>(MetaDataKey.PlayerPrizesTakenTotal, -1, true);
					break;
				case UserField.AdditionalPrizesToTake:
					result = GetAdditionalPrizeAmount(stateInformation, playerEntity);
					break;
				case UserField.SupportersPlayed:
					result = playerEntity.GetMetaData<int>(MetaDataKey.PlayerPlayedFromHandSupporterCard, -1, true);
					break;
				case UserField.SupportersRemaining:
					// The limit minus the supporters played, e.g. a limit of 1 with one played
					// gives 0; EnergyRemaining works the same way.
					result = playerEntity.GetSupporterLimit(stateInformation) - playerEntity.GetMetaData<int>(MetaDataKey.PlayerPlayedFromHandSupporterCard, -1, true);
					break;
				case UserField.SupporterLimit:
					result = playerEntity.GetSupporterLimit(stateInformation);
					break;
				case UserField.EnergyPlayed:
					result = playerEntity.GetMetaData<int>(MetaDataKey.PlayerPlayedFromHandEnergyCard, -1, true);
					break;
				case UserField.EnergyRemaining:
					result = playerEntity.GetEnergyLimit(stateInformation) - playerEntity.GetMetaData<int>(MetaDataKey.PlayerPlayedFromHandEnergyCard, -1, true);
					break;
				case UserField.EnergyLimit:
					result = playerEntity.GetEnergyLimit(stateInformation);
					break;
				case UserField.StadiumsPlayed:
					result = playerEntity.GetMetaData<int>(MetaDataKey.PlayerStadiumPlayed, -1, true);
					break;
				case UserField.GXUses:
					result = playerEntity.GetMetaData<int>(MetaDataKey.PlayerUsedGx, -1, true);
					break;
				case UserField.VStarPowerUses:
					result = playerEntity.GetMetaData<int>(MetaDataKey.PlayerUsedVStarPower, -1, true);
					break;
				case UserField.PlayerNumber:
					// 1 for player 1, otherwise 2.
					result = playerEntity.isPlayer1 ? 1 : 2;
					break;
				case UserField.FirstActivePromotionPlayer:
					BoardEntity boardEntity = stateInformation.matchOperation.workingBoard.boardEntity;
					// Defaults to the player who is not current: a stored current player of 1
					// gives 2, and any other stored value gives 1.
					int firstActivePromotionPlayer = boardEntity.GetMetaData<int>(MetaDataKey.GameCurrentPlayer, -1, true) == 1 ? 2 : 1;
					var appliedStatusEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyGame), boardEntity, stateInformation);
					// ModifyGame effects on the board tagged ModifyFirstActivePromotionPlayer
					// override the default, resolved relative to selfEntity; if several match, the
					// last one enumerated wins.
					foreach (AppliedStatusEffect appliedStatusEffect in appliedStatusEffects)
					{
						if (appliedStatusEffect.statusEffect is ModifyGame modifyGame && modifyGame.effectTag == ModifyGame.EffectTag.ModifyFirstActivePromotionPlayer)
						{
							firstActivePromotionPlayer = EntityLocation.ShouldUseP1(selfEntity, stateInformation, modifyGame.firstChoicePlayer) ? 1 : 2;
						}
					}
					result = firstActivePromotionPlayer;
					break;
				case UserField.FirstBenchDiscardPlayer:
					result = userDataNumberProvider.GetFirstBenchDiscardPlayer(stateInformation.matchOperation.workingBoard);
					break;
				default:
					// Any value outside the handled members, such as an int cast to UserField,
					// throws.
					throw new ArgumentOutOfRangeException(nameof(userField), "Unhandled UserField: " + userField);
			}
			return new UserDataNumberValue(result, userField);
		}

		/// <summary>
		/// Sums the int values of ModifyPrize effects on the player that are tagged
		/// ModifyPlayerPrizesToTake and affect that player, e.g. two such effects worth 1 each give
		/// 2; with none, the result is 0.
		/// </summary>
		private int GetAdditionalPrizeAmount(StateInformation stateInformation, PlayerEntity playerEntity)
		{
			var count = 0;
			var appliedStatusEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyPrize), playerEntity, stateInformation);
			foreach (AppliedStatusEffect appliedStatusEffect in appliedStatusEffects)
			{
				if (appliedStatusEffect.statusEffect is ModifyPrize modifyPrize && modifyPrize.IsTargetAffected(playerEntity, stateInformation))
				{
					if (modifyPrize.effectTag == ModifyPrize.EffectTag.ModifyPlayerPrizesToTake)
					{
						count += modifyPrize.GetIntValue(stateInformation.matchOperation.workingBoard.GetEntityByID(appliedStatusEffect.appliedByEntityID), playerEntity, stateInformation);
					}
				}
			}
			return count;
		}
	}
}
