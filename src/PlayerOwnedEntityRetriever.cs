/*
 * Base for retrievers that select one player's side of a MatchBoard. Subclasses decide which
 * player and call one of two helpers. GetEntitiesFromMetaData reads a semicolon-separated ID list
 * from that player's metadata and resolves each ID on the board, while GrabBoardEntities collects
 * that player's entities from a list of board positions. Both return a new list built in input
 * order.
 */
using System;
using System.Collections.Generic;

namespace MatchLogic
{
    public abstract class PlayerOwnedEntityRetriever : IEntityRetriever
    {
        public abstract IEnumerable<MatchEntity> RetrieveEntities();

        /// <summary>
        /// IDs that resolve to null are dropped, so the result can be shorter than the stored list;
        /// null or empty metadata gives an empty list.
        /// </summary>
        protected List<MatchEntity> GetEntitiesFromMetaData(bool useP1, MetaDataKey metaDataKey, MatchBoard matchBoard)
        {
            var playerEntities = new List<MatchEntity>();
            
            string entityInformation = RetrieveEntityInformationFromMetaData(useP1, metaDataKey, matchBoard);
            if (!string.IsNullOrEmpty(entityInformation))
            {
                // Splits on ';', so "[a];[b]" yields "[a]" and "[b]". A trailing semicolon adds an
                // empty entry, which is looked up like any other and kept only if found.
                var entityIdStrings = entityInformation.Split(';');
                foreach (string entityId in entityIdStrings)
                {
                    // Removes every leading '[' and every trailing ']', so "[a]" and "[[a]]" both
                    // become "a"; brackets inside the ID stay.
                    var matchEntity = matchBoard.GetEntityByID(entityId.TrimStart('[').TrimEnd(']'));
                    if (matchEntity != null)
                    {
                        playerEntities.Add(matchEntity);
                    }
                }
            }

            return playerEntities;
        }
        
        /// <summary>
        /// Reads the value from the player entity itself, not from that player's cards.
        /// </summary>
        private string RetrieveEntityInformationFromMetaData(bool useP1, MetaDataKey metaDataKey, MatchBoard matchBoard)
        {
            // If the player entity endpoints are true then we will grab p1, otherwise we grab p2
            return (useP1 ? matchBoard.player1 : matchBoard.player2).GetMetaData<string>(metaDataKey);
        }
        
        /// <summary>
        /// Positions are handled in list order, and repeats are not merged, so listing Hand twice
        /// adds the hand's cards twice.
        /// </summary>
        protected IEnumerable<MatchEntity> GrabBoardEntities(bool grabP1, MatchBoard matchBoard, List<EntityPosition> locationEntityPositions)
        {
            var boardEntities = new List<MatchEntity>();

            // For all location entries corresponding to this piece of the EntityEndpoint
            foreach (var entitySource in locationEntityPositions)
            {
                switch (entitySource)
                {
                    case EntityPosition.User:
                        // User adds the player entity itself.
                        boardEntities.Add(grabP1 ? matchBoard.player1 : matchBoard.player2);
                        break;
                    case EntityPosition.Deck:
                        boardEntities.AddRange(grabP1 ? matchBoard.p1Deck : matchBoard.p2Deck);
                        break;
                    case EntityPosition.Hand:
                        boardEntities.AddRange(grabP1 ? matchBoard.p1Hand : matchBoard.p2Hand);
                        break;
                    case EntityPosition.Discard:
                        boardEntities.AddRange(grabP1 ? matchBoard.p1Discard : matchBoard.p2Discard);
                        break;
                    case EntityPosition.LostZone:
                        boardEntities.AddRange(grabP1 ? matchBoard.p1LostZone : matchBoard.p2LostZone);
                        break;
                    case EntityPosition.Prize:
                        boardEntities.AddRange(grabP1 ? matchBoard.p1Prize : matchBoard.p2Prize);
                        break;
                    case EntityPosition.Active:
                        // Active adds exactly one element, the slot's value, while list positions
                        // such as Bench add every item they hold.
                        boardEntities.Add(grabP1 ? matchBoard.p1Active : matchBoard.p2Active);
                        break;
                    case EntityPosition.Bench:
                        boardEntities.AddRange(grabP1 ? matchBoard.p1Bench : matchBoard.p2Bench);
                        break;
                    case EntityPosition.VisiblePending:
                        boardEntities.AddRange(grabP1 ? matchBoard.p1VisiblePending : matchBoard.p2VisiblePending);
                        break;
                    case EntityPosition.HiddenPending:
                        boardEntities.AddRange(grabP1 ? matchBoard.p1HiddenPending : matchBoard.p2HiddenPending);
                        break;
                    case EntityPosition.Stadium:
                        // The board has one stadium, added only for the side that matches its
                        // isPlayer1 flag; with no stadium, or one belonging to the other side,
                        // nothing is added.
                        if (matchBoard.stadium != null && ((grabP1 && matchBoard.stadium.isPlayer1) || ((!grabP1) && (!matchBoard.stadium.isPlayer1))))
                        {
                            boardEntities.Add(matchBoard.stadium);
                        }
                        break;
                    case EntityPosition.NONE:
                        break;
                    default:
                        // Any position without a case here throws, and the exception fails the
                        // whole call.
                        throw new ArgumentOutOfRangeException("pos",
                            $"Unhandled EntityPosition: {entitySource}");
                }
            }

            return boardEntities;
        }
    }
}
