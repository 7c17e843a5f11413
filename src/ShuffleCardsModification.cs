/*
 * Records a shuffle of one board position, with an optional list of excluded indices, a flag for
 * shuffling before movement and, through the second constructor, the addresses of the shuffled
 * entities. Both constructors replace a null excluded list with an empty one, so that list is
 * never null after construction. Printing shows only the shuffled position.
 */
using MatchLogic.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MatchLogic
{
    [Serializable]
    public class ShuffleCardsModification : ActionModification
    {
        [JsonProperty, DefaultValue(BoardPos.Player1Deck)] public BoardPos shuffledPos { get; private set; }
        [JsonProperty] public List<int> excludedPositions { get; private set; } = new List<int>();
        /// <summary>
        /// Left as an empty list when the first constructor is used; the second constructor stores
        /// the passed list as is, including null.
        /// </summary>
        [JsonProperty] public List<CardAddress> entitiesShuffled { get; private set; } = new List<CardAddress>();
        /// <summary>
        /// Public field, unlike the other members, so it can be changed after construction.
        /// </summary>
        [JsonProperty] public bool shuffleBeforeMovement;

        [JsonConstructor]
        public ShuffleCardsModification()
        {
            
        }

        public ShuffleCardsModification(
            BoardPos shuffledPos, 
            MatchAction modificationAction, 
            MatchEntity modificationOrigin,
            string actionProcessID,
            string subActionProcessID,
            List<int> excludedPositions = null,
            bool shuffleBeforeMovement = false)
            : base(modificationAction.actionGuid, modificationOrigin.entityID, actionProcessID, subActionProcessID)
        {
            this.shuffledPos = shuffledPos;
            this.excludedPositions = excludedPositions ?? new List<int>();
            this.shuffleBeforeMovement = shuffleBeforeMovement;
        }


        /// <summary>
        /// Same as the first constructor, plus the list of shuffled card addresses.
        /// </summary>
        public ShuffleCardsModification(
                    List<CardAddress> entitiesShuffled,
                    BoardPos shuffledPos, 
                    MatchAction modificationAction, 
                    MatchEntity modificationOrigin,
                    string actionProcessID,
                    string subActionProcessID,
                    List<int> excludedPositions = null,
                    bool shuffleBeforeMovement = false)
                    : base(modificationAction.actionGuid, modificationOrigin.entityID, actionProcessID, subActionProcessID)
        {
            this.shuffledPos = shuffledPos;
            this.entitiesShuffled = entitiesShuffled;
            this.excludedPositions = excludedPositions == null ? new List<int>() : excludedPositions;
            this.shuffleBeforeMovement = shuffleBeforeMovement;
        }

        public override string PrintInheritor(MatchBoard board, bool verbose)
        {
            // Excluded positions and shuffled entities are not included in the printed text.
            return $"ShuffledPos: {shuffledPos}";
        }
    }
}
