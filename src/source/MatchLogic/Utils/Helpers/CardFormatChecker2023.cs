/*
 * Checks whether a card format is accepted by an entity's set of formats, with a narrower widening
 * rule than CardFormatChecker.
 */
using System.Collections.Generic;

namespace MatchLogic.source.MatchLogic.Utils.Helpers
{
    /// <summary>
    /// Unlike CardFormatChecker, TrainerTool no longer matches TrainerItem. Only TrainerItemDaldedor
    /// does.
    /// </summary>
    public class CardFormatChecker2023 : ICardFormatChecker
    {
        /// <summary>
        /// Example: the set {TrainerItem} with TrainerTool now gives false, while
        /// TrainerItemDaldedor still gives true.
        /// </summary>
        public bool SatisfiesCardFormat(HashSet<CardFormat> entityFormatTypes, CardFormat cardFormat)
        {
            if (entityFormatTypes.Contains(cardFormat))
            {
                return true;
            }

            if (cardFormat == CardFormat.TrainerItemDaldedor && entityFormatTypes.Contains(CardFormat.TrainerItem))
            {
                return true;
            }

            return false;
        }
    }
}
