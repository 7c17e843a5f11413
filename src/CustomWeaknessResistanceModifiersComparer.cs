/*
 * Orders ModifyWeaknessResistance effects by a computed rank, highest first, for one card and base
 * value. Modify-value effects rank by their calculated integer value, SetWeaknessType ranks 2 when
 * originalValue is 0, and every other tag ranks as originalValue.
 */
using System.Collections.Generic;

namespace MatchLogic
{
	internal class CustomWeaknessResistanceModifiersComparer : IComparer<AppliedStatusEffect>
	{
		private readonly StateInformation stateInformation;
		private readonly int originalValue;
		private readonly CardEntity cardEntity;
			
		public CustomWeaknessResistanceModifiersComparer(CardEntity _cardEntity,  StateInformation _stateInformation, int _originalValue)
		{
			cardEntity = _cardEntity;
			stateInformation = _stateInformation;
			originalValue = _originalValue;
		}
			

		private int GetModifyWeaknessResistanceValue(AppliedStatusEffect appliedEffect)
		{
			// The cast throws InvalidCastException if an effect whose statusEffect is not a
			// ModifyWeaknessResistance is compared.
			var effectTag = ((ModifyWeaknessResistance)appliedEffect.statusEffect).effectTag;

			// Edge Case
			if (effectTag == ModifyWeaknessResistance.EffectTag.SetWeaknessType && originalValue == 0)
			{
				return 2;
			}
					
			if (effectTag == ModifyWeaknessResistance.EffectTag.ModifyWeaknessValue ||
			    effectTag == ModifyWeaknessResistance.EffectTag.ModifyResistanceValue)
			{
				// The applier is looked up by appliedByEntityID on the working board, and the
				// value is computed against this comparer's card.
				return appliedEffect.CalculateAndCacheStatusEffectIntValue(
					stateInformation.matchOperation.workingBoard.GetEntityByID(appliedEffect.appliedByEntityID),
					cardEntity, stateInformation);
			}

			return originalValue;
		}

		public int Compare(AppliedStatusEffect x, AppliedStatusEffect y)
		{
			var effectiveWeaknessValueForEffectX = GetModifyWeaknessResistanceValue(x);
			var effectiveWeaknessValueForEffectY = GetModifyWeaknessResistanceValue(y);

			// Example: ranks 3 and 1 return -1, so the effect ranked 3 sorts first.
			if (effectiveWeaknessValueForEffectX > effectiveWeaknessValueForEffectY)
			{
				return -1;
			}
			if(effectiveWeaknessValueForEffectX < effectiveWeaknessValueForEffectY)
			{
				return 1;
			}

			return 0;
		}
	}
}
