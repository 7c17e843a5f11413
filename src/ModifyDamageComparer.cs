/*
 * Orders applied ModifyDamage status effects by where their effect tag sits in SortOrder, from
 * SetDamageGiven first to RepeatAttack last; null entries sort after non-null ones.
 */
using System;
using System.Collections.Generic;

namespace MatchLogic
{
    public class ModifyDamageComparer : IComparer<AppliedStatusEffect>
    {
        public static readonly List<ModifyDamage.EffectTag> SortOrder = new List<ModifyDamage.EffectTag>
        {
            ModifyDamage.EffectTag.SetDamageGiven,
            ModifyDamage.EffectTag.ReduceDamageGiven,
            ModifyDamage.EffectTag.BoostDamageGiven,
            ModifyDamage.EffectTag.BoostDamageTaken,
            ModifyDamage.EffectTag.ReduceDamageTaken,
            ModifyDamage.EffectTag.SetDamageTaken,
            ModifyDamage.EffectTag.IgnoreEffectsOnTarget,
            ModifyDamage.EffectTag.RepeatAttack
        };

        public int Compare(AppliedStatusEffect first, AppliedStatusEffect second)
        {
            if (first is null && second is null)
            {
                return 0;
            }

            if (first is null)
            {
                return 1;
            }

            if (second is null)
            {
                return -1;
            }

            // A null statusEffect passes these casts and, by the checks below, sorts before a
            // non-null one, the opposite of a null entry.
            var a = (ModifyDamage) first.statusEffect;
            var b = (ModifyDamage) second.statusEffect;


            if (ReferenceEquals(a, b))
            {
                return 0;
            }

            if (b is null)
            {
                return 1;
            }

            if (a is null)
            {
                return -1;
            }

            // Subtracts list indexes: ReduceDamageGiven (1) against SetDamageTaken (5) gives -4,
            // so the reduction comes first; a tag missing from SortOrder gets -1 and sorts ahead
            // of every listed tag.
            return SortOrder.IndexOf(a.effectTag) - SortOrder.IndexOf(b.effectTag);
        }
    }
}
