/*
 * Checks whether a card format is accepted by an entity's set of formats. An exact match always
 * passes, with one widening toward TrainerItem.
 */
using System.Collections.Generic;

namespace MatchLogic.source.MatchLogic.Utils.Helpers
{
    /// <summary>
    /// TrainerItemDaldedor and TrainerTool also count as matching when the entity accepts
    /// TrainerItem.
    /// </summary>
    public class CardFormatChecker : ICardFormatChecker
    {
        /// <summary>
        /// The widening goes one way only. Example: the set {TrainerItem} with TrainerTool gives
        /// true, but the set {TrainerTool} with TrainerItem gives false.
        /// </summary>
        public bool SatisfiesCardFormat(HashSet<CardFormat> entityFormatTypes, CardFormat cardFormat)
        {
            if (entityFormatTypes.Contains(cardFormat))
            {
                return true;
            }

            if ((cardFormat == CardFormat.TrainerItemDaldedor || cardFormat == CardFormat.TrainerTool) &&
                entityFormatTypes.Contains(CardFormat.TrainerItem))
            {
                return true;
            }

            return false;
        }
    }
}
