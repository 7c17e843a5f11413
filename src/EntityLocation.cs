/*
 * Describes, in serialized form, where to find a set of match entities, and resolves that
 * description against the current match state. RetrieveEntitiesAtLocation first asks a retriever
 * factory for a retriever, and only when it gets a NullEntityRetriever does it fall back to its
 * own switch on category. That switch reads the self entity, trigger event, current action,
 * operation, earlier player selections, metadata or saved variables. The gathered list is then
 * widened with attached cards and filtered for parents according to the flags. Static helpers map
 * between EntityPosition and BoardPos, board-position lookup is delegated to a translator factory,
 * and Print summarises the settings for logs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace MatchLogic
{
    /// <summary>
    /// The two factory fields are marked JsonIgnore, so only the category, flags, positions,
    /// variable name and selection indexes are written to JSON.
    /// </summary>
    [Serializable]
    public class EntityLocation
    {
        /// <summary>
        /// Both factories are created by the field initializers, so an instance built by the JSON
        /// constructor can resolve entities without further setup.
        /// </summary>
        [JsonIgnore] private IEntityRetrieverFactory _entityRetrieverFactory = new EntityRetrieverFactory();
        [JsonIgnore] private IEntityLocationToBoardPositionTranslatorFactory _boardPositionTranslator = new EntityLocationToBoardPositionTranslatorFactory();

        /// <summary>
        /// Defaults to OperationPlayer; DefaultValue records that value as the default Json.NET
        /// compares against when default-value handling is enabled.
        /// </summary>
        [JsonProperty, DefaultValue(EntityCategory.OperationPlayer)]
        public EntityCategory category = EntityCategory.OperationPlayer;
        /// <summary>
        /// Adds every card attached to each found card; this step runs before
        /// includeAttachedOnParent, so that step also sees the cards added here.
        /// </summary>
        [JsonProperty] public bool includeAttached;
        /// <summary>
        /// Adds everything attached to the parent of each found card that has one.
        /// </summary>
        [JsonProperty] public bool includeAttachedOnParent;
        /// <summary>
        /// Replaces attached cards with their parents; it takes priority over excludeParents, and
        /// the forceParents argument has the same effect.
        /// </summary>
        [JsonProperty] public bool includeOnlyParents;
        /// <summary>
        /// Keeps only cards that have a parent ID, dropping unattached cards and non-card entities;
        /// ignored when includeOnlyParents or forceParents is set.
        /// </summary>
        [JsonProperty] public bool excludeParents;
        /// <summary>
        /// Zones read by the player-relative categories, in list order; the translator factory uses
        /// only the first entry.
        /// </summary>
        [JsonProperty] public List<EntityPosition> entityPositions = new List<EntityPosition>();
        /// <summary>
        /// Name of the operation variable read by the SavedEntities category.
        /// </summary>
        [JsonProperty] public string savedVariableName = "";
        //these variables are used when the player chooses a part of the selection that will be used as variables for this action
        [JsonProperty, DefaultValue(-1)]
        public int prevSubActionIndex = -1;
        /// <summary>
        /// Passed together with prevSubActionIndex to GetPlayerSelectionByIndex by the
        /// PreviousInput and PreviousTarget categories.
        /// </summary>
        [JsonProperty, DefaultValue(-1)]
        public int prevSelectionIndex = -1;

        /// <summary>
        /// Used by Json.NET; keeps the default factories from the field initializers.
        /// </summary>
        [JsonConstructor]
        public EntityLocation()
        {
        }
        /// <summary>
        /// The field initializers still run first; their factories are then overwritten by the
        /// arguments.
        /// </summary>
        public EntityLocation(IEntityRetrieverFactory entityRetrieverFactory, IEntityLocationToBoardPositionTranslatorFactory translatorFactory)
        {
            _entityRetrieverFactory = entityRetrieverFactory;
            _boardPositionTranslator = translatorFactory;
        }


        /// <summary>
        /// Resolves this location in three stages: gather by category, optionally widen with
        /// attached cards, then apply the parent filters. No stage removes repeats, so an entity
        /// reached by more than one route appears once per route.
        /// </summary>
        public List<MatchEntity> RetrieveEntitiesAtLocation(MatchEntity selfEntity, StateInformation stateInformation, bool forceParents)
        {
            // Capacity is only a size hint taken from the board's entity count; both lists still
            // grow past it if needed.
            List<MatchEntity> finalListOfMatchEntities = new List<MatchEntity>(stateInformation.matchOperation.workingBoard.AllEntityList().Count);
            List<MatchEntity> allEntitiesFound = new List<MatchEntity>(finalListOfMatchEntities.Capacity);

            // The factory gets first say: any retriever other than NullEntityRetriever fully
            // replaces the category switch below.
            IEntityRetriever entityRetriever = _entityRetrieverFactory.GetEntityRetriever(selfEntity, stateInformation, category, entityPositions);

            if (!(entityRetriever is NullEntityRetriever))
            {
                allEntitiesFound.AddRange(entityRetriever.RetrieveEntities());
            }
            else
            {
                switch (category)
                {
                    // NONE adds nothing and logs a warning that includes the printed settings and
                    // the action and card names for context.
                    case EntityCategory.NONE:
                        CardEntity selfCard = selfEntity as CardEntity;
                        PelnetorServiceLogger.Log($"GetEntities category is set to NONE, no entities to return. Entity Locations: {Print(true)}, Parent Action: {stateInformation?.currentAction?.parentAction?.actionName} Card Name: {selfCard?.cardName}", PelnetorServiceLogger.LogLevel.WARNING);
                        break;
                    // The fixed-player categories read the listed zones of that player regardless
                    // of turn or self entity.
                    case EntityCategory.Player1:
                        allEntitiesFound.AddRange(GrabBoardEntities(true, stateInformation.matchOperation.workingBoard, entityPositions));
                        break;
                    case EntityCategory.Player2:
                        allEntitiesFound.AddRange(GrabBoardEntities(false, stateInformation.matchOperation.workingBoard, entityPositions));
                        break;
                    case EntityCategory.Board:
                        allEntitiesFound.Add(stateInformation.matchOperation.workingBoard.boardEntity);
                        break;
                    case EntityCategory.Stadium:
                        allEntitiesFound.Add(stateInformation.matchOperation.workingBoard.stadium);
                        break;
                    case EntityCategory.Self:
                    case EntityCategory.SelfPlayer:
                    case EntityCategory.SelfOpponent:
                        // The self-relative categories need selfEntity; when it is null they add
                        // nothing and no error is raised.
                        if (selfEntity != null)
                        {
                            // The side comes from the self entity's own isPlayer1 flag, and
                            // SelfOpponent uses the other side.
                            bool useP1Self = selfEntity.isPlayer1;

                            switch (category)
                            {
                                case EntityCategory.Self:

                                    CardEntity selfCardEntity = selfEntity as CardEntity;
                                    // An attached fragment card resolves to the card it is
                                    // attached to, not to itself; if that parent ID is not on the
                                    // board, nothing is added and an error is logged.
                                    if (selfCardEntity != null && selfCardEntity.attachedFragmentCard &&
                                        !string.IsNullOrEmpty(selfCardEntity.currentParentEntityID))
                                    {
                                        MatchEntity entity =
                                            stateInformation.matchOperation.workingBoard.GetEntityByID(
                                                selfCardEntity.currentParentEntityID);
                                        if (entity != null)
                                        {
                                            allEntitiesFound.Add(entity);
                                        }
                                        else
                                        {
                                            PelnetorServiceLogger.Log($"EntityGrouping unable to find parent of attachFragmentCard: {selfCardEntity.cardName}.", PelnetorServiceLogger.LogLevel.ERROR);
                                        }
                                    }
                                    else
                                    {
                                        allEntitiesFound.Add(selfEntity);
                                    }
                                    break;
                                case EntityCategory.SelfPlayer:
                                    allEntitiesFound.AddRange(GrabBoardEntities(useP1Self,
                                        stateInformation.matchOperation.workingBoard, entityPositions));
                                    break;
                                case EntityCategory.SelfOpponent:
                                    allEntitiesFound.AddRange(GrabBoardEntities(!useP1Self,
                                        stateInformation.matchOperation.workingBoard, entityPositions));
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException(nameof(category),
                                        $"Unhandled EntityCategory: {category.ToString()}");
                            }
                        }

                        break;
                    case EntityCategory.EventTrigger:
                    case EntityCategory.EventTriggerPlayer:
                    case EntityCategory.EventTriggerOpponent:
                        // The trigger categories do nothing without a trigger event; an event with
                        // no trigger entity gives false here, so EventTriggerPlayer reads player
                        // 2's zones and EventTriggerOpponent reads player 1's.
                        if (stateInformation.triggerEvent != null)
                        {
                            bool useP1EventTriggerPlayer =
                                stateInformation.triggerEvent?.triggerEntity?.isPlayer1 ?? false;

                            switch (category)
                            {
                                case EntityCategory.EventTrigger:
                                    allEntitiesFound.Add(stateInformation.triggerEvent?.triggerEntity ?? null);
                                    break;
                                case EntityCategory.EventTriggerPlayer:
                                    allEntitiesFound.AddRange(GrabBoardEntities(useP1EventTriggerPlayer,
                                        stateInformation.matchOperation.workingBoard, entityPositions));
                                    break;
                                case EntityCategory.EventTriggerOpponent:
                                    allEntitiesFound.AddRange(GrabBoardEntities(!useP1EventTriggerPlayer,
                                        stateInformation.matchOperation.workingBoard, entityPositions));
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException(nameof(category),
                                        $"Unhandled EntityCategory: {category.ToString()}");
                            }
                        }

                        break;
                    case EntityCategory.ActionEntity:
                    case EntityCategory.ActionPlayer:
                    case EntityCategory.ActionOpponent:
                        // The action categories need a current action; ActionEntity looks up the
                        // entity whose ID is the action's actionOriginParentEntityID.
                        if (stateInformation.currentAction != null)
                        {
                            bool useP1Action = stateInformation.currentAction?.isFromPlayer1 ?? false;

                            switch (category)
                            {
                                case EntityCategory.ActionEntity:
                                    allEntitiesFound.Add(
                                        stateInformation.matchOperation.workingBoard.GetEntityByID(
                                            stateInformation?.currentAction?.actionOriginParentEntityID ?? "") ??
                                        null);
                                    break;
                                case EntityCategory.ActionPlayer:
                                    allEntitiesFound.AddRange(GrabBoardEntities(useP1Action,
                                        stateInformation.matchOperation.workingBoard, entityPositions));
                                    break;
                                case EntityCategory.ActionOpponent:
                                    allEntitiesFound.AddRange(GrabBoardEntities(!useP1Action,
                                        stateInformation.matchOperation.workingBoard, entityPositions));
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException(nameof(category),
                                        $"Unhandled EntityCategory: {category.ToString()}");
                            }
                        }

                        break;
                    case EntityCategory.OperationOrigin:
                    case EntityCategory.OperationTarget:
                    case EntityCategory.OperationPlayer:
                    case EntityCategory.OperationOpponent:
                        // When operationPlayer is missing the side falls back to false, so
                        // OperationPlayer reads player 2's zones and OperationOpponent reads
                        // player 1's.
                        if (stateInformation.matchOperation != null)
                        {
                            bool useP1Operation =
                                stateInformation.matchOperation.operationPlayer?.isPlayer1 ?? false;

                            switch (category)
                            {
                                case EntityCategory.OperationOrigin:
                                    allEntitiesFound.Add(stateInformation.matchOperation.operationOrigin);
                                    break;
                                case EntityCategory.OperationTarget:
                                    allEntitiesFound.Add(stateInformation.matchOperation.operationTarget);
                                    break;
                                case EntityCategory.OperationPlayer:
                                    allEntitiesFound.AddRange(GrabBoardEntities(useP1Operation,
                                        stateInformation.matchOperation.workingBoard, entityPositions));
                                    break;
                                case EntityCategory.OperationOpponent:
                                    allEntitiesFound.AddRange(GrabBoardEntities(!useP1Operation,
                                        stateInformation.matchOperation.workingBoard, entityPositions));
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException(nameof(category),
                                        $"Unhandled EntityCategory: {category.ToString()}");
                            }
                        }

                        break;
                    case EntityCategory.PreviousInput:
                        // PreviousInput reads a selection made earlier in this operation; an
                        // EntitySelection contributes GetUniqueSelection over all board entities
                        // and a ReparentSelection contributes GetSelection, and both type checks
                        // run independently.
                        PlayerSelection playerSelection = stateInformation.matchOperation.GetPlayerSelectionByIndex(prevSelectionIndex, prevSubActionIndex);
                        if (playerSelection != null)
                        {
                            if (playerSelection.variableSelection is EntitySelection playerSelectionEntity)
                            {
                                allEntitiesFound.AddRange(playerSelectionEntity.GetUniqueSelection(stateInformation.matchOperation.workingBoard.AllEntityList()));
                            }

                            if (playerSelection.variableSelection is ReparentSelection playerSelectionReparent)
                            {
                                allEntitiesFound.AddRange(playerSelectionReparent.GetSelection(stateInformation));
                            }
                        }
                        break;
                    case EntityCategory.PreviousTarget:
                        // PreviousTarget uses the targets of a ReparentSelection instead of what
                        // it selected; see GetSelectionTargets.
                        allEntitiesFound.AddRange(GetSelectionTargets(stateInformation.matchOperation, prevSelectionIndex, prevSubActionIndex));
                        break;
                    case EntityCategory.PlayerLastTurnAttacker:
                    case EntityCategory.OpponentLastTurnAttacker:
                        // The last-turn attacker categories dereference selfEntity without a
                        // check, so they require a non-null self entity; the opponent variant
                        // flips its side.
                        bool useP1LastTurnAttacker = selfEntity.isPlayer1;
                        if (category == EntityCategory.OpponentLastTurnAttacker)
                        {
                            useP1LastTurnAttacker = !useP1LastTurnAttacker;
                        }
                        allEntitiesFound.AddRange(GetEntitiesFromMetaData(useP1LastTurnAttacker, selfEntity, MetaDataKey.PlayerLastUsedAttackerID, stateInformation));
                        break;
                    case EntityCategory.CardsAttachedFromHandToSelfThisTurn:
                        // The attached-from-hand key is read from the self entity's own metadata,
                        // so the side passed here is not used (see
                        // RetrieveEntityInformationFromMetaData).
                        allEntitiesFound.AddRange(GetEntitiesFromMetaData(selfEntity.isPlayer1, selfEntity, MetaDataKey.CardsAttachedFromHandToSelfThisTurn, stateInformation));
                        break;
                    case EntityCategory.PlayerCardsHealedThisTurn:
                        // Healed cards are read from the metadata of the self entity's player,
                        // which again requires a non-null selfEntity.
                        allEntitiesFound.AddRange(GetEntitiesFromMetaData(selfEntity.isPlayer1, selfEntity, MetaDataKey.PlayerCardsHealedThisTurn, stateInformation));
                        break;
                    case EntityCategory.SavedEntities:
                        // A new evaluator parses the semicolon-separated ID list stored under
                        // savedVariableName.
                        allEntitiesFound.AddRange(new EntityGroupingEvaluator().GetSavedEntities(savedVariableName, stateInformation.matchOperation));
                        break;
                    case EntityCategory.TopmostAttachedDaldedor:
                        CardEntity selfEntityCard = selfEntity as CardEntity;
                        // With no card or no attached Daldedor the result stays empty; otherwise
                        // only the first entry, index 0, is used.
                        if (selfEntityCard == null || selfEntityCard.attachedDaldedor == null || selfEntityCard.attachedDaldedor.Count == 0)
                        {
                            break;
                        }

                        allEntitiesFound.Add(selfEntityCard.attachedDaldedor[0]);
                        break;
                    default:
                        // Every category not handled above is delegated to
                        // StateInformation.GetEntitiesByCategory.
                        allEntitiesFound.AddRange(stateInformation.GetEntitiesByCategory(category));
                        break;
                }
            }

            if (includeAttached)
            {
                // Attached cards go into a side list that is appended after the loop, so the loop
                // bound stays at the original count and cards added here are not themselves
                // expanded.
                List<MatchEntity> allEntityParentsIncludingAttachedEntities = new List<MatchEntity>();
                for (int i = 0; i < allEntitiesFound.Count; i++)
                {
                    CardEntity cardEntityAll = allEntitiesFound[i] as CardEntity;
                    if (cardEntityAll != null)
                    {
                        allEntityParentsIncludingAttachedEntities.AddRange(cardEntityAll.AllAttachedCards());
                    }
                }

                allEntitiesFound.AddRange(allEntityParentsIncludingAttachedEntities);
            }

            if (includeAttachedOnParent)
            {
                // Because this runs after includeAttached, cards added there are checked too; a
                // parent ID that does not resolve to a CardEntity is skipped.
                List<MatchEntity> allEntityParentsAttachedOnParentEntities = new List<MatchEntity>();
                for (int i = 0; i < allEntitiesFound.Count; i++)
                {
                    CardEntity cardEntityAll = allEntitiesFound[i] as CardEntity;
                    if (cardEntityAll != null)
                    {
                        if (!string.IsNullOrEmpty(cardEntityAll.currentParentEntityID))
                        {
                            CardEntity parent = stateInformation.matchOperation.workingBoard.GetEntityByID(cardEntityAll.currentParentEntityID) as CardEntity;
                            if (parent != null)
                            {
                                allEntityParentsAttachedOnParentEntities.AddRange(parent.AllAttachedCards());
                            }
                        }
                    }
                }

                allEntitiesFound.AddRange(allEntityParentsAttachedOnParentEntities);
            }

            // Parent mode: each attached card becomes its parent, each unattached card is kept,
            // and entities that are not CardEntity are dropped. Example: found [A attached to P, B
            // unattached, X not a card] gives [P, B].
            if (includeOnlyParents || forceParents)
            {
                for (int i = 0; i < allEntitiesFound.Count; i++)
                {
                    CardEntity cardEntity = allEntitiesFound[i] as CardEntity;
                    if (cardEntity != null && !string.IsNullOrEmpty(cardEntity.currentParentEntityID))
                    {
                        // Two cards attached to the same parent each add that parent, so it
                        // appears twice in the result.
                        finalListOfMatchEntities.Add(
                            stateInformation.matchOperation.workingBoard.GetEntityByID(cardEntity
                                .currentParentEntityID));
                    }
                    else if (cardEntity != null && string.IsNullOrEmpty(cardEntity.currentParentEntityID))
                    {
                        finalListOfMatchEntities.Add(cardEntity);
                    }
                }
            }
            else if (excludeParents)
            {
                // Keeps only attached cards; for [A attached to P, B unattached] the result is
                // [A].
                foreach (MatchEntity entity in allEntitiesFound)
                {
                    CardEntity cardEntity = entity as CardEntity;
                    if (cardEntity != null && !string.IsNullOrEmpty(cardEntity.currentParentEntityID))
                    {
                        finalListOfMatchEntities.Add(entity);
                    }
                }
            }
            else
            {
                // With no parent filter everything gathered is kept in its original order.
                foreach (MatchEntity entity in allEntitiesFound)
                {
                    finalListOfMatchEntities.Add(entity);
                }
            }

            return finalListOfMatchEntities;
        }

        /// <summary>
        /// Collects the chosen player's entities from each listed zone in list order. User adds the
        /// player entity, Active adds the single active slot, and the other zones add all their
        /// members; listing a position twice adds its entities twice.
        /// </summary>
        private IEnumerable<MatchEntity> GrabBoardEntities(bool grabP1, MatchBoard matchBoard, List<EntityPosition> locationEntityPositions)
        {
            List<MatchEntity> boardEntitiesFound = new List<MatchEntity>();

            foreach (EntityPosition entityPosition in locationEntityPositions)
            {
                switch (entityPosition)
                {
                    case EntityPosition.User:
                        boardEntitiesFound.Add(grabP1 ? matchBoard.player1 : matchBoard.player2);
                        break;
                    case EntityPosition.Deck:
                        boardEntitiesFound.AddRange(grabP1 ? matchBoard.p1Deck : matchBoard.p2Deck);
                        break;
                    case EntityPosition.Hand:
                        boardEntitiesFound.AddRange(grabP1 ? matchBoard.p1Hand : matchBoard.p2Hand);
                        break;
                    case EntityPosition.Discard:
                        boardEntitiesFound.AddRange(grabP1 ? matchBoard.p1Discard : matchBoard.p2Discard);
                        break;
                    case EntityPosition.LostZone:
                        boardEntitiesFound.AddRange(grabP1 ? matchBoard.p1LostZone : matchBoard.p2LostZone);
                        break;
                    case EntityPosition.Prize:
                        boardEntitiesFound.AddRange(grabP1 ? matchBoard.p1Prize : matchBoard.p2Prize);
                        break;
                    case EntityPosition.Active:
                        boardEntitiesFound.Add(grabP1 ? matchBoard.p1Active : matchBoard.p2Active);
                        break;
                    case EntityPosition.Bench:
                        boardEntitiesFound.AddRange(grabP1 ? matchBoard.p1Bench : matchBoard.p2Bench);
                        break;
                    case EntityPosition.VisiblePending:
                        boardEntitiesFound.AddRange(grabP1 ? matchBoard.p1VisiblePending : matchBoard.p2VisiblePending);
                        break;
                    case EntityPosition.HiddenPending:
                        boardEntitiesFound.AddRange(grabP1 ? matchBoard.p1HiddenPending : matchBoard.p2HiddenPending);
                        break;
                    case EntityPosition.Stadium:
                        // The stadium is added only when its isPlayer1 flag matches the requested
                        // side, and nothing is added when there is no stadium.
                        if (matchBoard.stadium != null) 
                        {
                            if ((grabP1 && matchBoard.stadium.isPlayer1) || (!grabP1 && !matchBoard.stadium.isPlayer1))
                            {
                                boardEntitiesFound.Add(matchBoard.stadium);
                            }
                        }
                        break;
                    // NONE adds nothing; positions not listed here, such as DeckBottom or Board,
                    // throw ArgumentOutOfRangeException.
                    case EntityPosition.NONE:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("pos",
                            $"Unhandled EntityPosition: {entityPosition.ToString()}");
                }
            }

            return boardEntitiesFound;
        }

        /// <summary>
        /// Returns the targets of an earlier ReparentSelection; a missing selection or any other
        /// selection type gives an empty list.
        /// </summary>
        private List<MatchEntity> GetSelectionTargets(MatchOperation operation, int selectionIndex, int subActionIndex)
        {
            PlayerSelection playerSelection = operation.GetPlayerSelectionByIndex(selectionIndex, subActionIndex);
            ReparentSelection playerSelectionReparent = playerSelection?.variableSelection as ReparentSelection;
            if (playerSelectionReparent != null)
            {
                return playerSelectionReparent.GetTargets(operation.workingBoard);
            }

            return new List<MatchEntity>();
        }

        /// <summary>
        /// Resolves a metadata value of semicolon-separated, bracketed IDs: "[a];[b]" yields
        /// lookups of "a" and "b". Unlike GetSavedEntities, empty pieces are not dropped and lookup
        /// results are added without a null check.
        /// </summary>
        private List<MatchEntity> GetEntitiesFromMetaData(bool useP1, MatchEntity selfEntity, MetaDataKey metaDataKey, StateInformation stateInformation)
        {
            List<MatchEntity> allEntitiesFound = new List<MatchEntity>();

            string unparsedEntityIdsMetaValue =
                RetrieveEntityInformationFromMetaData(useP1, selfEntity, metaDataKey, stateInformation);
            if (!string.IsNullOrEmpty(unparsedEntityIdsMetaValue))
            {
                string[] parsedEntityIdsFromMetaData = unparsedEntityIdsMetaValue.Split(';');
                foreach (string unparsedEntityIdFromMetaData in parsedEntityIdsFromMetaData)
                {
                    allEntitiesFound.Add(stateInformation.matchOperation.workingBoard.GetEntityByID(
                        unparsedEntityIdFromMetaData.TrimStart('[').TrimEnd(']')));
                }
            }

            return allEntitiesFound;
        }

        /// <summary>
        /// The CardsAttachedFromHandToSelfThisTurn key is read from selfEntity itself and ignores
        /// useP1, staying an empty string when selfEntity is null; every other key is read from
        /// player1 or player2 depending on useP1, with the same extra arguments.
        /// </summary>
        private string RetrieveEntityInformationFromMetaData(bool useP1, MatchEntity selfEntity, MetaDataKey metaDataKey, StateInformation stateInformation)
        {
            string unparsedEntityIdsMetaValue = "";
            if (metaDataKey == MetaDataKey.CardsAttachedFromHandToSelfThisTurn)
            {
                if (selfEntity != null)
                {
                    unparsedEntityIdsMetaValue = selfEntity.GetMetaData<string>(
                        MetaDataKey.CardsAttachedFromHandToSelfThisTurn, -1, true);
                }
            }
            else
            {
                if (useP1)
                {
                    unparsedEntityIdsMetaValue =
                        stateInformation.matchOperation.workingBoard.player1.GetMetaData<string>(metaDataKey, -1,
                            true);
                }
                else
                {
                    unparsedEntityIdsMetaValue =
                        stateInformation.matchOperation.workingBoard.player2.GetMetaData<string>(metaDataKey, -1,
                            true);
                }
            }

            return unparsedEntityIdsMetaValue;
        }

        /// <summary>
        /// Delegates to the translator the factory picks for this location's category, passing the
        /// parent entity and state it may need.
        /// </summary>
        internal BoardPos GetBoardPos(MatchEntity parentEntity, StateInformation stateInformation)
        {
            var entityLocationTranslator =
                _boardPositionTranslator.GetEntityLocationToBoardPositionTranslator(parentEntity, stateInformation, this);
            return entityLocationTranslator.GetBoardPos();
        }

        /// <summary>
        /// Maps a zone and side to a BoardPos. DeckBottom shares Deck's result, Stadium ignores the
        /// side, and any other position, for example NONE or Board, gives BoardPos.NONE.
        /// </summary>
        public static BoardPos GetBoardPosFromLocation(bool player1, EntityPosition entityPosition)
        {
            switch (entityPosition)
            {
                case EntityPosition.Deck:
                case EntityPosition.DeckBottom:
                    return player1 ? BoardPos.Player1Deck : BoardPos.Player2Deck;
                case EntityPosition.VisiblePending:
                    return player1 ? BoardPos.Player1VisiblePending : BoardPos.Player2VisiblePending;
                case EntityPosition.HiddenPending:
                    return player1 ? BoardPos.Player1HiddenPending : BoardPos.Player2HiddenPending;
                case EntityPosition.Hand:
                    return player1 ? BoardPos.Player1Hand : BoardPos.Player2Hand;
                case EntityPosition.Discard:
                    return player1 ? BoardPos.Player1Discard : BoardPos.Player2Discard;
                case EntityPosition.LostZone:
                    return player1 ? BoardPos.Player1LostZone : BoardPos.Player2LostZone;
                case EntityPosition.Prize:
                    return player1 ? BoardPos.Player1Prize : BoardPos.Player2Prize;
                case EntityPosition.Active:
                    return player1 ? BoardPos.Player1Active : BoardPos.Player2Active;
                case EntityPosition.Bench:
                    return player1 ? BoardPos.Player1Bench : BoardPos.Player2Bench;
                case EntityPosition.User:
                    return player1 ? BoardPos.Player1 : BoardPos.Player2;
                case EntityPosition.Stadium:
                    return BoardPos.BoardStadium;
                default:
                    return BoardPos.NONE;
            }
        }

        /// <summary>
        /// The reverse mapping drops the side: Player1Hand and Player2Hand both give Hand. It is
        /// not an exact inverse, since Board maps back from BoardPos.Board but Board maps forward
        /// to NONE; any other BoardPos value throws.
        /// </summary>
        public static EntityPosition GetLocationFromBoardPos(BoardPos boardPos)
        {
            switch (boardPos)
            {
                case BoardPos.NONE:
                    return EntityPosition.NONE;
                case BoardPos.Board:
                    return EntityPosition.Board;
                case BoardPos.BoardStadium:
                    return EntityPosition.Stadium;
                case BoardPos.Player1:
                case BoardPos.Player2:
                    return EntityPosition.User;
                case BoardPos.Player1HiddenPending:
                case BoardPos.Player2HiddenPending:
                    return EntityPosition.HiddenPending;
                case BoardPos.Player1VisiblePending:
                case BoardPos.Player2VisiblePending:
                    return EntityPosition.VisiblePending;
                case BoardPos.Player1Deck:
                case BoardPos.Player2Deck:
                    return EntityPosition.Deck;
                case BoardPos.Player1Discard:
                case BoardPos.Player2Discard:
                    return EntityPosition.Discard;
                case BoardPos.Player1Hand:
                case BoardPos.Player2Hand:
                    return EntityPosition.Hand;
                case BoardPos.Player1Bench:
                case BoardPos.Player2Bench:
                    return EntityPosition.Bench;
                case BoardPos.Player1Active:
                case BoardPos.Player2Active:
                    return EntityPosition.Active;
                case BoardPos.Player1LostZone:
                case BoardPos.Player2LostZone:
                    return EntityPosition.LostZone;
                case BoardPos.Player1Prize:
                case BoardPos.Player2Prize:
                    return EntityPosition.Prize;
                default:
                    throw new ArgumentOutOfRangeException(nameof(boardPos), boardPos, null);
            }
        }

        /// <summary>
        /// A new evaluator factory is built on each call, and the evaluator it returns for the
        /// given subset decides whether player 1 is meant.
        /// </summary>
        public static bool ShouldUseP1(MatchEntity parentEntity, StateInformation stateInformation, EntityCategoryPlayerSubset player)
        {
            var playerCategoryEvaluator = new EntityCategoryPlayerSubsetEvaluatorFactory()
                .GetEntityCategoryPlayerSubsetEvaluator(player);
            return playerCategoryEvaluator.CorrespondsToPlayer1(parentEntity, stateInformation);
        }

        /// <summary>
        /// Builds a multi-line summary. Unless verbose, the two flags are printed only when true,
        /// and positions only when the list is not empty; includeAttachedOnParent, excludeParents
        /// and the saved or previous-selection fields are never printed.
        /// </summary>
        public string Print(bool verbose)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"Category: {category}");
            if (verbose || includeAttached)
            {
                sb.AppendLine($"IncludeAttached: {includeAttached}");
            }
            if (verbose || includeOnlyParents)
            {
                sb.AppendLine($"IncludeOnlyParents: {includeOnlyParents}");
            }
            if (entityPositions.Count > 0)
            {
                sb.AppendLine("EntityPositions:");
                foreach (EntityPosition entityPosition in entityPositions)
                {
                    sb.AppendLine($"\t{entityPosition}");
                }
            }

            return sb.ToString();
        }
    }
}
