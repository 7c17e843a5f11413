/*
 * Describes one card for test setup and is read from JSON. It holds a card source ID, a target
 * board position, damage counters, status effect tags and nested cards for attached energy, tools
 * and evolutions. Helper methods map the target position to a player's deck or bench and report
 * whether the card lands on the board.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using System;

namespace MatchLogic.source.MatchLogic.TestCommands
{
    [Serializable]
    public class FakeCardEntity
    {
        [JsonProperty]
        public string cardSourceID = "";
        [JsonProperty]
        public int simplePos = 0;
        /// <summary>
        /// The attribute records Player1Hand as the Json.NET default-value setting, but a field no
        /// constructor sets starts at NONE.
        /// </summary>
        [JsonProperty]
        [DefaultValue(BoardPos.Player1Hand)]
        public BoardPos targetPos;
        [JsonProperty]
        public int damageCounters = 0;
        [JsonProperty]
        public List<FakeCardEntity> attachedEnergy = new List<FakeCardEntity>();
        [JsonProperty]
        public List<FakeCardEntity> attachedTools = new List<FakeCardEntity>();
        [JsonProperty]
        public List<FakeCardEntity> evolvesFrom = new List<FakeCardEntity>();
        [JsonProperty]
        public List<SpecialConditionEffect.EffectTag> appliedStatusEffects = new List<SpecialConditionEffect.EffectTag>();

        [JsonConstructor]
        public FakeCardEntity()
        { }

        /// <summary>
        /// Lists are assigned as given, so passing null replaces the empty-list defaults with null.
        /// </summary>
        public FakeCardEntity(string cardSourceID, int simplePos, BoardPos targetPos, int damageCounters, List<FakeCardEntity> attachedEnergy,
            List<FakeCardEntity> attachedTools, List<FakeCardEntity> evolvesFrom, List<SpecialConditionEffect.EffectTag> appliedStatusEffects)
        {
            this.cardSourceID = cardSourceID;
            this.simplePos = simplePos;
            this.targetPos = targetPos;
            this.damageCounters = damageCounters;
            this.attachedEnergy = attachedEnergy;
            this.attachedTools = attachedTools;
            this.evolvesFrom = evolvesFrom;
            this.appliedStatusEffects = appliedStatusEffects;
        }

        /// <summary>
        /// The shorter constructors leave simplePos at 0 and keep the empty-list defaults for every
        /// nested list.
        /// </summary>
        public FakeCardEntity(string cardSourceID, BoardPos targetPos, int damageCounters)
        {
            this.cardSourceID = cardSourceID;
            this.targetPos = targetPos;
            this.damageCounters = damageCounters;
        }

        public FakeCardEntity(string cardSourceID, BoardPos targetPos)
        {
            this.cardSourceID = cardSourceID;
            this.targetPos = targetPos;
        }

        public FakeCardEntity(string cardSourceID)
        {
            this.cardSourceID = cardSourceID;
        }

        /// <summary>
        /// True only for the seven listed Player1 zones; Player1's pending positions, NONE and
        /// every Player2 or board position give false.
        /// </summary>
        public bool TargetPlayer1()
        {
            return targetPos == BoardPos.Player1Active
                || targetPos == BoardPos.Player1Bench
                || targetPos == BoardPos.Player1Deck
                || targetPos == BoardPos.Player1Discard
                || targetPos == BoardPos.Player1Hand
                || targetPos == BoardPos.Player1LostZone
                || targetPos == BoardPos.Player1Prize;
        }

        /// <summary>
        /// Any target outside those Player1 zones, NONE included, maps to Player2's deck.
        /// </summary>
        public BoardPos GetFromDeck()
        {
            if (TargetPlayer1())
            {
                return BoardPos.Player1Deck;
            }


            return BoardPos.Player2Deck;
        }

        /// <summary>
        /// Same split as GetFromDeck: any target that is not a listed Player1 zone falls to
        /// Player2's bench.
        /// </summary>
        public BoardPos GetFromBench()
        {
            if (TargetPlayer1())
            {
                return BoardPos.Player1Bench;
            }

            return BoardPos.Player2Bench;
        }

        /// <summary>
        /// True for an active or bench target of either player; hand, deck and other zones give
        /// false.
        /// </summary>
        public bool DaldedorOnBoard()
        {
            return targetPos == BoardPos.Player1Active
                || targetPos == BoardPos.Player1Bench
                || targetPos == BoardPos.Player2Active
                || targetPos == BoardPos.Player2Bench;
        }
    }
}
