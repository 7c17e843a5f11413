/*
 * Records cards revealed by an action and who may see them. Each reveal type maps to a data
 * object: CardMatch uses MatchingRevealCardsModData, which holds reveal groups; every other type
 * uses RevealCardsModData, which holds per-card deltas and viewer flags. Revealed cards and view
 * flags are written both to the top-level fields and to the data object. Every revealed card is
 * added to updated entities. Privatize hides cards in private positions from a viewer who is not
 * allowed to see them, and the event step turns each remaining updated entity into an
 * EntityRevealed event.
 */
using MatchLogic.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace MatchLogic
{
    [Serializable]
    public class RevealCardsModification : ActionModification
    {
        [JsonProperty, Obsolete("To be removed in version 1.3, will be located in actionModificationData instead.")] 
        public bool revealToP1 { get; private set; } = false;
        [JsonProperty, Obsolete("To be removed in version 1.3, will be located in actionModificationData instead.")] 
        public bool revealToP2 { get; private set; } = false;
        [JsonProperty] public RevealCards.RevealType revealType { get; private set; } = RevealCards.RevealType.Default;
        /// <summary>
        /// Excluded from JSON and rebuilt for each instance; the constructor makes the same choice
        /// of data class directly.
        /// </summary>
        [JsonIgnore] public readonly Dictionary<RevealCards.RevealType, Type> modificationMapping = new Dictionary<RevealCards.RevealType, Type>()
        {
            { RevealCards.RevealType.Default,           typeof(RevealCardsModData) },
            { RevealCards.RevealType.Board,             typeof(RevealCardsModData) },
            { RevealCards.RevealType.Mulligan,          typeof(RevealCardsModData) },
            { RevealCards.RevealType.PrizeFlip,         typeof(RevealCardsModData) },
            { RevealCards.RevealType.FullScreenScroll,  typeof(RevealCardsModData) },
            { RevealCards.RevealType.CardMatch,         typeof(MatchingRevealCardsModData) },
        };

        [JsonProperty, Obsolete("To be removed in version 1.3, will be located in actionModificationData instead.")]
        public List<RevealCardDelta> revealedCardsDelta = new List<RevealCardDelta>();

        [Serializable]
        public class RevealCardDelta
        {
            /// <summary>
            /// Holds only the address; the card's ID and position at reveal time are read from it.
            /// </summary>
            [JsonProperty] public CardAddress cardAddress;

            public string Print(MatchBoard board, bool verbose)
            {
                string cardName = "";
                if (board.GetEntityByID(cardAddress.entityID) is CardEntity card)
                {
                    cardName = $"CardName: {card.cardName} ({card.cardSourceID})\n";
                }
                return $"{cardName}" +
                       $"{(verbose ? $"EntityID: {cardAddress.entityID}\n" : string.Empty)}" +
                       $"CurPos: {cardAddress.pos}";
            }
        }

        [Serializable]
        public class MatchRevealGroup
        {
            /// <summary>
            /// Setters are protected, so outside code fills a group only through the five-argument
            /// constructor.
            /// </summary>
            [JsonProperty] public bool IsPlayer1 { get; protected set; } = false;
            [JsonProperty] public string PlayerLabelLocID { get; protected set; } = "";
            [JsonProperty] public string OpponentLabelLocID { get; protected set; } = "";
            [JsonProperty] public ReadOnlyCollection<string> RevealedCardEntities { get; protected set; } = new ReadOnlyCollection<string>(new List<string>());
            [JsonProperty] public ReadOnlyCollection<string> HighlightedCardEntities { get; protected set; } = new ReadOnlyCollection<string>(new List<string>());
       
            [JsonConstructor]
            public MatchRevealGroup()
            {

            }

            public MatchRevealGroup(
                bool isPlayer1, 
                string playerLocId, 
                string opponentLocId, 
                IList<string> revealedCardEntities, 
                IList<string> highlightedCardEntities)
            {
                IsPlayer1 = isPlayer1;
                PlayerLabelLocID = playerLocId;
                OpponentLabelLocID = opponentLocId;
                // ReadOnlyCollection wraps the list it is given rather than copying it, so later
                // changes to the passed lists would show through.
                RevealedCardEntities = new ReadOnlyCollection<string>(revealedCardEntities);
                HighlightedCardEntities = new ReadOnlyCollection<string>(highlightedCardEntities);
            }
        }

        [Serializable]
        public class MatchingRevealCardsModData : ActionModificationData
        {
            [JsonProperty]
            public List<MatchRevealGroup> revealGroups = new List<MatchRevealGroup>();
        }

        [Serializable]
        public class RevealCardsModData : ActionModificationData
        {
            [JsonProperty] 
            public bool revealToP1 { get; internal set; } = false;
            [JsonProperty] 
            public bool revealToP2 { get; internal set; } = false;
            [JsonProperty]
            public List<RevealCardDelta> revealedCardsDelta = new List<RevealCardDelta>();
        }

        [JsonConstructor]
        public RevealCardsModification()
        {
            
        }

        public RevealCardsModification(
            RevealCards.RevealType revealType,
            MatchAction modificationAction, 
            MatchEntity modificationOrigin,  
            string actionProcessID,
            string subActionProcessID,
            BoardPos originPos = BoardPos.NONE,
            IMatchBoardPositionUtils matchBoardPositionUtils = null) 
            : base(modificationAction.actionGuid, modificationOrigin.entityID, actionProcessID, subActionProcessID, originPos, matchBoardPositionUtils)
        {
            // The data object is picked from revealType here, so revealType must be set through
            // this constructor for the mod-data casts in the other methods to match.
            this.revealType = revealType;
            if (revealType == RevealCards.RevealType.CardMatch)
            {
                actionModificationData = new MatchingRevealCardsModData();
            }
            else
            {
                actionModificationData = new RevealCardsModData();
            }
        }

        public void AddRevealedCard(MatchEntity entity, StateInformation stateInformation)
        {
            // The same delta instance goes into both lists, so masking its address in Privatize
            // also changes the copy held in the mod data.
            var delta = new RevealCardDelta()
            {
                cardAddress = new CardAddress(entity, stateInformation)
            };
            revealedCardsDelta.Add(delta);

            if (actionModificationData is RevealCardsModData revealModData)
            {
                revealModData.revealedCardsDelta.Add(delta);
            }

            // Passing the current position as both the from and to position records the card as
            // updated without a move.
            AddUpdatedEntity(entity, entity.currentPos, entity.currentPos);
        }

        public void AddMatchingRevealGroup(
            bool isPlayer1, 
            string playerLocId, 
            string opponentLocId, 
            List<CardEntity> revealedCardEntities, 
            List<CardEntity> highlightedCardEntities)
        {
            var revealEntityIds = new List<string>();
            var highlightedEntityIds = new List<string>();

            // Only revealed cards become updated entities; highlighted cards are kept as IDs in
            // the group alone.
            foreach (var revealedCardEntity in revealedCardEntities)
            {
                revealEntityIds.Add(revealedCardEntity.entityID);
                AddUpdatedEntity(revealedCardEntity, revealedCardEntity.currentPos, revealedCardEntity.currentPos);
            }
            foreach (var highlightedCardEntity in highlightedCardEntities)
            {
                highlightedEntityIds.Add(highlightedCardEntity.entityID);
            }
            var revealGroup = new MatchRevealGroup(isPlayer1, playerLocId, opponentLocId, revealEntityIds, highlightedEntityIds);
            // For reveal types other than CardMatch the group is dropped, though its revealed
            // cards have already been marked updated.
            if (actionModificationData is MatchingRevealCardsModData mathRevealModData) 
            { 
                mathRevealModData.revealGroups.Add(revealGroup);
            }
        }

        /// <summary>
        /// Sets the flags on the modification and, for non-CardMatch data, on the mod data, keeping
        /// both in step.
        /// </summary>
        public void WhoViews(bool revealToP1, bool revealToP2)
        {
            this.revealToP1 = revealToP1;
            this.revealToP2 = revealToP2;
            if (actionModificationData is RevealCardsModData revealModData)
            {
                revealModData.revealToP1 = revealToP1;
                revealModData.revealToP2 = revealToP2;
            }
        }

        public override void Privatize(bool p1InSetup, bool p2InSetup, bool isPlayer1, List<MatchEntity> entitiesToUpdate, List<string> hiddenEffects)
        {
            // Mulligan and CardMatch reveals skip masking entirely, so both players receive every
            // card ID.
            if (revealType == RevealCards.RevealType.Mulligan ||
                revealType == RevealCards.RevealType.CardMatch)
            {
                // Always show revealed cards 
                return;
            }
            if (CardsAreVisibleToBothPlayers())
            {
                //revealed to self and anyone, so do nothing
                return;
            }
            // The viewer test does not depend on the card. A card is masked only when it sits in a
            // private position and the viewer's flag is false. For example, with revealToP1 true
            // and revealToP2 false, a Player 2 viewer has every private-position card removed from
            // updated entities and its ID masked.
            foreach (var card in revealedCardsDelta)
            {
                if (matchBoardPositionUtils.IsPosPrivate(card.cardAddress.pos) && ShouldHideFromPlayer(isPlayer1))
                {
                    RemoveUpdatedEntity(card.cardAddress.entityID);
                    card.cardAddress.PrivatizeID();
                }
            }
        }

        public override string PrintInheritor(MatchBoard board, bool verbose)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"RevealType: {revealType}");
            // False flags are left out of non-verbose output, so only true flags appear there.
            if (verbose || revealToP1)
            {
                sb.AppendLine($"RevealToP1: {revealToP1}");
            }
            if (verbose || revealToP2)
            {
                sb.AppendLine($"RevealToP2: {revealToP2}");
            }

            if (revealedCardsDelta.Count > 0)
            {
                sb.AppendLine("RevealedCardsDeltas:");
                for (int i = 0; i < revealedCardsDelta.Count; i++)
                {
                    sb.AppendLine($"-RevealedCardsDelta {i}-");
                    sb.AppendLine($"\t{revealedCardsDelta[i].Print(board, verbose).Trim().Replace("\n", "\n\t")}");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// When both flags are true, Privatize returns before checking any card.
        /// </summary>
        private bool CardsAreVisibleToBothPlayers()
        {
            return revealToP1 && revealToP2;
        }

        private bool ShouldHideFromPlayer(bool isPlayer1)
        {
            if (isPlayer1)
            {
                return !revealToP1;
            }
            else
            {
                return !revealToP2;
            }
        }

        /// <summary>
        /// Because this loop runs over updatedEntities, cards removed by Privatize produce no
        /// reveal event, and IDs that no longer resolve on the board are skipped.
        /// </summary>
        public override List<MatchEvent> GetEventsTriggeredByModification(MatchBoard board)
        {
            List<MatchEvent> events = base.GetEventsTriggeredByModification(board);
            foreach (var entity in updatedEntities)
            {
                MatchEntity matchEntity = board.GetEntityByID(entity.entityID);
                if (matchEntity != null)
                {
                    var matchEvent = new MatchEvent(MatchEventType.EntityRevealed, matchEntity, null, null, BoardPos.NONE, actionGUID, this);
                    events.Add(matchEvent);
                }
            }
            return events;
        }
    }
}
