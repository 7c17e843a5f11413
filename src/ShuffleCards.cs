/*
 * Shuffles the cards at one board position while keeping chosen cards in their places. The
 * position is resolved from shuffleSelection. The entities in excludeOptions are then turned into
 * their indexes within the card list at that position. Both resolutions may request input,
 * returning false first. A ShuffleCardsModification with the excluded indexes is recorded unless
 * ignoreMod is set.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
    public class ShuffleCards : SubAction
    {
        /// <summary>
        /// Cards we want to shuffle.
        /// </summary>
        [JsonProperty] public EntityLocation shuffleSelection = new EntityLocation();
        /// <summary>
        /// Entities listed here keep their index during the shuffle. Entities that are not cards,
        /// or are not at the shuffled position, are ignored.
        /// </summary>
        [JsonProperty] public EntityGrouping excludeOptions = new EntityGrouping();
        /// <summary>
        /// When true, the board is still shuffled but no modification is recorded.
        /// </summary>
        [JsonProperty] public bool ignoreMod;

        [JsonConstructor]
        public ShuffleCards()
        { }

        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            BoardPos shuffleLocation = shuffleSelection.GetBoardPos(selfEntity, stateInformation);
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                return false;
            }


            // A null grouping is treated as an empty exclusion list.
            List<MatchEntity> excludeEntities = excludeOptions?.GetEntities(selfEntity, stateInformation) ?? new List<MatchEntity>();
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                return false;
            }

            List<int> excludeIndexes = new List<int>();
            for (int i = 0; i < excludeEntities.Count; i++)
            {
                if (excludeEntities[i] is CardEntity cardToExlude)
                {
                    int cardIndex = -1;
                    // The index is taken from the list of cards at the shuffle position. For
                    // example, if the excluded card is the third card there, its index is 2, and a
                    // card found elsewhere gives -1 and is dropped.
                    cardIndex = MatchUtils.GetCardEntitiesAtPosition(shuffleLocation, stateInformation).IndexOf(cardToExlude);
                    if (cardIndex > -1)
                    {
                        excludeIndexes.Add(cardIndex);
                    }
                }
            }

            // If the shuffle helper reports failure, the method returns false and records nothing.
            if(!MatchUtils.ShuffleCardsAtBoardPos(shuffleLocation, stateInformation, excludeIndexes))
            {
                return false;
            }

            string actionProcessID = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            string subactionProcessID = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
            // The process IDs above are read whether or not a modification is then created.
            if (!ignoreMod)
            {
                ActionModification actionModification = new ShuffleCardsModification(shuffleLocation, parentAction, selfEntity, actionProcessID, subactionProcessID, excludeIndexes);
                stateInformation.matchOperation.AddModification(actionModification);
            }

            return true;
        }


        #region Client-only functions
        internal override List<Tuple<string, string>> GetLocParams()
        {
            List<Tuple<string, string>> locParamList = new List<Tuple<string, string>>();
            return locParamList;
        }
        #endregion

        public override SubActionType GetSubActionType()
        {
            return SubActionType.ShuffleCards;
        }
    }
}
