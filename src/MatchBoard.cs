using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.ComponentModel;

namespace MatchLogic
{
    /// <summary>
    /// Represents a single record of game that has been played.
    /// </summary>
    [Serializable]
    public class MatchBoard
    {
        [JsonProperty]
        public readonly string matchID = "";

        [JsonProperty]
        internal long beginTime;

        [JsonProperty]
        internal long currentTurnStartTime;

        [JsonProperty]
        public bool isGameOver { get; set; }

        [JsonProperty]
        public Dictionary<string, bool> featureSet { get; private set; }

        [JsonProperty]
        public Dictionary<string, int> specialConditionValueTracker { get; private set; }

        [JsonProperty, DefaultValue(-1)]
        public int coinState { get; private set; } = -1;

        [JsonProperty]
        public BoardEntity boardEntity { get; private set; }

        [JsonProperty]
        public PlayerEntity player1 { get; private set; }

        [JsonProperty]
        public PlayerEntity player2 { get; private set; }

        [JsonProperty]
        public CardEntity stadium;

        [JsonProperty]
        public CardEntity p1Active;

        [JsonProperty]
        public CardEntity p2Active;

        [JsonProperty]
        public List<CardEntity> p1Bench;

        [JsonProperty]
        public List<CardEntity> p2Bench;

        [JsonProperty]
        public List<CardEntity> p1Hand;

        [JsonProperty]
        public List<CardEntity> p2Hand;

        [JsonProperty]
        public List<CardEntity> p1Deck;

        [JsonProperty]
        public List<CardEntity> p2Deck;

        [JsonProperty]
        public List<CardEntity> p1Discard;

        [JsonProperty]
        public List<CardEntity> p2Discard;

        [JsonProperty]
        public List<CardEntity> p1LostZone;

        [JsonProperty]
        public List<CardEntity> p2LostZone;

        [JsonProperty]
        public List<CardEntity> p1Prize;

        [JsonProperty]
        public List<CardEntity> p2Prize;

        [JsonProperty]
        public List<CardEntity> p1VisiblePending { get; private set; }

        [JsonProperty]
        public List<CardEntity> p2VisiblePending { get; private set; }

        [JsonProperty]
        public List<CardEntity> p1HiddenPending { get; internal set; }

        [JsonProperty]
        public List<CardEntity> p2HiddenPending { get; internal set; }

        [JsonProperty]
        public int iterationOfAllActions { get; private set; }

        /// <summary>
        /// These caches are replaced wholesale, never edited in place. volatile makes each swap
        /// visible across threads, and readers copy the field to a local once. An empty list means
        /// "not built yet". Marked NonSerialized, so they are kept out of saved data and rebuilt on
        /// demand.
        /// </summary>
        [NonSerialized]
        private volatile List<MatchEntity> allEntityList = new List<MatchEntity>();

        [NonSerialized]
        private volatile List<MatchEntity> inPlayEntityList = new List<MatchEntity>();

        /// <summary>
        /// Keeps track of any interrupting actions and their triggering events, operations, and order of resolution. Saves them to allow for resolution at
        /// an appropriate time.
        /// </summary>
        private ActionInterrupter _actionInterrupter = new ActionInterrupter();

        /// <summary>
        /// Pre-increments, so the first call on a fresh board returns 1. Past int.MaxValue it wraps
        /// negative in an unchecked context.
        /// </summary>
        public int IterateAndReturnActionCount()
        {
            iterationOfAllActions++;
            return iterationOfAllActions;
        }

        /// <summary>
        /// Holds a record of all currently applied ability blockers, which entities they have been applied to, and those entities
        /// whose abilities have actively been blocked
        /// </summary>
        [JsonProperty]
        public List<AbilityBlocker> abilityBlockers { get; private set; } = new List<AbilityBlocker>();

        /// <summary>
        /// Keeps track of effects which are currently blocked
        /// </summary>
        [JsonProperty]
        public EffectBlockerCollection effectBlockers { get; private set; } = new EffectBlockerCollection();

        /// <summary>
        /// Keeps a list of all entities whose ability state has changed between state Board updates. Removed after use in state Board.
        /// </summary>
        [JsonProperty]
        public List<string> updatedAbilityStates { get; private set; } = new List<string>();

        #region Constructors
        /// <summary>
        /// Json.NET calls this constructor when deserializing, so every zone list starts empty and
        /// fields absent from the JSON stay empty rather than null. beginTime takes the current
        /// time unless the JSON overwrites it. featureSet stays null, which enables every feature.
        /// </summary>
        [JsonConstructor]
        public MatchBoard()
        {
            beginTime = TimeProvider.source.DateTimeProvider.UtcNowTimeTraveled.Ticks;
            isGameOver = false;
            p1Bench = new List<CardEntity>();
            p2Bench = new List<CardEntity>();
            p1Hand = new List<CardEntity>();
            p2Hand = new List<CardEntity>();
            p1Deck = new List<CardEntity>();
            p2Deck = new List<CardEntity>();
            p1Discard = new List<CardEntity>();
            p2Discard = new List<CardEntity>();
            p1LostZone = new List<CardEntity>();
            p2LostZone = new List<CardEntity>();
            p1Prize = new List<CardEntity>();
            p2Prize = new List<CardEntity>();
            p1VisiblePending = new List<CardEntity>();
            p2VisiblePending = new List<CardEntity>();
            p1HiddenPending = new List<CardEntity>();
            p2HiddenPending = new List<CardEntity>();
            specialConditionValueTracker = new Dictionary<string, int>();
        }

        /// <summary>
        /// These strings are the keys looked up in featureSet; renaming one changes how existing
        /// feature sets are read.
        /// </summary>
        private const string RuleChanges2023FeatureFlagName = "RuleChanges2023";
        private const string UseFullActionNameNotPartialFeatureFlagName = "UseFullActionNameNotPartial";
        private const string UsePassiveEffectsStoredOnCardEntityFeatureFlagName = "UsePassiveEffectsStoredOnCardEntity";

        private bool HasFeature(string feature)
        {
            // A null feature set, or a flag missing from it, counts as enabled; only an explicit
            // false turns a feature off. Example: a set holding only RuleChanges2023 = false
            // disables the 2023 rules and leaves the other two flags on.
            return featureSet == null || featureSet.GetValueOrDefault(feature, true);
        }

        public bool IsRuleSet2023 => HasFeature(RuleChanges2023FeatureFlagName);

        public bool UseFullActionNameNotPartial => HasFeature(UseFullActionNameNotPartialFeatureFlagName);
        
        public bool UsePassiveEffectsStoredOnCardEntity => HasFeature(UsePassiveEffectsStoredOnCardEntityFeatureFlagName);

        /// <summary>
        /// featureSet is assigned after the parameterless constructor runs; passing null leaves
        /// every feature enabled.
        /// </summary>
        public MatchBoard(Dictionary<string, bool> featureSet) : this()
        {
            this.featureSet = featureSet;
        }
        public MatchBoard(string matchID, GameMode gameMode, string p1ID, string p1Username, string[] p1DeckList, string p2ID, string p2Username, string[] p2DeckList, DateBasedVersion matchStartTimeVersion,
            MatchMode matchMode, int prizeCount, bool debug, Dictionary<string, bool> featureSet) : this()
        {
            this.featureSet = featureSet;
            this.matchID = matchID;
            boardEntity = new BoardEntity(gameMode, debug);
            SetBoardMatchMode(matchMode);
            boardEntity.SetMetaData(MetaDataKey.GameStartingPrizeCount, prizeCount);
            player1 = new PlayerEntity(p1Username, p1ID, true, matchMode);
            player2 = new PlayerEntity(p2Username, p2ID, false, matchMode);

            // Deck cards are created in deck-list order, so list entry 0 becomes index 0, the top
            // of the deck.
            for (int i = 0; i < p1DeckList.Length; i++)
            {
                CardEntity cardEntity = new CardEntity(p1DeckList[i], p1ID, true, BoardPos.Player1Deck, matchStartTimeVersion, this);
                p1Deck.Add(cardEntity);
            }

            for (int i = 0; i < p2DeckList.Length; i++)
            {
                CardEntity cardEntity = new CardEntity(p2DeckList[i], p2ID, false, BoardPos.Player2Deck, matchStartTimeVersion, this);
                p2Deck.Add(cardEntity);
            }
        }

        /// <summary>
        /// Standard defaults: bench limit 5, one energy and one supporter per turn, six prizes,
        /// player 1 current and player 2 next, and TotalTurnCount starting at 2. No feature set is
        /// given, so every feature is enabled.
        /// </summary>
        public MatchBoard(string matchID, GameMode gameMode, string p1ID, string p1Username, string p2ID, string p2Username, bool debug) : this()
        {
            this.matchID = matchID;
            boardEntity = new BoardEntity(gameMode, debug);
            boardEntity.SetMetaData(MetaDataKey.PlayerBenchMaxLimit, 5);
            boardEntity.SetMetaData(MetaDataKey.PlayerEnergyPlayMaxLimit, 1);
            boardEntity.SetMetaData(MetaDataKey.PlayerSupportersPlayMaxLimit, 1);
            boardEntity.SetMetaData(MetaDataKey.TotalTurnCount, 2);
            boardEntity.SetMetaData(MetaDataKey.GameNextPlayer, 2);
            boardEntity.SetMetaData(MetaDataKey.GameCurrentPlayer, 1);
            boardEntity.SetMetaData(MetaDataKey.BoardMatchMode, MatchMode.Standard.ToString());
            boardEntity.SetMetaData(MetaDataKey.GameStartingPrizeCount, 6);
            player1 = new PlayerEntity(p1Username, p1ID, true, MatchMode.Standard);
            player1.SetMetaData(MetaDataKey.PlayerSetupState, (int) SetupState.BasicStartNotSet);
            player2 = new PlayerEntity(p2Username, p2ID, false, MatchMode.Standard);
            player2.SetMetaData(MetaDataKey.PlayerSetupState, (int) SetupState.BasicStartNotSet);
        }

        /// <summary>
        /// featureSet is assigned after the chained constructor, which leaves it null.
        /// </summary>
        public MatchBoard(string matchID, GameMode gameMode, string p1ID, string p1Username, string p2ID, string p2Username, bool debug, Dictionary<string, bool> featureSet) : this(matchID, gameMode, p1ID, p1Username, p2ID, p2Username, debug)
        {
            this.featureSet = featureSet;
        }
        #endregion
        #region Board Printing
        public string PrintBoard()
        {
            string board = "";

            board += $"\nMatch:{matchID}";

            board += "\n\tplayer 1 (" + player1?.entityID + "):";
            board += "\n\t\tp1 Deck Count:" + p1Deck.Count;
            board += "\n\t\tp1 Prize Count:" + p1Prize.Count;
            board += "\n\t\tp1 Hand Count:" + p1Hand.Count;
            board += "\n\t\tp1 Discard Count:" + p1Discard.Count;
            board += "\n\t\tp1 Lost Zone Count:" + p1LostZone.Count;
            // Counts the active card plus its energy, Daldedor and tool attachments, the same for
            // each benched card, and the stadium if it is this side's. Example: active with 2
            // energy and 1 tool, one benched card with 1 energy, own stadium: 1+2+1+1+1+1 = 7.
            int inPlayP1Count = 0;
            if (p1Active != null)
            {
                inPlayP1Count++;
                inPlayP1Count += p1Active.attachedEnergy.Count;
                inPlayP1Count += p1Active.attachedDaldedor.Count;
                inPlayP1Count += p1Active.attachedTools.Count;
            }
            foreach (CardEntity cardEntity in p1Bench)
            {
                inPlayP1Count++;
                inPlayP1Count += cardEntity.attachedEnergy.Count;
                inPlayP1Count += cardEntity.attachedDaldedor.Count;
                inPlayP1Count += cardEntity.attachedTools.Count;
            }
            if (stadium != null && stadium.isPlayer1)
            {
                inPlayP1Count++;
            }
            board += "\n\t\tp1 inPlay Count:" + inPlayP1Count;

            board += "\n\tplayer 2 (" + player2?.entityID + "):";
            board += "\n\t\tp2 Deck Count:" + p2Deck.Count;
            board += "\n\t\tp2 Prize Count:" + p2Prize.Count;
            board += "\n\t\tp2 Hand Count:" + p2Hand.Count;
            board += "\n\t\tp2 Discard Count:" + p2Discard.Count;
            board += "\n\t\tp2 Lost Zone Count:" + p2LostZone.Count;
            int inPlayP2Count = 0;
            if (p2Active != null)
            {
                inPlayP2Count++;
                inPlayP2Count += p2Active.attachedEnergy.Count;
                inPlayP2Count += p2Active.attachedDaldedor.Count;
                inPlayP2Count += p2Active.attachedTools.Count;
            }
            foreach (CardEntity cardEntity in p2Bench)
            {
                inPlayP2Count++;
                inPlayP2Count += cardEntity.attachedEnergy.Count;
                inPlayP2Count += cardEntity.attachedDaldedor.Count;
                inPlayP2Count += cardEntity.attachedTools.Count;
            }
            if (stadium != null && !stadium.isPlayer1)
            {
                inPlayP2Count++;
            }
            board += "\n\t\tp2 inPlay Count:" + inPlayP2Count;

            board += "\n\n\tBoard:";
            board += "\n\t\tStadium: " + (stadium == null ? "None" : stadium.ToLogString());
            board += "\n\t\tp1 Active:" + (p1Active != null ? "\n\t\t\t" + p1Active.ToFullLogString(true, "\t\t\t", specialConditionValueTracker) : "null");
            board += "\n\t\tp1 Bench:" + p1Bench.Count;
            foreach (CardEntity cardEntity in p1Bench)
            {
                board += "\n\t\t\t" + cardEntity.ToFullLogString(true, "\t\t\t");
            }

            board += "\n\t\tp2 Active:" + (p2Active != null ? "\n\t\t\t" + p2Active.ToFullLogString(true, "\t\t\t", specialConditionValueTracker) : "null");
            board += "\n\t\tp2 Bench:" + p2Bench.Count;
            foreach (CardEntity cardEntity in p2Bench)
            {
                board += "\n\t\t\t" + cardEntity.ToFullLogString(true, "\t\t\t", specialConditionValueTracker);
            }

            int i = 0;
            board += "\n\n\tPlayer 1 Hand:";
            foreach (CardEntity cardEntity in p1Hand)
            {
                board += "\n\t\t #" + i++ + " " + cardEntity.ToFullLogString(true, "\t\t", specialConditionValueTracker);
            }
            i = 0;
            board += "\n\n\tPlayer 2 Hand:";
            foreach (CardEntity cardEntity in p2Hand)
            {
                board += "\n\t\t #" + i++ + " " + cardEntity.ToFullLogString(true, "\t\t", specialConditionValueTracker);
            }

            i = 0;
            board += "\n\n\tPlayer 1 Discard:";
            foreach (CardEntity cardEntity in p1Discard)
            {
                board += "\n\t\t #" + i++ + " " + cardEntity.ToFullLogString(true, "\t\t", specialConditionValueTracker);
            }
            i = 0;
            board += "\n\n\tPlayer 2 Discard:";
            foreach (CardEntity cardEntity in p2Discard)
            {
                board += "\n\t\t #" + i++ + " " + cardEntity.ToFullLogString(true, "\t\t", specialConditionValueTracker);
            }

            i = 0;
            board += "\n\n\tPlayer 1 Lost Zone:";
            foreach (CardEntity cardEntity in p1LostZone)
            {
                board += "\n\t\t #" + i++ + " " + cardEntity.ToFullLogString(true, "\t\t", specialConditionValueTracker);
            }
            i = 0;
            board += "\n\n\tPlayer 2 Lost Zone:";
            foreach (CardEntity cardEntity in p2LostZone)
            {
                board += "\n\t\t #" + i++ + " " + cardEntity.ToFullLogString(true, "\t\t", specialConditionValueTracker);
            }
            return board;
        }

        public string PrintFTUEBoard()
        {
            string s = $"Print FTUE Board: Player {boardEntity.GetMetaData<int>(MetaDataKey.GameCurrentPlayer)} Turn {boardEntity.GetMetaData<int>(MetaDataKey.TotalTurnCount)}";
            s += "\nOpponent Hand:";
            for (int i = 0; i < p2Hand.Count; i++)
            {
                var card = p2Hand[i];
                s += "\n\t #" + i + " " + card.cardSourceID + ": " + card.cardName;
            }
            
            s += "\n\nOpponent Deck:";
            // Shows at most the first five cards, index 0 being the top of the deck.
            for (int i = 0; i < p2Deck.Count && i < 5; i++)
            {
                var card = p2Deck[i];
                s += "\n\t #" + i + " " + card.cardSourceID + ": " + card.cardName;
            }
            
            s += "\n\nPlayer Deck:";
            for (int i = 0; i < p1Deck.Count && i < 5; i++)
            {
                var card = p1Deck[i];
                s += "\n\t #" + i + " " + card.cardSourceID + ": " + card.cardName;
            }

            return s;
        }

        /// <summary>
        /// Creates a compact version of the game in Json format
        /// </summary>
        /// <returns></returns>
        public string PrintJson()
        {
            return JsonConvert.SerializeObject(this, SerializeResolver.replayAuto);
        }

        /// <summary>
		/// use this with  "using AbstractBlob.Json;"
		/// </summary>
		/// <param name="boardJson"></param>
		/// <returns></returns>
		public static MatchBoard ConvertAbstractJsonToMatchBoard(string boardJson)
        {
            // Assembly-qualified type names in the JSON must name the running runtime's core
            // library, or type lookup fails while deserializing. The replacement is plain text, so
            // matching text inside string values changes too.
            if (DotNetVersionUsesMsCorlib())
            {
                boardJson = boardJson.Replace("System.Private.CoreLib,", "mscorlib,");
            }
            else
            {
                //the replay files are expected as coming from .net framework
                //so we must convert the saved json
                boardJson = boardJson.Replace("mscorlib,", "System.Private.CoreLib,");
            }

            // as yields null when the blob does not convert to a MatchBoard.
            return JsonConvert.DeserializeObject<AbstractBlob>(boardJson, DeserializeResolver.replayAll).ConvertToObject() as MatchBoard;
        }
        #endregion

        #region Getters and Setters

        /// <summary>
        /// Returns a list of all entities which are attached to one of the iven daldedor entity ids.
        /// </summary>
        /// <param name="entityIDs">Daldedor entity ids for tools and items to fined</param>
        /// <returns>All matching attached entities</returns>
        public List<MatchEntity> GetAttachedEntities(List<string> entityIDs)
        {
            return new List<MatchEntity>(); 
        }

        /// <summary>
        /// Returns a list of all attached tools for a daldedor
        /// </summary>
        public List<MatchEntity> GetAttachedEntities()
        {
            // Covers energy and tools on both actives and benches. Attached Daldedor cards and
            // stadium attachments are not included.
            List<MatchEntity> attachedEntities = new List<MatchEntity>();
            if (p1Active != null)
            {
                attachedEntities.AddRange(p1Active.attachedEnergy);
                attachedEntities.AddRange(p1Active.attachedTools);
            }
            if (p2Active != null)
            {
                attachedEntities.AddRange(p2Active.attachedEnergy);
                attachedEntities.AddRange(p2Active.attachedTools);
            }
            foreach (CardEntity cE in p1Bench)
            {
                attachedEntities.AddRange(cE.attachedEnergy);
                attachedEntities.AddRange(cE.attachedTools);
            }
            foreach (CardEntity cE in p2Bench)
            {
                attachedEntities.AddRange(cE.attachedEnergy);
                attachedEntities.AddRange(cE.attachedTools);
            }

            return attachedEntities; 
        }

        /// <summary>
        /// Rebuilds list of every entity on the board.
        /// </summary>
        public void RebuildEntityList()
        {
            allEntityList = BuildAllEntityList();
            RebuildInPlayEntityList();
        }

        /// <summary>
        /// Rebuilds list of entities which are in play.
        /// </summary>
        public void RebuildInPlayEntityList()
        {
            inPlayEntityList = BuildInPlayEntityList();
        }

        public List<MatchEntity> InPlayEntityList()
        {
            List<MatchEntity> cachedList = inPlayEntityList;
            // An empty cache counts as unbuilt, so a board with no in-play entities rebuilds on
            // every call.
            if (cachedList.Count > 0)
            {
                return cachedList; 
            }

            List<MatchEntity> newList = BuildInPlayEntityList();
            inPlayEntityList = newList;

            return newList; 
        }

        private List<MatchEntity> BuildInPlayEntityList()
        {
            List<MatchEntity> entityList = new List<MatchEntity>();
            entityList.AddRange(new MatchBoardEntityRetriever(this).GetReferenceToAllInPlayEntitiesAtPositions(BoardPos.Board, BoardPos.Player1, BoardPos.Player2, BoardPos.BoardStadium, BoardPos.Player1Active, BoardPos.Player2Active, BoardPos.Player1Bench, BoardPos.Player2Bench));
            return entityList;
        }

        public List<MatchEntity> InPlayEntityListSnapshot()
        {
            // Returns the cache as it stands with no rebuild; it may be empty or stale until
            // RebuildInPlayEntityList or InPlayEntityList runs.
            return inPlayEntityList; 
        }

        public List<MatchEntity> AllEntityList()
        {
            // Same empty-means-unbuilt rule as InPlayEntityList.
            List<MatchEntity> cachedList = allEntityList;
            if (cachedList.Count > 0)
            {
                return cachedList;
            }

            List<MatchEntity> newList = BuildAllEntityList();
            allEntityList = newList; 
            return newList; 
        }

        private List<MatchEntity> BuildAllEntityList()
        {
            List<MatchEntity> entityList = new List<MatchEntity>();
            entityList.AddRange(new MatchBoardEntityRetriever(this).GetReferenceToAllEntities());
            return entityList;
        }

        /// <summary>
        /// Gets an entity by its entity guid.
        /// </summary>
        /// <param name="entityID">entity guid.</param>
        /// <returns>MatchEntity</returns>
        public MatchEntity GetEntityByID(string entityID)
        {
            // Linear scan of the all-entity cache. Null entries are skipped, the first id match
            // wins, and an unknown id returns null.
            var entityList = AllEntityList();
            foreach (MatchEntity entity in entityList)
            {
                if (entity != null)
                {
                    if (entity.entityID.Equals(entityID))
                    {
                        return entity;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets all entities currently at any of the given positions.
        /// </summary>
        public List<MatchEntity> GetEntitiesByPos(params BoardPos[] boardPos)
        {
            List<MatchEntity> entityList = AllEntityList();
            List<MatchEntity> matchingEntities = new List<MatchEntity>();
            foreach (MatchEntity entity in entityList)
            {
                if (entity != null && boardPos.Contains(entity.currentPos))
                {
                    matchingEntities.Add(entity);
                }
            }
            return matchingEntities;
        }

        public bool IsGameOver()
        {
            // Either side holding any win condition counts as over. The isGameOver property is
            // separate and not read here.
            return player1.GetMetaData<int>(MetaDataKey.PlayerWinConditions) > 0 || player2.GetMetaData<int>(MetaDataKey.PlayerWinConditions) > 0;
        }

        public bool IsPlayerWinner(string playerID)
        {
            // Any id other than player 1's, even one matching neither player, is checked as player
            // 2.
            return IsPlayerWinner(player1.ownerPlayerId == playerID);
        }

        public bool IsPlayerWinner(bool isPlayer1)
        {
            if (isPlayer1)
            {
                // Strictly greater, so a tie means neither player wins. Example: 1 win condition
                // each makes both calls return false.
                return player1.GetMetaData<int>(MetaDataKey.PlayerWinConditions) > player2.GetMetaData<int>(MetaDataKey.PlayerWinConditions);
            }
            return player2.GetMetaData<int>(MetaDataKey.PlayerWinConditions) > player1.GetMetaData<int>(MetaDataKey.PlayerWinConditions);
        }

        /// <summary>
        /// Finds an action by its guid, also looking through temporary actions on cards.
        /// </summary>
        public MatchAction GetActionByGUID(string actionGuid)
        {
            List<MatchEntity> entityList = AllEntityList();
            // Permanent actions are searched first, then temporary actions on cards; null when
            // neither has the guid.
            MatchEntity owner = entityList.FirstOrDefault(x => x.GetAllActions().Exists(obj => obj.actionGuid.Equals(actionGuid)));
            if (owner == null)
            {
                foreach (MatchEntity entity in entityList)
                {
                    if (entity is CardEntity card)
                    {
                        foreach (MatchAction action in card.GetTemporaryActions())
                        {
                            if (action.actionGuid.Equals(actionGuid))
                            {
                                return action;
                            }
                        }
                    }
                }
                return null;
            }

            return owner.GetAllActions().FirstOrDefault(obj => obj.actionGuid.Equals(actionGuid));
        }

        public PassiveAction GetPassiveEffectByGUID(string actionGuid)
        {
            // Reads the in-play cache directly without rebuilding, so an unbuilt cache finds
            // nothing and returns null.
            foreach (MatchEntity entity in inPlayEntityList)
            {
                if (entity is CardEntity card)
                {
                    foreach (PassiveAction action in card.GetPassiveActions(true))
                    {
                        if (action.actionGuid.Equals(actionGuid))
                        {
                            return action;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds an action by its guid and returns it together with the id of the entity holding it.
        /// </summary>
        public Tuple<string, MatchAction> GetParentActionPairByGUID(string actionGuid)
        {
            List<MatchEntity> entityList = AllEntityList();
            MatchEntity owner = entityList.FirstOrDefault(x => x.GetAllActions().Exists(obj => obj.actionGuid.Equals(actionGuid)));
            if (owner == null)
            {
                foreach (MatchEntity entity in entityList)
                {
                    if (entity is CardEntity card)
                    {
                        foreach (MatchAction action in card.GetTemporaryActions())
                        {
                            if (action.actionGuid.Equals(actionGuid))
                            {
                                return new Tuple<string, MatchAction>(card.entityID, action);
                            }
                        }
                    }
                }
                return null;
            }

            // Same lookup order as GetActionByGUID, returning the owning entity's id with the
            // action.
            return new Tuple<string, MatchAction>(owner.entityID, owner.GetAllActions().FirstOrDefault(obj => obj.actionGuid.Equals(actionGuid)));
        }

        public string GetActionGuidByName(string actionName)
        {
            List<MatchEntity> entityList = AllEntityList();
            MatchEntity owner = entityList.FirstOrDefault(x => x.GetAllActions().Exists(obj => obj.actionName.Equals(actionName)));
            if (owner == null)
            {
                foreach (MatchEntity entity in entityList)
                {
                    if (entity is CardEntity card)
                    {
                        foreach (MatchAction action in card.GetTemporaryActions())
                        {
                            if (action.actionName.Equals(actionName))
                            {
                                return action.actionGuid;
                            }
                        }
                    }
                }
                // A name found nowhere is logged as a critical error and yields null.
                CriticalErrorLogger.LogCriticalError("Unable to retrieve Action by name: " + actionName);
                return null;
            }

            return owner.GetAllActions().FirstOrDefault(obj => obj.actionName.Equals(actionName)).actionGuid;
        }

        public void SetCoinState(int cs)
        {
            coinState = cs;
        }

        public void SetCoinState(CoinFlipOutcome outcome)
        {
            // Heads maps to 0, Tails to 1, and any other outcome to -1, the same value the
            // property starts with.
            switch (outcome)
            {
                case CoinFlipOutcome.Heads:
                    SetCoinState(0);
                    break;
                case CoinFlipOutcome.Tails:
                    SetCoinState(1);
                    break;
                default:
                    SetCoinState(-1);
                    break;
            }
        }

        /// <summary>
        /// Collects every player 1 card outside the deck: active, bench, hand, discard, lost zone,
        /// both pending lists, filled prize slots and the stadium when it belongs to player 1.
        /// </summary>
        public List<CardEntity> GetPlayer1ActiveCards(bool includeFragmentCards = false)
        {
            List<CardEntity> cards = new List<CardEntity>();
            if (p1Active != null)
            {
                cards.Add(p1Active);
                // Fragment cards are added only on request and only from a parent marked as the
                // main fragment card.
                if (includeFragmentCards && p1Active.mainFragmentCard)
                {
                    foreach (CardEntity attached in p1Active.attachedDaldedor)
                    {
                        if (attached.attachedFragmentCard)
                        {
                            cards.Add(attached);
                        }
                    }
                }
            }
            cards.AddRange(p1Bench);
            if (includeFragmentCards)
            {
                foreach (CardEntity benched in p1Bench)
                {
                    if (benched.mainFragmentCard)
                    {
                        foreach (CardEntity attached in benched.attachedDaldedor)
                        {
                            if (attached.attachedFragmentCard)
                            {
                                cards.Add(attached);
                            }
                        }
                    }
                }
            }
            cards.AddRange(p1Hand);
            cards.AddRange(p1Discard);
            cards.AddRange(p1LostZone);
            cards.AddRange(p1HiddenPending);
            cards.AddRange(p1VisiblePending);
            // Prize slots can be null after a prize is taken, so empty slots are skipped.
            foreach (CardEntity prize in p1Prize)
            {
                if (prize != null)
                {
                    cards.Add(prize);
                }
            }
            if (stadium != null && stadium.isPlayer1)
            {
                cards.Add(stadium);
            }
            return cards;
        }

        /// <summary>
        /// Mirror of GetPlayer1ActiveCards for player 2.
        /// </summary>
        public List<CardEntity> GetPlayer2ActiveCards(bool includeFragmentCards = false)
        {
            List<CardEntity> cards = new List<CardEntity>();
            if (p2Active != null)
            {
                cards.Add(p2Active);
                if (includeFragmentCards && p2Active.mainFragmentCard)
                {
                    foreach (CardEntity attached in p2Active.attachedDaldedor)
                    {
                        if (attached.attachedFragmentCard)
                        {
                            cards.Add(attached);
                        }
                    }
                }
            }
            cards.AddRange(p2Bench);
            if (includeFragmentCards)
            {
                foreach (CardEntity benched in p2Bench)
                {
                    if (benched.mainFragmentCard)
                    {
                        foreach (CardEntity attached in benched.attachedDaldedor)
                        {
                            if (attached.attachedFragmentCard)
                            {
                                cards.Add(attached);
                            }
                        }
                    }
                }
            }
            cards.AddRange(p2Hand);
            cards.AddRange(p2Discard);
            cards.AddRange(p2LostZone);
            cards.AddRange(p2HiddenPending);
            cards.AddRange(p2VisiblePending);
            foreach (CardEntity prize in p2Prize)
            {
                if (prize != null)
                {
                    cards.Add(prize);
                }
            }
            if (stadium != null && !stadium.isPlayer1)
            {
                cards.Add(stadium);
            }
            return cards;
        }

        /// <summary>
        /// Adds the deck and all attached cards to the non-fragment card list.
        /// </summary>
        public List<CardEntity> GetAllPlayer1Cards()
        {
            List<CardEntity> cards = new List<CardEntity>();
            cards.AddRange(GetPlayer1ActiveCards(false));
            cards.AddRange(p1Deck);
            cards.AddRange(GetPlayer1AttachedCards());
            return cards;
        }

        public List<CardEntity> GetAllPlayer2Cards()
        {
            List<CardEntity> cards = new List<CardEntity>();
            cards.AddRange(GetPlayer2ActiveCards(false));
            cards.AddRange(p2Deck);
            cards.AddRange(GetPlayer2AttachedCards());
            return cards;
        }

        public List<CardEntity> GetPlayer1AttachedCards()
        {
            List<CardEntity> cards = new List<CardEntity>();
            if (p1Active != null)
            {
                cards.AddRange(p1Active.AllAttachedCards());
            }
            foreach (CardEntity benched in p1Bench)
            {
                cards.AddRange(benched.AllAttachedCards());
            }
            if (stadium != null && stadium.isPlayer1)
            {
                cards.AddRange(stadium.AllAttachedCards());
            }
            return cards;
        }

        public List<CardEntity> GetPlayer2AttachedCards()
        {
            List<CardEntity> cards = new List<CardEntity>();
            if (p2Active != null)
            {
                cards.AddRange(p2Active.AllAttachedCards());
            }
            foreach (CardEntity benched in p2Bench)
            {
                cards.AddRange(benched.AllAttachedCards());
            }
            if (stadium != null && !stadium.isPlayer1)
            {
                cards.AddRange(stadium.AllAttachedCards());
            }
            return cards;
        }

        public List<string> AllCardIDs()
        {
            List<string> cardIDs = new List<string>();
            cardIDs.AddRange(Player1CardIDs());
            cardIDs.AddRange(Player2CardIDs());
            return cardIDs;
        }

        public List<string> Player1CardIDs()
        {
            List<CardEntity> cards = GetAllPlayer1Cards();
            List<string> cardIDs = new List<string>();
            foreach (CardEntity card in cards)
            {
                cardIDs.Add(card.cardSourceID);
            }
            return cardIDs;
        }

        public List<string> Player2CardIDs()
        {
            List<CardEntity> cards = GetAllPlayer2Cards();
            List<string> cardIDs = new List<string>();
            foreach (CardEntity card in cards)
            {
                cardIDs.Add(card.cardSourceID);
            }
            return cardIDs;
        }

        public int GetTotalTurnCount()
        {
            // 0 when there is no board entity.
            return boardEntity?.GetMetaData<int>(MetaDataKey.TotalTurnCount) ?? 0;
        }
        public PlayerNumber GetCurrentPlayerNumberEnum()
        {
            return (PlayerNumber) GetCurrentPlayerNumber();
        }
        public int GetCurrentPlayerNumber()
        {
            // 0 when there is no board entity.
            return boardEntity?.GetMetaData<int>(MetaDataKey.GameCurrentPlayer) ?? 0;
        }
        public int GetNextPlayerNumber()
        {
            return boardEntity?.GetMetaData<int>(MetaDataKey.GameNextPlayer) ?? 0;
        }

        internal bool IsPlayer1Turn()
        {
            return GetCurrentPlayerNumberEnum() == PlayerNumber.Player1;
        }

        internal PlayerEntity GetCurrentPlayer()
        {
            // Any current player value other than Player1, including none, yields player2;
            // GetCurrentOpponent likewise yields player1.
            return GetCurrentPlayerNumberEnum() == PlayerNumber.Player1 ? player1 : player2;
        }

        internal PlayerEntity GetCurrentOpponent()
        {
            return GetCurrentPlayerNumberEnum() == PlayerNumber.Player1 ? player2 : player1;
        }

        public bool TryGetCurrentOpponent(out PlayerEntity currentOpponent)
        {
            // currentOpponent stays null and false is returned when no current player is set.
            currentOpponent = null;
            if (!HasCurrentPlayer())
            {
                return false;
            }
            currentOpponent = GetCurrentOpponent();
            return true;
        }

        public bool HasCurrentPlayer()
        {
            return GetCurrentPlayerNumber() != (int) PlayerNumber.NONE;
        }

        /// <summary>
        /// Sets the cache version of every card entity to the given start time.
        /// </summary>
        public void UpdateMatchBoardWithOverriddenEntityMatchStartTimes(DateTime dateTimeOverride)
        {
            // Only card entities in the all-entity cache get the new version.
            foreach (CardEntity cardEntity in AllEntityList().OfType<CardEntity>())
            {
                cardEntity.cacheVersion = new DateBasedVersion(dateTimeOverride);
            }
        }

        private static bool DotNetVersionUsesMsCorlib()
        {
            // mscorlib is the core assembly name on .NET Framework; .NET Core and later use
            // System.Private.CoreLib.
            return typeof(object).Assembly.GetName().Name == "mscorlib";
        }

        /// <summary>
        /// Allows a user to replace every players list of entities.
        /// NOTE: Does not rebuild entity list. Please rebuild if you intend to use limiters.
        /// </summary>
        /// <param name="p1">New PlayerEntity object for Player 1</param>
        /// <param name="p2">New PlayerEntity object for Player 2</param>
        public void ChangePlayers(PlayerEntity p1, PlayerEntity p2)
        {
            // Metadata from the outgoing entities is copied onto the incoming ones before they
            // replace them.
            p1.OverwriteMetaData(player1);
            p2.OverwriteMetaData(player2);
            player1 = p1;
            player2 = p2;
            SetOwners(player1.ownerPlayerId, player2.ownerPlayerId);
            // The cached entity lists still hold the old player entities until this rebuild.
            RebuildEntityList();
        }

        /// <summary>
        /// Changes who is the current player.
        /// </summary>
        /// <param name="turn">refer to PlayerNumber</param>
        public void ChangeTurns(int turn)
        {
            // The next player is 2 when the turn goes to player 1, and 1 for any other value.
            // Example: ChangeTurns(2) sets current 2 and next 1.
            boardEntity.SetMetaData(MetaDataKey.GameCurrentPlayer, turn);
            boardEntity.SetMetaData(MetaDataKey.GameNextPlayer, turn == (int) PlayerNumber.Player1 ? 2 : 1);
        }

        /// <summary>
        /// Updates the metadata that determines the mode the match is played in.
        /// </summary>
        /// <param name="matchMode"></param>
        public void SetBoardMatchMode(MatchMode matchMode)
        {
            boardEntity.SetMetaData(MetaDataKey.BoardMatchMode, matchMode.ToString());
        }

        public void SkipSetup()
        {
            player1.SetMetaData(MetaDataKey.PlayerSetupState, (int) SetupState.BasicStartNotSet);
            player2.SetMetaData(MetaDataKey.PlayerSetupState, (int) SetupState.BasicStartNotSet);
            // Match mode is written only if it has never been set, so a mode chosen earlier is
            // kept.
            if (!boardEntity.HasMetaData(MetaDataKey.BoardMatchMode))
            {
                //If the mode has never been set before, set the match to Standard mode to allow for supporter plays during first turn.
                //Custom Cards has already set the mode and will not be overriden.
                SetBoardMatchMode(MatchMode.Standard);
            }
        }

        public void DisableTutorial()
        {
            // Only a board in tutorial mode is changed.
            if (BoardMatchModeIsTutorial())
            {
                SetBoardMatchMode(MatchMode.Standard);
                //Re-allow manual first turn retreat
                player1.battleFlagCounts[MatchBattleFlag.PlayerMatchMode] = 1;
                player2.battleFlagCounts[MatchBattleFlag.PlayerMatchMode] = 1;
            }
        }

        public bool BoardMatchModeIsTutorial()
        {
            // The mode is stored as the enum name, so renaming a MatchMode member stops saved
            // boards from matching.
            return boardEntity.HasMetaData(MetaDataKey.BoardMatchMode)
                   && boardEntity.GetMetaData<string>(MetaDataKey.BoardMatchMode) == MatchMode.Tutorial.ToString();
        }

        /// <summary>
        /// Exchanges player1 with ple2 in memory for simplified logic. Must swap p1 with p2 in calling code.
        /// </summary>
        /// <param name="p1">New PlayerEntity object for Player 1</param>
        /// <param name="p2">New PlayerEntity object for Player 2</param>
        public void FlipPlayers(PlayerEntity p1, PlayerEntity p2)
        {
            //Assign Meta Data
            p1.OverwriteMetaData(player2);
            // The incoming entities take over the metadata of each other's predecessor: p1 gets
            // the old player2's, p2 gets the old player1's.
            p2.OverwriteMetaData(player1);
            player1 = p1;
            player2 = p2;

            //Swap Player Entity Lists
            CardEntity p1active = p1Active;
            // List references are swapped, not their contents. The stadium is not moved and keeps
            // its isPlayer1 flag.
            List<CardEntity> p1visiblePending = p1VisiblePending;
            List<CardEntity> p1hiddenPending = p1HiddenPending;
            List<CardEntity> p1bench = p1Bench;
            List<CardEntity> p1hand = p1Hand;
            List<CardEntity> p1deck = p1Deck;
            List<CardEntity> p1discard = p1Discard;
            List<CardEntity> p1lostzone = p1LostZone;
            List<CardEntity> p1prize = p1Prize;

            p1Active = p2Active;
            p1VisiblePending = p2VisiblePending;
            p1HiddenPending = p2HiddenPending;
            p1Bench = p2Bench;
            p1Hand = p2Hand;
            p1Deck = p2Deck;
            p1Discard = p2Discard;
            p1LostZone = p2LostZone;
            p1Prize = p2Prize;

            p2Active = p1active;
            p2VisiblePending = p1visiblePending;
            p2HiddenPending = p1hiddenPending;
            p2Bench = p1bench;
            p2Hand = p1hand;
            p2Deck = p1deck;
            p2Discard = p1discard;
            p2LostZone = p1lostzone;
            p2Prize = p1prize;

            // Runs after the lists are swapped, so each zone's cards take the owner of their new
            // seat.
            FlipOwners(player1.ownerPlayerId, player2.ownerPlayerId);
            RebuildEntityList();
        }

        /// <summary>
        /// Sets the owners of both players' cards.
        /// </summary>
        /// <param name="p1ID"></param>
        /// <param name="p2ID"></param>
        private void SetOwners(string p1ID, string p2ID)
        {
            //Active
            p1Active?.SetOwner(p1ID);

            //Special boys
            foreach (CardEntity card in p1VisiblePending)
            {
                card.SetOwner(p1ID);
            }
            foreach (CardEntity card in p1HiddenPending)
            {
                card.SetOwner(p1ID);
            }

            //Bench
            foreach (CardEntity card in p1Bench)
            {
                card.SetOwner(p1ID);
            }

            //Hand
            foreach (CardEntity card in p1Hand)
            {
                card.SetOwner(p1ID);
            }

            //Deck
            foreach (CardEntity card in p1Deck)
            {
                card.SetOwner(p1ID);
            }

            //Discard
            foreach (CardEntity card in p1Discard)
            {
                card.SetOwner(p1ID);
            }

            //LostZone
            foreach (CardEntity card in p1LostZone)
            {
                card.SetOwner(p1ID);
            }

            //Prize
            foreach (CardEntity card in p1Prize)
            {
                card?.SetOwner(p1ID);
            }

            // Cards attached to the active, bench or owned stadium are reached here, since the
            // zone loops above only cover cards held directly in the lists.
            foreach (CardEntity card in GetPlayer1AttachedCards())
            {
                card.SetOwner(p1ID);
            }
            
            //Active
            p2Active?.SetOwner(p2ID);
            
            //Special boys
            foreach (CardEntity card in p2VisiblePending)
            {
                card.SetOwner(p2ID);
            }
            foreach (CardEntity card in p2HiddenPending)
            {
                card.SetOwner(p2ID);
            }

            //Bench
            foreach (CardEntity card in p2Bench)
            {
                card.SetOwner(p2ID);
            }

            //Hand
            foreach (CardEntity card in p2Hand)
            {
                card.SetOwner(p2ID);
            }

            //Deck
            foreach (CardEntity card in p2Deck)
            {
                card.SetOwner(p2ID);
            }

            //Discard
            foreach (CardEntity card in p2Discard)
            {
                card.SetOwner(p2ID);
            }

            //LostZone
            foreach (CardEntity card in p2LostZone)
            {
                card.SetOwner(p2ID);
            }

            //Prize
            foreach (CardEntity card in p2Prize)
            {
                card?.SetOwner(p2ID);
            }

            foreach (CardEntity card in GetPlayer2AttachedCards())
            {
                card.SetOwner(p2ID);
            }

            //Board
            stadium?.SetOwner(stadium.isPlayer1 ? p1ID : p2ID);
        }

        /// <summary>
        /// The stadium gets the opposite id to SetOwners because its isPlayer1 flag is not flipped
        /// with the seats: a stadium marked isPlayer1 now belongs to the side seated as player 2.
        /// </summary>
        private void FlipOwners(string p1ID, string p2ID)
        {
            //Active
            p1Active?.FlipOwner(p1ID);

            //Special boys
            foreach (CardEntity card in p1VisiblePending)
            {
                card.FlipOwner(p1ID);
            }
            foreach (CardEntity card in p1HiddenPending)
            {
                card.FlipOwner(p1ID);
            }

            //Bench
            foreach (CardEntity card in p1Bench)
            {
                card.FlipOwner(p1ID);
            }

            //Hand
            foreach (CardEntity card in p1Hand)
            {
                card.FlipOwner(p1ID);
            }

            //Deck
            foreach (CardEntity card in p1Deck)
            {
                card.FlipOwner(p1ID);
            }

            //Discard
            foreach (CardEntity card in p1Discard)
            {
                card.FlipOwner(p1ID);
            }

            //LostZone
            foreach (CardEntity card in p1LostZone)
            {
                card.FlipOwner(p1ID);
            }

            //Prize
            foreach (CardEntity card in p1Prize)
            {
                card?.FlipOwner(p1ID);
            }

            foreach (CardEntity card in GetPlayer1AttachedCards())
            {
                card.FlipOwner(p1ID);
            }
            
            //Active
            p2Active?.FlipOwner(p2ID);
            
            //Special boys
            foreach (CardEntity card in p2VisiblePending)
            {
                card.FlipOwner(p2ID);
            }
            foreach (CardEntity card in p2HiddenPending)
            {
                card.FlipOwner(p2ID);
            }

            //Bench
            foreach (CardEntity card in p2Bench)
            {
                card.FlipOwner(p2ID);
            }

            //Hand
            foreach (CardEntity card in p2Hand)
            {
                card.FlipOwner(p2ID);
            }

            //Deck
            foreach (CardEntity card in p2Deck)
            {
                card.FlipOwner(p2ID);
            }

            //Discard
            foreach (CardEntity card in p2Discard)
            {
                card.FlipOwner(p2ID);
            }

            //LostZone
            foreach (CardEntity card in p2LostZone)
            {
                card.FlipOwner(p2ID);
            }

            //Prize
            foreach (CardEntity card in p2Prize)
            {
                card?.FlipOwner(p2ID);
            }

            foreach (CardEntity card in GetPlayer2AttachedCards())
            {
                card.FlipOwner(p2ID);
            }

            //Board
            stadium?.FlipOwner(stadium.isPlayer1 ? p2ID : p1ID);
        }

        /// <summary>
        /// Returns a copy of the current board object.
        /// </summary>
        /// <returns>A copy of the current board object.</returns>
        public MatchBoard CopyMatchBoard()
        {
            // Round-trips through JSON, so the copy shares no objects with this board and holds
            // only what the serializer settings write. Non-serialized entity caches start empty
            // and are rebuilt on first use.
            return JsonConvert.DeserializeObject<MatchBoard>(JsonConvert.SerializeObject(this, SerializeResolver.settings), DeserializeResolver.settings);
        }
        public BoardEntity GetBoardEntity()
        {
            return boardEntity;
        }
        #endregion

        /// <summary>
        /// returns a version of the card entity sanatized with the appropriate board position info.  Hidden cards will not have any metadata returned.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="boardPos"></param>
        internal void PrivatizeNonRevealedEntityAndSetBoardPositions(ref CardEntity entity, BoardPos boardPos)
        {
            // The entity may be replaced by a new placeholder, hence the ref parameter.
            entity = PrivatizeEntity(entity, boardPos);
        }

        /// <summary>
        /// Same as PrivatizeNonRevealedEntityAndSetBoardPositions but on a whole list, replaces hidden cards with "PRIVATE" 
        /// </summary>
        /// <param name="entityList"></param>
        /// <param name="boardPos"></param>
        internal void PrivatizeNonRevealedEntitiesAndSetBoardPositions(List<CardEntity> entityList, BoardPos boardPos)
        {
            // Entries are replaced in place in the caller's list.
            for (int i = 0; i < entityList.Count; i++)
            {
                entityList[i] = PrivatizeEntity(entityList[i], boardPos);
            }
        }

        /// <summary>
        /// Sanitizes the entity with the provided boardPos. Hidden cards will be replaced with "PRIVATE" 
        /// </summary>
        /// <param name="cardEntity"></param>
        /// <param name="boardPos"></param>
        /// <returns></returns>
        private CardEntity PrivatizeEntity(CardEntity cardEntity, BoardPos boardPos)
        {            
            // Revealed cards and null pass through unchanged. Anything else becomes a new PRIVATE
            // entity that keeps only position data.
            if (cardEntity != null && !cardEntity.HasMetaData(MetaDataKey.CardIsRevealed))
            {
                //Can only set PRIVATE to cards in the deck and hand for now, to avoid losing info for revealed prize cards at the end of the game
                cardEntity = new CardEntity("PRIVATE", cardEntity.previousPos, boardPos, boardPos, this);
                // The placeholder's side comes from the target position, not from the hidden card.
                cardEntity.isPlayer1 = MatchUtils.IsPlayer1Pos(boardPos);
            }

            return cardEntity;
        }

        /// <summary>
        /// Determines whether or not the ID corresponds to Player 1.
        /// </summary>
        /// <param name="playerId">Player ID.</param>
        /// <returns>True if player 1, otherwise false.</returns>
        public bool IsPlayer1(string playerId)
        {
            // Compares owner ids; an id matching neither player makes both IsPlayer1 and IsPlayer2
            // false.
            return player1.ownerPlayerId == playerId;
        }

        /// <summary>
        /// Determines whether or not the ID corresponds to Player 2.
        /// </summary>
        /// <param name="playerId">Player ID.</param>
        /// <returns>True if player 2, otherwise false.</returns>
        public bool IsPlayer2(string playerId)
        {
            return player2.ownerPlayerId == playerId;
        }

        /// <summary>
        /// Returns any player number if current processed operation's operation player has the ExtraTurn modifier.  Otherwise, -1.
        /// **ONLY USE IN STANDARD BOARD CONTEXT**
        /// </summary>
        /// <param name="stateInformation"></param>
        /// <returns>Returns any player number if current processed operation has the ExtraTurn modifier, otherwise -1.</returns>
        internal int SetsGameNextPlayerToGameCurrentPlayerIfOperationPlayerHasAnExtraTurnEffect(StateInformation stateInformation)
        {
            // Returns -1 when the operation player is not a player entity or has no
            // TakeAnotherTurn effect.
            MatchEntity operationPlayer = stateInformation.matchOperation.operationPlayer;
            if (!(operationPlayer is PlayerEntity))
            {
                return -1;
            }

            BoardEntity workingBoardEntity = stateInformation.matchOperation.workingBoard.boardEntity;

            List<AppliedStatusEffect> modifyPlayerLimitsFromOrigin =
                stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyPlayerLimits), operationPlayer, stateInformation);

            // The first TakeAnotherTurn effect found decides; the rest are not looked at.
            foreach (AppliedStatusEffect effect in modifyPlayerLimitsFromOrigin)
            {
                if (effect.statusEffect is ModifyPlayerLimits option
                    && option.effectTag == ModifyPlayerLimits.EffectTag.TakeAnotherTurn)
                {
                    //Set GameNext to current player
                    //Removes need for Effect being applied to have "CurrentPlayer
                    int currentPlayerNumber = workingBoardEntity.GetMetaData<int>(MetaDataKey.GameCurrentPlayer);
                    workingBoardEntity.SetMetaData(MetaDataKey.GameNextPlayer, currentPlayerNumber);

                    //update the workingBoard's shouldProcessDaldedorCheckup to false for when this workingBoard
                    //is processed again r back in game class.
                    //This is specifically for the Replay context.
                    stateInformation.matchOperation.shouldProcessDaldedorCheckup = false;

                    return currentPlayerNumber;
                }
            }

            return -1;
        }

        /// <summary>
        /// Effects not yet in the tracker are ignored here; only already-tracked values are
        /// compared and updated.
        /// </summary>
        internal void TrackModifiedSpecialConditionValueOnEntity(StateInformation stateInformation, CardEntity comparedEntity, ModifySpecialConditionModification modifySpecialConditionMod)
        {
            if (comparedEntity != null)
            {
                List<AppliedStatusEffect> specialConditionsEffects = GetActiveStatusEffectsByType(typeof(SpecialConditionEffect), comparedEntity, stateInformation);
                foreach (AppliedStatusEffect specialCondition in specialConditionsEffects)
                {
                    int newValue = GetModifierValueForAppliedSpecialCondition(stateInformation, comparedEntity, specialCondition, specialCondition.intVal);

                    if (specialConditionValueTracker.TryGetValue(specialCondition.effectID, out int lastTrackedValue))
                    {
                        if (lastTrackedValue != newValue)
                        {
                            SpecialConditionEffect specialConditionEffect = ((SpecialConditionEffect)specialCondition.statusEffect);
                            modifySpecialConditionMod.MarkEntityToBeUpdated(comparedEntity, new CardAddress(comparedEntity, stateInformation),
                                specialConditionEffect.effectTag, newValue);
                            // The new value is stored so that the same change is not reported
                            // again.
                            specialConditionValueTracker[specialCondition.effectID] = newValue;
                        }
                    }
                }
            }
        }

        internal void RemoveSpecialConditionValueEntriesThatDoNotExistOnEntities(List<MatchEntity> entityList)
        {
            List<string> effectIds = new List<string>(specialConditionValueTracker.Keys);

            foreach (string effectId in effectIds)
            {
                // Entries are dropped when no entity in the list still carries the effect id. An
                // empty list drops every entry.
                if (entityList.All(entity => entity.GetAllAppliedStatusEffects().All(effect => effect.effectID != effectId)))
                {
                    specialConditionValueTracker.Remove(effectId);
                }
            }
        }

        internal int GetModifierValueForAppliedSpecialCondition(StateInformation stateInformation, MatchEntity comparedEntity, AppliedStatusEffect appliedSpecialCondition, int result)
        {
            List<AppliedStatusEffect> modifySpecialConditionEffectsFromOrigin = GetActiveStatusEffectsByType(typeof(ModifySpecialConditions), comparedEntity, stateInformation);

            SpecialConditionEffect appliedSpecialConditionEffect = appliedSpecialCondition.statusEffect as SpecialConditionEffect;
            if (appliedSpecialConditionEffect == null)
            {
                return result;
            }

            // int.MinValue marks "no set effect seen". The highest set value replaces the result
            // outright, discarding every additive modifier. Example: base 2 with two +1 modifiers
            // gives 4; add set effects of 3 and 6 and the result is 6. A set effect whose value is
            // int.MinValue cannot be told apart from none.
            int maxSetStatusEffectVal = int.MinValue;

            foreach (AppliedStatusEffect effect in modifySpecialConditionEffectsFromOrigin)
            {
                if (effect.statusEffect is ModifySpecialConditions modifier)
                {
                    bool isApplicableSetEffect = modifier.IsSetSpecialCondition(appliedSpecialConditionEffect.effectTag);
                    bool isApplicableModifierEffect = modifier.IsModifySpecialCondition(appliedSpecialConditionEffect.effectTag);

                    if (isApplicableSetEffect)
                    {
                        maxSetStatusEffectVal = Math.Max(maxSetStatusEffectVal, GetStatusEffectValue(appliedSpecialCondition, modifier, stateInformation));
                    }
                    else if (isApplicableModifierEffect)
                    {
                        result += GetStatusEffectValue(appliedSpecialCondition, modifier, stateInformation);
                    }
                }
            }
            if (maxSetStatusEffectVal > int.MinValue)
            {
                result = maxSetStatusEffectVal;
            }

            return result;
        }
        
        private int GetStatusEffectValue(AppliedStatusEffect appliedStatusEffect, StatusEffect statusEffect, StateInformation stateInformation)
        {
            // 0 when either the status effect or the applied effect is missing.
            if (statusEffect != null && appliedStatusEffect != null)
            {
                return statusEffect.GetIntValue(this.GetEntityByID(appliedStatusEffect.appliedByEntityID), this.GetEntityByID(appliedStatusEffect.appliedToEntityID), stateInformation);
            }

            return 0;
        }

        public bool CheckIfStatusEffectWouldBeBlocked(List<AppliedStatusEffect> _blockerAppliedEffect, AppliedStatusEffect activeAppliedStatusEffect, MatchEntity comparedEntity,
            StateInformation stateInformation, bool relationCheckOfStatusEffectTypeIsSpecialCondition)
        {
            foreach (AppliedStatusEffect effect in _blockerAppliedEffect)
            {
                // The flag flips which effects are open to blocking. With false, special-condition
                // effects are always let through; with true, only special-condition effects can be
                // blocked.
                if (effect.statusEffect is BlockStatusEffects blockStatusEffects
                    //Special rule: no block on specialConditions
                    //If blocking effect is of same the effect type of the effect we are testing, then we skip block.  
                    //This is allow SpecialConditions and Passives that block SpecialConditions (e.g definsive wall) while also preventing other effects, such as player
                    //effects to block SpecialConditions
                    && !(relationCheckOfStatusEffectTypeIsSpecialCondition 
                        ? activeAppliedStatusEffect.statusEffect.statusEffectType != StatusEffectKey.SpecialCondition
                        : activeAppliedStatusEffect.statusEffect.statusEffectType == StatusEffectKey.SpecialCondition))
                {
                    //Did Block statusEffect Block the status effect we are checking for the block?
                    if (blockStatusEffects.BlockedApplicationType != StatusEffectApplicationType.NONE &&
                        MatchUtils.DoesStatusEffectApplicationTypeMatch(blockStatusEffects.BlockedApplicationType, activeAppliedStatusEffect.statusEffect.statusEffectApplicationType))
                    {
                        //Does blocking statusEffect have conditions affect if it Blocks:
                        //   When playing a card onto the active Pokémon, prevent all effects of attacks, including damage, done to this Pokémon by your opponent’s Daldedor.
                        //   When playing a card onto the active Pokémon, prevent all effects of Pokémon Abilities from your opponent’s Pokémon, unless they have a Rule Card.
                        //   When playing a card onto the active Pokémon, prevent all effects of attacks, including damage, done to this Pokémon by your opponent’s Daldedor.
                        //   When playing a card onto the active Pokémon, your opponent’s Basic Trainer ability effects cannot be used.
                        //blocker:                                                                                                  blockerCondition: triggerConditions
                        // Innate Passive Ability: So Odd                                                                              So Odd:           Attacking with 2+ types of energy attached.
                        // Innate Passive Ability: Digital Workout                                                                     Digital Workout:  While Radioactive
                        // TRAINER: By Any Means Necessary												                             By Any Means:     None
                        // TRAINER: Serena																				             Serena:           None
                        stateInformation.SetEntityCategory(EntityCategory.EffectOrigin, activeAppliedStatusEffect.appliedByEntityID);
                        // A blocker whose application type matches but whose incoming conditions
                        // fail moves on to the next blocker; its statusEffectClass is not tried.
                        if (!blockStatusEffects.DoesIncomingMeetConditions(comparedEntity, stateInformation))
                        {
                            continue;
                        }

                        //Remove blocked effect
                        return true;
                        
                    }
                    // Does statusEffectClass block?
                    //  ex. AppliedStatusEffect.statusEffect.statusEffectType == StatusEffect.statusEffectClass and blockedEffect.incomingConditions met
                    //      Hidden Bonds blocks all types of special conditions
                    else if ((blockStatusEffects.statusEffectClass != StatusEffectKey.NONE)
                             && blockStatusEffects.statusEffectClass == activeAppliedStatusEffect.statusEffect.statusEffectType)
                    {
                        //INTERESTING BLOCKS:
                        //Ability effects removed by Dawns Wings(e.g. repel being removed by Dawns Wings) are back
                        //         when Dawns wings is removed. This BlockEffects triggers because of the BlockCondition to be attacking.

                        stateInformation.SetEntityCategory(EntityCategory.EffectOrigin, activeAppliedStatusEffect.appliedByEntityID);
                        // A blocker without a matching application type still blocks when its
                        // statusEffectClass equals the effect's type and the incoming conditions
                        // hold.
                        if (blockStatusEffects.DoesIncomingMeetConditions(comparedEntity, stateInformation))
                            return true;
                    }
                }
            }

            return false;
        }

        #region StatusEffects
        
        internal (List<AppliedStatusEffect>, Dictionary<MatchEntity, List<MetaDataKey>>) UpdateAllDurations(StateInformation stateInformation,
            List<PlayerDuration> playerDurationsToUpdate)
        {
            Dictionary<MatchEntity, List<MetaDataKey>> updatedMetaDatas = new Dictionary<MatchEntity, List<MetaDataKey>>();
            List<AppliedStatusEffect> updatedEffects = new List<AppliedStatusEffect>();

            BoardEntity boardEntity = stateInformation.matchOperation.workingBoard.boardEntity;
            foreach (MatchEntity entity in AllEntityList())
            {
                updatedEffects.AddRange(entity.UpdateStatusEffectDuration(boardEntity, playerDurationsToUpdate));

                List<MetaDataKey> updatedMetadataKeys = new List<MetaDataKey>();
                updatedMetadataKeys.AddRange(entity.UpdateMetaDataDuration(boardEntity, playerDurationsToUpdate));
                if (updatedMetadataKeys.Count > 0)
                {
                    updatedMetaDatas.Add(entity, updatedMetadataKeys);
                }

                //Want to clear data on entity info at parent change so that data is accurate for effects that rely on this data
                if (entity is CardEntity cardEntity)
                {
                    cardEntity.ClearOldMovementHistory(stateInformation);
                }
            }

            return (updatedEffects, updatedMetaDatas);
        }

        internal Dictionary<MatchEntity, List<AppliedStatusEffect>> UpdateStatusEffectActivation()
        {
            Dictionary<MatchEntity, List<AppliedStatusEffect>> updatedActivations = new Dictionary<MatchEntity, List<AppliedStatusEffect>>();
            foreach (MatchEntity entity in AllEntityList())
            {
                List<AppliedStatusEffect> currentUpdated = entity.UpdateStatusEffectActivation(boardEntity);
                if (currentUpdated.Count > 0)
                {
                    updatedActivations.Add(entity, currentUpdated);
                }
            }

            return updatedActivations;
        }

        public bool HasStatusEffectByType(Type effectClass, int effectType, MatchEntity comparedEntity, StateInformation stateInformation)
        {
            foreach (AppliedStatusEffect appliedEffect in GetActiveStatusEffectsByType(effectClass, comparedEntity, stateInformation))
            {
                // An effectType of 0 means no filter: any effect of the class matches.
                if (appliedEffect.statusEffect.GetEffectEnumValue() == effectType
                    || effectType == 0) // No Filter
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Retrieves an active status effect from a entity
        /// </summary>
        /// <param name="entityID">The entity guid of the entity to pull from</param>
        /// <param name="effectID">The effect guid of the effect to pull</param>
        /// <returns>An applied status effect</returns>
        public AppliedStatusEffect GetAppliedEffectFromEntityByID(string entityID, string effectID, StateInformation stateInformation)
        {
            MatchEntity entity = GetEntityByID(entityID);
            // Returns null when the entity does not carry an effect with that id.
            return entity.GetAllAppliedStatusEffects(stateInformation).Find(x => x.effectID == effectID);
        }

        public AppliedStatusEffect GetActiveEffectFromEntityByID(string entityID, string effectID, StateInformation stateInformation)
        {
            MatchEntity entity = GetEntityByID(entityID);
            return entity.GetStatusEffectsOriginatingFromEntity(stateInformation, false, true, false).Find(x => x.effectID == effectID);
        }

        public void InvalidateCachedEffect(Type effectClass)
        {
            // Dropping the entry makes the next lookup of that type rebuild it.
            foreach (MatchEntity entity in AllEntityList())
            {
                if (entity.cachedAppliedEffectList.ContainsKey(effectClass))
                {
                    entity.cachedAppliedEffectList.Remove(effectClass);
                }
            }
        }

        public List<AppliedStatusEffect> GetActiveStatusEffectsByType<T>(MatchEntity comparedEntity, StateInformation stateInformation) where T : StatusEffect
        {
            return GetActiveStatusEffectsByType(typeof(T), comparedEntity, stateInformation);
        }

        /// <summary>
        /// Each type's results are sorted on their own and then concatenated in the order the types
        /// were given, so the combined list is not sorted across types.
        /// </summary>
        public List<AppliedStatusEffect> GetActiveStatusEffectsByTypes(MatchEntity comparedEntity, StateInformation stateInformation, params Type[] types)
        {
            var ret = new List<AppliedStatusEffect>();

            foreach (var type in types)
            {
                ret.AddRange(GetActiveStatusEffectsByType(type, comparedEntity, stateInformation));     
            }

            return ret;
        }

        public List<AppliedStatusEffect> GetActiveStatusEffectsByType(Type effectClass, MatchEntity comparedEntity, StateInformation stateInformation)
        {
            // Depth guard. Each nested lookup raises statusEffectPasses, so more than 20 nested
            // passes within one StateInformation throws rather than recursing further.
            if (stateInformation.statusEffectPasses > 20)
            {
                throw new Exception("Possible infinite loop with GetActiveStatusEffects, current Action: " + stateInformation.matchOperation.operationSelectedAction?.actionName);
            }

            List<AppliedStatusEffect> appliedStatusEffects = new List<AppliedStatusEffect>();
            if (!IsValidEntity(comparedEntity))
            {
                return appliedStatusEffects;
            }

            // The counter is raised only for a valid entity and lowered again before returning, so
            // sibling lookups do not add up; only nesting does.
            stateInformation.statusEffectPasses += 1;

            if (!comparedEntity.cachedAppliedEffectList.ContainsKey(effectClass))
            {
                CacheAndUpdateActiveStatusEffectsByType(effectClass, comparedEntity, stateInformation);
            }
            // The effects are copied out of the cache, so removing blocked effects below changes
            // only the returned list; the cache keeps the unblocked effects for later lookups.
            appliedStatusEffects.AddRange(comparedEntity.cachedAppliedEffectList[effectClass]);

            if (!comparedEntity.cachedAppliedEffectList.ContainsKey(typeof(BlockStatusEffects)))
            {
                CacheAndUpdateActiveStatusEffectsByType(typeof(BlockStatusEffects), comparedEntity, stateInformation);
            }

            //Process blockers
            //Reverse for loop to have blockers give the blocker it blocks.
            for(int i = appliedStatusEffects.Count - 1; i >= 0; i--)
            {
                // The loop walks backwards so RemoveAt never shifts an index that has not yet been
                // visited.
                AppliedStatusEffect appliedStatusEffect = appliedStatusEffects[i];
                
                var blockerAppliedEffect = comparedEntity.cachedAppliedEffectList[typeof(BlockStatusEffects)];
                // Passing false means special-condition effects are never removed by this check.
                if (CheckIfStatusEffectWouldBeBlocked(blockerAppliedEffect, appliedStatusEffect, comparedEntity, stateInformation, false))
                {
                    appliedStatusEffects.RemoveAt(i);                    
                }
            }
            
            stateInformation.statusEffectPasses -= 1;
            //Ensure that active status effects are sorted by their turn applied. If in the same turn, order applied.
            appliedStatusEffects = appliedStatusEffects.OrderBy(effect => effect.turnApplied).ToList();
            ReorderActiveAppliedStatusEffects(appliedStatusEffects);

            return appliedStatusEffects;
        }

        /// <summary>
        /// One forward pass of adjacent swaps among effects from the same turn. Input already in
        /// orderEffectAppliedInGame order comes back unchanged; a pair such as 2, 1 becomes 1, 2.
        /// </summary>
        private void ReorderActiveAppliedStatusEffects(List<AppliedStatusEffect> activeAppliedStatusEffects)
        {
            for (int i = 0; i < activeAppliedStatusEffects.Count; i++)
            {
                if (i + 1 < activeAppliedStatusEffects.Count
                    && activeAppliedStatusEffects[i].turnApplied == activeAppliedStatusEffects[i + 1].turnApplied
                    && activeAppliedStatusEffects[i].orderEffectAppliedInGame > activeAppliedStatusEffects[i + 1].orderEffectAppliedInGame)
                {
                    (activeAppliedStatusEffects[i], activeAppliedStatusEffects[i + 1]) = (activeAppliedStatusEffects[i + 1], activeAppliedStatusEffects[i]);
                }
            }
        }

        private void CacheAndUpdateActiveStatusEffectsByType(Type statusEffectType, MatchEntity comparedEntity, StateInformation stateInformation)
        {
            List<AppliedStatusEffect> appliedStatusEffects = new List<AppliedStatusEffect>();
            // The empty list is registered before it is filled. Any nested lookup for the same
            // effect type made while the updater runs then finds the key and reads the partial
            // list instead of coming back here, where Dictionary.Add would throw on the duplicate
            // key.
            comparedEntity.cachedAppliedEffectList.Add(statusEffectType, appliedStatusEffects);

            UpdateActiveStatusEffectsByType(statusEffectType, comparedEntity, appliedStatusEffects, stateInformation);
        }

        private void UpdateActiveStatusEffectsByType(Type effectClass, MatchEntity comparedEntity, List<AppliedStatusEffect> appliedStatusEffects, StateInformation stateInformation)
        {
            StatusEffectUpdater statusEffectUpdater = new StatusEffectUpdater();
            foreach (MatchEntity possibleEffectOriginEntity in AllEntityList())
            {
                // When the candidate has the same id as the compared entity, the compared instance
                // is passed instead, so effects are read from the object being evaluated even if
                // the cached list holds a different instance.
                MatchEntity entity = (possibleEffectOriginEntity.entityID == comparedEntity.entityID) ? comparedEntity : possibleEffectOriginEntity;
                statusEffectUpdater.UpdateByType(effectClass, entity, comparedEntity, stateInformation, this, appliedStatusEffects);
            }
        }

        public List<AppliedStatusEffect> GetActiveStatusEffectsByApplicationType(StatusEffectApplicationType statusEffectType, MatchEntity comparedEntity, StateInformation stateInformation)
        {
            if (stateInformation.statusEffectPasses > 20)
            {
                throw new Exception("Possible infinite loop with GetActiveStatusEffects, current Action: " + stateInformation.matchOperation.operationSelectedAction?.actionName); 
            }

            List<AppliedStatusEffect> appliedStatusEffects = new List<AppliedStatusEffect>();
            if (!IsValidEntity(comparedEntity))
            {
                return appliedStatusEffects;
            }

            stateInformation.statusEffectPasses += 1;

            // Results for application-type lookups are not cached; the entity list is walked on
            // every call.
            appliedStatusEffects.AddRange(GetActiveStatusEffectsByApplicationTypeHelper(statusEffectType, comparedEntity, stateInformation));


            //Process blockers
            if (!comparedEntity.cachedAppliedEffectList.ContainsKey(typeof(BlockStatusEffects)))
            {
                CacheAndUpdateActiveStatusEffectsByType(typeof(BlockStatusEffects), comparedEntity, stateInformation);
            }

            //Reverse for loop to have blockers give the blocker it blocks.
            for(int i = appliedStatusEffects.Count - 1; i >= 0; i--)
            {
                var appliedStatusEffect = appliedStatusEffects[i];

                foreach (AppliedStatusEffect blockingAppliedEffect in comparedEntity.cachedAppliedEffectList[typeof(BlockStatusEffects)])
                {
                    if (blockingAppliedEffect.statusEffect is BlockStatusEffects blockStatusEffects
                        //Special rule: no block on specialConditions
                        //If blocking effect is of same the effect type of the effect we are testing, then we skip block.  This is allow SpecialConditions and
                        //Passives that block SpecialConditions (e.g definsive wall) while also preventing other effects, such as player effects to block 
                        //SpecialConditions
                        && appliedStatusEffects[i].statusEffect.statusEffectType != StatusEffectKey.SpecialCondition)
                    {
                        //Did Block statusEffect Block the status effect we are checking for the block?
                        if (blockStatusEffects.BlockedApplicationType != StatusEffectApplicationType.NONE &&
                            MatchUtils.DoesStatusEffectApplicationTypeMatch(blockStatusEffects.BlockedApplicationType, appliedStatusEffect.statusEffect.statusEffectApplicationType))
                        {
                            //Does blocking statusEffect have conditions affect if it Blocks:
                            //   When playing a card onto the active Pokémon, prevent all effects of attacks, including damage, done to this Pokémon by your opponent’s Daldedor.
                            //   When playing a card onto the active Pokémon, prevent all effects of Pokémon Abilities from your opponent’s Pokémon, unless they have a Rule Card.
                            //   When playing a card onto the active Pokémon, prevent all effects of attacks, including damage, done to this Pokémon by your opponent’s Daldedor.
                            //   When playing a card onto the active Pokémon, your opponent’s Basic Trainer ability effects cannot be used.
                            //blocker:                                                                                                  blockerCondition: triggerConditions
                            // Innate Passive Ability: So Odd                                                                              So Odd:           Attacking with 2+ types of energy attached.
                            // Innate Passive Ability: Digital Workout                                                                     Digital Workout:  While Radioactive
                            // TRAINER: By Any Means Necessary												                             By Any Means:     None
                            // TRAINER: Serena																				             Serena:           None
                            stateInformation.SetEntityCategory(EntityCategory.EffectOrigin, appliedStatusEffects[i].appliedByEntityID);
                            if (!blockStatusEffects.DoesIncomingMeetConditions(comparedEntity, stateInformation))
                            {
                                continue;
                            }
                            
                            // break stops the blocker scan once this effect is gone, so the same
                            // index is never removed twice.
                            appliedStatusEffects.RemoveAt(i);
                            break;
                        }
                        // Does statusEffectClass block?
                        //  ex. AppliedStatusEffect.statusEffect.statusEffectType == StatusEffect.statusEffectClass and blockedEffect.incomingConditions met
                        //      Hidden Bonds blocks all types of special conditions
                        else if ((blockStatusEffects.statusEffectClass != StatusEffectKey.NONE) 
                                 && blockStatusEffects.statusEffectClass == appliedStatusEffect.statusEffect.statusEffectType)
                        {
                            //INTERESTING BLOCKS:
                            //Ability effects removed by Dawns Wings(e.g. repel being removed by Dawns Wings) are back
                            //         when Dawns wings is removed. This BlockEffects triggers because of the BlockCondition to be attacking.

                            stateInformation.SetEntityCategory(EntityCategory.EffectOrigin, appliedStatusEffects[i].appliedByEntityID);
                            if (blockStatusEffects.DoesIncomingMeetConditions(comparedEntity, stateInformation))
                            {
                                appliedStatusEffects.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
            }

            

            // EffectOrigin is cleared once blocking is done, so it does not carry into later
            // checks.
            stateInformation.ClearEntityCategory(EntityCategory.EffectOrigin);
            stateInformation.statusEffectPasses -= 1;
            //Ensure that active status effects are sorted by their turn applied. If in the same turn, order applied.
            appliedStatusEffects = appliedStatusEffects.OrderBy(effect => effect.turnApplied).ToList();
            ReorderActiveAppliedStatusEffects(appliedStatusEffects);

            return appliedStatusEffects;
        }

        private List<AppliedStatusEffect> GetActiveStatusEffectsByApplicationTypeHelper(StatusEffectApplicationType statusEffectType, MatchEntity comparedEntity, StateInformation stateInformation)
        {
            List<AppliedStatusEffect> appliedStatusEffects = new List<AppliedStatusEffect>();
            if (!IsValidEntity(comparedEntity))
            {
                return appliedStatusEffects;
            }

            StatusEffectUpdater statusEffectUpdater = new StatusEffectUpdater();
            foreach (MatchEntity possibleEffectEntity in AllEntityList())
            {
                MatchEntity entity = (possibleEffectEntity.entityID == comparedEntity.entityID) ? comparedEntity : possibleEffectEntity;
                statusEffectUpdater.UpdateByApplicationType(statusEffectType, entity, comparedEntity, stateInformation, this, appliedStatusEffects);
            }

            stateInformation.ClearEntityCategory(EntityCategory.EffectOrigin);
            return appliedStatusEffects;
        }

        public List<AppliedStatusEffect> GetAppliedOrVisualStatusEffects(MatchEntity comparedEntity, StateInformation stateInformation)
        {
            List<AppliedStatusEffect> appliedStatusEffects = new List<AppliedStatusEffect>();
            if (!IsValidEntity(comparedEntity))
            {
                return appliedStatusEffects;
            }

            appliedStatusEffects.AddRange(GetAppliedOrVisualStatusEffectsHelper(comparedEntity, stateInformation));


            //Process blockers
            if (!comparedEntity.cachedAppliedEffectList.ContainsKey(typeof(BlockStatusEffects)))
            {
                CacheAndUpdateActiveStatusEffectsByType(typeof(BlockStatusEffects), comparedEntity, stateInformation);
            }
            // Both blocker caches are filled up front so the loop below can index them directly.
            if (!comparedEntity.cachedAppliedEffectList.ContainsKey(typeof(BlockCardActions)))
            {
                CacheAndUpdateActiveStatusEffectsByType(typeof(BlockCardActions), comparedEntity, stateInformation);
            }

            for(int i = appliedStatusEffects.Count - 1; i >= 0; i--)
            {
                var appliedStatusEffect = appliedStatusEffects[i];
                // This flag keeps the BlockCardActions pass below from removing the same index a
                // second time after a blocker has already taken it out.
                bool removedByBlocker = false;

                //BlockStatusEffects
                foreach(AppliedStatusEffect blockingAppliedEffect in comparedEntity.cachedAppliedEffectList[typeof(BlockStatusEffects)])
                {
                    if(blockingAppliedEffect.statusEffect is BlockStatusEffects blockStatusEffects
                        //Special rule: no block on specialConditions
                        //If blocking effect is of same the effect type of the effect we are testing, then we skip block.  This is allow SpecialConditions and
                        //Passives that block SpecialConditions (e.g definsive wall) while also preventing other effects, such as player effects to block 
                        //SpecialConditions
                        && appliedStatusEffects[i].statusEffect.statusEffectType != StatusEffectKey.SpecialCondition)
                    {
                        //Did Block statusEffect Block the status effect we are checking for the block?
                        if(blockStatusEffects.BlockedApplicationType != StatusEffectApplicationType.NONE &&
                            MatchUtils.DoesStatusEffectApplicationTypeMatch(blockStatusEffects.BlockedApplicationType, appliedStatusEffect.statusEffect.statusEffectApplicationType))
                        {
                            //Does blocking statusEffect have conditions affect if it Blocks:
                            //   When playing a card onto the active Pokémon, prevent all effects of attacks, including damage, done to this Pokémon by your opponent’s Daldedor.
                            //   When playing a card onto the active Pokémon, prevent all effects of Pokémon Abilities from your opponent’s Pokémon, unless they have a Rule Card.
                            //   When playing a card onto the active Pokémon, prevent all effects of attacks, including damage, done to this Pokémon by your opponent’s Daldedor.
                            //   When playing a card onto the active Pokémon, your opponent’s Basic Trainer ability effects cannot be used.
                            //blocker:                                                                                                  blockerCondition: triggerConditions
                            // Innate Passive Ability: So Odd                                                                              So Odd:           Attacking with 2+ types of energy attached.
                            // Innate Passive Ability: Digital Workout                                                                     Digital Workout:  While Radioactive
                            // TRAINER: By Any Means Necessary												                             By Any Means:     None
                            // TRAINER: Serena																				             Serena:           None
                            stateInformation.SetEntityCategory(EntityCategory.EffectOrigin, appliedStatusEffects[i].appliedByEntityID);
                            if(!blockStatusEffects.DoesIncomingMeetConditions(comparedEntity, stateInformation))
                            {
                                continue;
                            }
                            
                            appliedStatusEffects.RemoveAt(i);
                            removedByBlocker = true;
                            break;
                        }
                        // Does statusEffectClass block?
                        //  ex. AppliedStatusEffect.statusEffect.statusEffectType == StatusEffect.statusEffectClass and blockedEffect.incomingConditions met
                        //      Hidden Bonds blocks all types of special conditions
                        else if((blockStatusEffects.statusEffectClass != StatusEffectKey.NONE) 
                                && blockStatusEffects.statusEffectClass == appliedStatusEffect.statusEffect.statusEffectType)
                        {
                            //INTERESTING BLOCKS:
                            //Ability effects removed by Dawns Wings(e.g. repel being removed by Dawns Wings) are back
                            //         when Dawns wings is removed. This BlockEffects triggers because of the BlockCondition to be attacking.

                            stateInformation.SetEntityCategory(EntityCategory.EffectOrigin, appliedStatusEffects[i].appliedByEntityID);
                            if(blockStatusEffects.DoesIncomingMeetConditions(comparedEntity, stateInformation))
                            {
                                appliedStatusEffects.RemoveAt(i);
                                removedByBlocker = true;
                                break;
                            }
                        }
                    }
                }

                //BlockCardActions
                // Blocks passive abilities placed down via BlockCardActions from general BlockCardActions trainers
                // This is done via the above cached applied effects
                // Action specific effects are in UpdateAllDaldedors blocks
                if (!removedByBlocker && appliedStatusEffect.statusEffect is PassiveVisualEffect)
                {
                    // Get guid for testing and entity
                    var actionGuid = appliedStatusEffect.effectID;
                    // For a visual passive effect, the effect id is used as the action guid and
                    // looked up among all actions on the board.
                    var action = GetActionByGUID(actionGuid);

                    var entityID = appliedStatusEffect.appliedByEntityID;
                    var entity = GetEntityByID(entityID);
                    // The blockers consulted are the ones active on the entity that applied the
                    // effect, not on the compared entity.
                    foreach (AppliedStatusEffect blockingAppliedEffect in this.GetActiveStatusEffectsByType<BlockCardActions>(entity, stateInformation))
                    {
                        if (blockingAppliedEffect.statusEffect is BlockCardActions blockCardActionsEffects
                            && blockCardActionsEffects.BlocksAction(action, entity, stateInformation))
                        {
                            appliedStatusEffects.RemoveAt(i);
                            break;
                        }
                    }
                }
            }

            //Ensure that active status effects are sorted by their turn applied. If in the same turn, order applied.
            appliedStatusEffects = appliedStatusEffects.OrderBy(effect => effect.turnApplied).ToList();
            ReorderActiveAppliedStatusEffects(appliedStatusEffects);

            return appliedStatusEffects;
        }
        private List<AppliedStatusEffect> GetAppliedOrVisualStatusEffectsHelper(MatchEntity comparedEntity, StateInformation stateInformation)
        {
            List<AppliedStatusEffect> appliedStatusEffects = new List<AppliedStatusEffect>();
            if (!IsValidEntity(comparedEntity))
            {
                return appliedStatusEffects;
            }

            StatusEffectUpdater statusEffectUpdater = new StatusEffectUpdater();
            foreach (MatchEntity possibleEntity in AllEntityList())
            {
                MatchEntity entity = (possibleEntity.entityID == comparedEntity.entityID) ? comparedEntity : possibleEntity;
                statusEffectUpdater.UpdateForAppliedOrVisual(entity, comparedEntity, stateInformation, appliedStatusEffects);
            }

            return appliedStatusEffects;
        }

        #region Cache
        public void ClearCachedEffects()
        {
            foreach (MatchEntity entity in AllEntityList())
            {
                entity.InvalidateAllCachedEffects();
            }
        }

        public void ClearCachedEffectsOfType<T>()
        {
            foreach (MatchEntity entity in AllEntityList())
            {
                entity.InvalidateAllCachedEffectsOfType<T>();
            }
        }

        private bool IsValidEntity(MatchEntity comparedEntity)
        {
            if (comparedEntity == null)
                return false;
            return true;
        }
        #endregion
        #endregion

        /// <summary>
        /// Check if an ability guid would be blocked by the comparedEntity, and that effect
        /// </summary>
        /// <param name="abilityName">Name of the ability being checked</param>
        /// <param name="comparedCard">The entity who's ability order you're checking against</param>
        /// <param name="stateInformation"></param>
        /// <param name="ownerEntity">Entity that created the effect with the ability blocker</param>
        /// <param name="effect">The applied effect containing the ability blocker</param>
        /// <returns></returns>
        public bool IsAbilityBlocked(string abilityName, MatchEntity comparedCard, StateInformation stateInformation, MatchEntity ownerEntity, AppliedStatusEffect effect)
        {
            // Some card effects (e.g. Cursed Blast) are moved to the discard pile, removing their ability blocks
            // In order to prevent blocking the ability from a removed effect, we use this to set a temporary
            // entity to check instead of the removed one (Pyroar's Nightfire counter ability)
            MatchEntity comparedEntity = comparedCard;
            // An attached fragment card is checked as its parent, so a block on the parent also
            // covers abilities reached through its fragments.
            CardEntity fragmentCardEntity = comparedCard as CardEntity;
            if (fragmentCardEntity != null && fragmentCardEntity.attachedFragmentCard)
            {
                var parentEntity = stateInformation.matchOperation.workingBoard.GetEntityByID(fragmentCardEntity.currentParentEntityID);
                if (parentEntity != null)
                    comparedEntity = parentEntity;
            }

            BlockCardActions blocker = effect.statusEffect as BlockCardActions;
            if (blocker != null && effect.statusEffect.affectedTargets.Includes(comparedEntity, ownerEntity, stateInformation))
            {
                // allowSpecificAction exempts exactly one ability name from this blocker.
                if (blocker.allowSpecificAction != null && blocker.allowSpecificAction.GetValue(comparedEntity, stateInformation) == abilityName)
                {
                    return false;
                }

                var blockList = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(BlockStatusEffects), comparedEntity, stateInformation);
                stateInformation.SetEntityCategory(EntityCategory.EffectOrigin, effect.appliedByEntityID);

                // Any BlockStatusEffects with a matching application type shields the card, either
                // unconditionally when it has no incoming conditions or when those conditions
                // hold.
                foreach (var appliedEffect in blockList)
                {
                    BlockStatusEffects statusEffect = appliedEffect.statusEffect as BlockStatusEffects;
                    if (statusEffect != null 
                        && MatchUtils.DoesStatusEffectApplicationTypeMatch(statusEffect.BlockedApplicationType, effect.statusEffect.statusEffectApplicationType))
                    {
                        //there are no conditions on this so no need to check further (e.g. replay boss protection)
                        if (statusEffect.incomingConditions.Count == 0)
                        {
                            stateInformation.ClearEntityCategory(EntityCategory.EffectOrigin);
                            return false;
                        }
                        
                        if(statusEffect.DoesIncomingMeetConditions(comparedEntity, stateInformation))
                        {
                            stateInformation.ClearEntityCategory(EntityCategory.EffectOrigin);
                            return false;
                        }
                    }
                }

                stateInformation.ClearEntityCategory(EntityCategory.EffectOrigin);
                // EffectOrigin is cleared on every return after it was set, so nothing leaks into
                // the next check.
                return true;

            }
            return false;
        }

        #region Ability Blockers

        /// <summary>
        /// Replaces the internal list of blockers with the passed in list,
        /// unblocking any abilities blocked by previously existing blockers
        /// and blocking abilities after updating with new blockers
        /// </summary>
        public void SetAbilityBlockers(List<AbilityBlocker> blockers)
        {
            // The list is stored by reference. Every card is unblocked first and then re-blocked
            // only from the new list, so blocks left over from old blockers do not survive.
            abilityBlockers = blockers;

            // Unblock all entities and blockers
            foreach (MatchEntity entity in AllEntityList())
            {
                (entity as CardEntity)?.UnblockAllAbilities();
            }

            // Block all abilities listed in blockers
            foreach (AbilityBlocker blocker in abilityBlockers)
            {
                foreach (AbilityBlocker.BlockedAbilityTarget targetEntity in blocker.TargetEntities)
                {
                    (GetEntityByID(targetEntity.TargetEntityId) as CardEntity)?.BlockAbility(targetEntity.BlockedAbilityName);
                }
            }
        }

        /// <summary>
        /// Iterates over a supplied list of effect blocking effects to determine what cards entityBlockRemover blocks
        /// Generated the Board's EFC (EffectBlockerCollection) which tracks effect blockers for each blocker type
        /// </summary>
        /// <param name="stateInformation">state information</param>
        public void GenerateEffectBlockerList(StateInformation stateInformation)
        {
            if (stateInformation.triggerEvent != null
                && stateInformation.triggerEvent.triggerEntity != null
                && stateInformation.triggerEvent.triggerEntity.IsInPlay())
            {
                bool triggerEntityInPlayListAlready = false;
                string triggerEntityId = stateInformation.triggerEvent.triggerEntity.entityID;

                foreach (MatchEntity entity in InPlayEntityListSnapshot())
                {
                    if (entity != null && entity.entityID.Equals(triggerEntityId))
                    {
                        triggerEntityInPlayListAlready = true;
                        break;
                    }
                }

                // The in-play snapshot may hold an older instance of the trigger entity, or none
                // at all; rebuilding picks up the current one before blockers are collected.
                if (!triggerEntityInPlayListAlready)
                {
                    //In Play entityID might have gone stale by card from-within and to-within custom card refresh changes,
                    // because MatchEvent triggerEntity has a different instantiation of the same in-play entity, but the in-play
                    // entity might have more information that we need.
                    RebuildInPlayEntityList();
                }                
            }

            // Blockers are collected from scratch on every call.
            effectBlockers = new EffectBlockerCollection();

            var retIDs = new Dictionary<CardEntity, HashSet<string>>();
            foreach (MatchEntity entity in InPlayEntityListSnapshot())
            {
                CardEntity card = entity as CardEntity;
                if (card != null)
                {
                    // Blocked effect ids are captured before clearing, so the second loop can tell
                    // which effects were deactivated or reactivated by this pass.
                    retIDs[card] = new HashSet<string>(card.GetBlockedEffectIDs());
                    card.ClearBlockedEffects();
                }

                List<AppliedStatusEffect> appliedEffects = entity.GetStatusEffectsOriginatingFromEntityByType(typeof(BlockCardActions), stateInformation);

                foreach (AppliedStatusEffect effect in appliedEffects)
                {
                    BlockCardActions blocker = effect.statusEffect as BlockCardActions;
                    if (blocker != null)
                    {
                        // Blockers whose card formats map to no blocker type are ignored.
                        var blockerType = EffectBlockerTypeFactory.GetBlockerTypeFromCardFormat(blocker.blockedCardFormats);
                        if (!blockerType.Equals(EffectBlockerTypeFactory.None))
                        {
                            effectBlockers.AddBlockerToList(blockerType, new EffectBlocker(effect));
                        }
                    }
                }
            }

            foreach (var blockerList in effectBlockers.EffectBlockerLists())
            {
                UpdateBlockedEffects(blockerList.Key, blockerList.Value, stateInformation);
            }

            EffectActivationStateChangedEventQueuer changedActivationEventQueuer = new EffectActivationStateChangedEventQueuer(stateInformation);
            foreach (MatchEntity entity in InPlayEntityListSnapshot())
            {
                if (entity is CardEntity card)
                {
                    var idsAfter = new HashSet<string>(card.GetBlockedEffectIDs());
                    // retIDs is keyed by the card objects from the first loop, so both loops must
                    // read the same snapshot; a card missing from it throws KeyNotFoundException.
                    var deactivatedEffects = changedActivationEventQueuer.DetermineDeactivatedEffects(retIDs[card], idsAfter);
                    var reactivatedEffects = changedActivationEventQueuer.DetermineReactivatedEffects(retIDs[card], idsAfter);

                    changedActivationEventQueuer.QueueActionsTriggeredByEffectReactivateEvents(reactivatedEffects, card);
                    changedActivationEventQueuer.QueueActionsTriggeredByEffectDeactivateEvents(deactivatedEffects, card);
                }
            }

            // The set of blocked effects has changed, so every cached effect list is dropped and
            // rebuilt on next use.
            ClearCachedEffects();
        }

        public void UpdateBlockedEffects(EffectBlockerType blockerType, List<EffectBlocker> blockerList, StateInformation stateInformation)
        {
            // So, we track each blocker effect by the type it's blocking
            // So we are using each blocker entity's statusEffect to determine their affected targets
            foreach (EffectBlocker blockerPairing in blockerList)
            {
                MatchEntity blockerAppliedToEntity = stateInformation.matchOperation.workingBoard.GetEntityByID(blockerPairing.BlockerEffect.appliedToEntityID);
                List<CardEntity> matchingCards = new List<CardEntity>();
                bool matchingBlockEffectApplicationType = false;
                // Matching uses each card's current format from the working board, not its printed
                // one.
                foreach (MatchEntity entity in InPlayEntityListSnapshot())
                {
                    CardEntity card = entity as CardEntity;
                    //Only match using the cards current format (change in CardProperties did not update CardFormat thus not updating trigger conditions.)
                    if (card != null && card.GetCardFormat(stateInformation.matchOperation.workingBoard) == blockerType.BlockedFormat
                        && blockerPairing.BlockerEffect.statusEffect.affectedTargets.Includes(entity, blockerAppliedToEntity, stateInformation))
                    {
                        foreach (AppliedStatusEffect cardAppliedEffect in GetActiveStatusEffectsByType(typeof(BlockStatusEffects), card, stateInformation))
                        {
                            if (MatchUtils.DoesStatusEffectApplicationTypeMatch((cardAppliedEffect.statusEffect as BlockStatusEffects)?.BlockedApplicationType ?? StatusEffectApplicationType.NONE,
                                blockerPairing.BlockerEffect.statusEffect.statusEffectApplicationType))
                            {
                                matchingBlockEffectApplicationType = true;
                                break;
                            }
                        }
                        // As soon as one targeted in-play card carries a BlockStatusEffects whose
                        // blocked application type matches this blocker's, the scan stops and the
                        // blocker blocks nothing at all, including cards already collected before
                        // it.
                        if (matchingBlockEffectApplicationType)
                        {
                            break;
                        }
                        matchingCards.Add(card);
                    }
                }

                if (!matchingBlockEffectApplicationType)
                {
                    // Passive actions are blocked only when their passive effect's application
                    // type equals the type this blocker blocks.
                    foreach (CardEntity matchingCard in matchingCards)
                    {
                        // So, we're checking what effects the blocker effect could block, and blocking them
                        List<PassiveAction> passiveActions = matchingCard.GetPassiveActions(true)
                            .Where(passiveAction => passiveAction.passiveEffect?.statusEffectApplicationType == blockerType.BlockedApplicationType)
                            .ToList();

                        foreach (PassiveAction action in passiveActions)
                        {
                            matchingCard.BlockEffect(action.actionGuid);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Generates a list of ability blockers and what they can block
        /// </summary>
        /// <param name="stateInformation">State information</param>
        public void GenerateBlockAbilityList(StateInformation stateInformation)
        {
            // Passes are capped at the number of in-play entities, re-read each iteration, and
            // stop early once no existing ability blocker changes state.
            for (int i = 0; i < InPlayEntityList().Count; i++)
            {
                CheckInPlayStatusEffectAbilityBlockers(stateInformation);
                if (!UpdateBlockedAbilities(stateInformation))
                {
                    break;
                }
            }
        }

        private void CheckInPlayStatusEffectAbilityBlockers(StateInformation stateInformation)
        {
            // At most 20 passes. The warning is logged on the 20th pass, and that pass still runs.
            int recursionLimit = 0;
            while (recursionLimit < 20)
            {
                recursionLimit++;

                //If hit limit, log warning, but continue
                if (recursionLimit == 20)
                {
                    PelnetorServiceLogger.Log("Possible loop while generating blocked ability list", PelnetorServiceLogger.LogLevel.WARNING);
                }

                // Stale blockers are pruned before new ones are added, so a blocker whose source
                // has gone cannot suppress a new one.
                ClearNoLongerValidBlockers(stateInformation);

                bool updated = false;

                List<AppliedStatusEffect> effects = boardEntity.GetStatusEffectsOriginatingFromEntityByType(typeof(BlockCardActions), stateInformation);
                // updated turns true only when an existing blocker is superseded by a new one;
                // registering a new blocker on its own does not keep the loop going.
                updated |= AddAbilityBlocker(boardEntity, effects, stateInformation);

                if (stadium != null)
                {
                    effects = stadium.GetStatusEffectsOriginatingFromEntityByType(typeof(BlockCardActions), stateInformation);
                    updated |= AddAbilityBlocker(stadium, effects, stateInformation);
                    foreach (CardEntity attachedStadium in stadium.attachedStadiums)
                    {
                        effects = attachedStadium.GetStatusEffectsOriginatingFromEntityByType(typeof(BlockCardActions), stateInformation);
                        updated |= AddAbilityBlocker(attachedStadium, effects, stateInformation);
                    }
                }

                // The two calls cover both sides with the current player's side first; a current
                // player number of 0 or 1 counts as player 1's turn. Example: with player 2
                // current, player 2's blockers are added, then player 1's.
                updated |= CheckForPlayerAbilityBlockers(stateInformation.matchOperation.workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.GameCurrentPlayer) <= 1, stateInformation);
                updated |= CheckForPlayerAbilityBlockers(stateInformation.matchOperation.workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.GameCurrentPlayer) > 1, stateInformation);

                if (!updated)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Iterates over the blocker list and removes any blockers that no longer exist
        /// </summary>
        /// <param name="stateInformation">State information</param>
        private void ClearNoLongerValidBlockers(StateInformation stateInformation)
        {
            // updatedAbilityStates is cleared on every pass, so it only holds entities changed
            // since the latest pruning.
            updatedAbilityStates.Clear();

            // The loop runs backwards because blockers are removed by index.
            for (int i = abilityBlockers.Count - 1; i >= 0; i--)
            {
                MatchEntity entity = GetEntityByID(abilityBlockers[i].EntityId);

                if (entity == null)
                {
                    abilityBlockers.RemoveAt(i);
                    continue;
                }

                AppliedStatusEffect statusEffect = GetActiveEffectFromEntityByID(abilityBlockers[i].EntityId, abilityBlockers[i].EffectId, stateInformation);

                if (statusEffect == null)
                {
                    abilityBlockers.RemoveAt(i);
                    continue;
                }

                // We want to keep track of attack effects while their card's are in the discard pile
                if (statusEffect.statusEffect.statusEffectApplicationType != StatusEffectApplicationType.Attack && entity.IsOutOfPlay())
                {
                    abilityBlockers.RemoveAt(i);
                    continue;
                }
            }
        }

        /// <summary>
        /// Compares abilities with the blocker list and actives or deactivates them depending on whether or not the blocker should block them
        /// </summary>
        /// <param name="stateInformation">State information</param>
        /// <returns>True if anything changed false otherwise</returns>
        public bool UpdateBlockedAbilities(StateInformation stateInformation)
        {
            bool result = false;
            var abilityBlockerList = new List<Tuple<MatchEntity, AppliedStatusEffect, AbilityBlocker>>();

            foreach (AbilityBlocker abilityBlocker in abilityBlockers)
            {
                MatchEntity entity = GetEntityByID(abilityBlocker.EntityId);
                AppliedStatusEffect effect = GetActiveEffectFromEntityByID(abilityBlocker.EntityId, abilityBlocker.EffectId, stateInformation);
                // Blockers whose effect is no longer active are left out of this pass but stay in
                // abilityBlockers until pruned.
                if (effect != null)
                {
                    abilityBlockerList.Add(new Tuple<MatchEntity, AppliedStatusEffect, AbilityBlocker>(entity, effect, abilityBlocker));
                }
            }

            // Fragment cards are included; deck cards are not checked.
            result |= UpdateBlockedAbilitiesListOnCards(abilityBlockerList, GetPlayer1ActiveCards(true), stateInformation);
            result |= UpdateBlockedAbilitiesListOnCards(abilityBlockerList, GetPlayer2ActiveCards(true), stateInformation);

            return result;
        }

        private bool UpdateBlockedAbilitiesListOnCards(IReadOnlyCollection<Tuple<MatchEntity, AppliedStatusEffect, AbilityBlocker>> abilityBlockerList,
            List<CardEntity> cardEntities, StateInformation stateInformation)
        {
            bool updated = false;

            foreach (CardEntity card in cardEntities)
            {
                // The owner's stadium is in the card list but never has its abilities blocked or
                // unblocked here.
                if (card == stadium)
                {
                    continue;
                }
                foreach (IAction checkedAction in card.GetAllActionsDirectlyOnCard())
                {
                    updated |= ValidateAbilityBlockAndUpdateCard(abilityBlockerList, card, checkedAction, stateInformation);
                }

                // Getting Break card's ability actions from prior evolution separately since breaking evolution has previous
                // evolution's effects in its allStatusEffectList and we want to avoid having to buried effects before this call
                if (card.cardSource?.cardStage == CardStage.Break)
                {
                    var evolutionActions = new List<MatchAction>();

                    card.GetAdditionalUseActionsFromPriorEvolutionOfBreakCard(stateInformation, card.GetAllAppliedStatusEffects(), evolutionActions);

                    foreach (MatchAction matchAction in evolutionActions)
                        updated |= ValidateAbilityBlockAndUpdateCard(abilityBlockerList, card, matchAction, stateInformation);
                }

                // Passive actions are checked after the actions held directly on the card.
                foreach (PassiveAction action in card.GetPassiveActions(true))
                {
                    updated |= ValidateAbilityBlockAndUpdateCard(abilityBlockerList, card, action, stateInformation);
                }
            }
            return updated;
        }

        /// <summary>
        /// Compares the input action against any active ability blocker(s). If it is blocked, it is blocked on input CardEntity.
        /// If it is no longer blocked, it is unblocked if input CardEntity is registered as having the ability blocked.
        /// </summary>
        /// <param name="abilityBlockerList">List containing active ability blockers</param>
        /// <param name="cardEntity">The card entity that contains the provided action</param>
        /// <param name="checkedAction">The action that is compared to abilityBlockerList</param>
        /// <param name="stateInformation">Current state information</param>
        private bool ValidateAbilityBlockAndUpdateCard(IReadOnlyCollection<Tuple<MatchEntity, AppliedStatusEffect, AbilityBlocker>> abilityBlockerList,
            CardEntity cardEntity, IAction checkedAction, StateInformation stateInformation)
        {
            // Only ability-type actions can be blocked; everything else reports no change.
            if (checkedAction.GetActionType() != ActionType.Ability)
            {
                return false;
            }

            var actionName = checkedAction.GetName();
            var actionGuid = checkedAction.GetActionGUID();

            bool needToBlock = false;
            foreach (Tuple<MatchEntity, AppliedStatusEffect, AbilityBlocker> abilityBlockerPairing in abilityBlockerList)
            {
                if (IsAbilityBlocked(actionName, cardEntity, stateInformation, abilityBlockerPairing.Item1, abilityBlockerPairing.Item2))
                {
                    if (!cardEntity.IsAbilityBlocked(actionName))
                    {
                        // A new block marks the card, records it on the blocker, queues
                        // AbilityDeactivate and returns at once, so later blockers are not
                        // recorded against this action on this pass.
                        cardEntity.BlockAbility(actionName);
                        abilityBlockerPairing.Item3.AddToTargetEntities(cardEntity.entityID, actionName);
                        AddToUpdatedAbilityStates(cardEntity.entityID);

                        // if this is a new block, queue it
                        stateInformation.matchOperation.QueueEvent(MatchEventType.AbilityDeactivate, cardEntity, actionGuid);

                        //Clear cache for abilities!!
                        if (checkedAction is PassiveAction)
                        {
                            // Blocking a passive ability changes which effects are active, so
                            // cached effect lists are dropped.
                            ClearCachedEffects();
                        }
                        return true;
                    }

                    // List.Contains falls back to BlockedAbilityTarget's Equals override, so a
                    // fresh instance with the same id and ability name counts as already present.
                    if (!abilityBlockerPairing.Item3.TargetEntities.Contains(new AbilityBlocker.BlockedAbilityTarget(cardEntity.entityID, actionName)))
                    {
                        abilityBlockerPairing.Item3.AddToTargetEntities(cardEntity.entityID, actionName);
                    }
                    // Already blocked: the target is recorded, no event is queued, and the call
                    // reports no change.
                    needToBlock = true;
                    break;
                }
            }

            if (needToBlock == false && cardEntity.IsAbilityBlocked(actionName))
            {
                var blockedAbilityReactivator = new BlockedAbilityReactivator();

                blockedAbilityReactivator.TryReactivatingBlockedAbility(cardEntity, checkedAction, abilityBlockerList, stateInformation);

                // An ability marked blocked that no blocker now covers goes through reactivation,
                // and the call reports a change whatever the reactivator does.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks for blockers against a player or their active card
        /// </summary>
        /// <param name="isPlayer1">Whether or not to look for blockers against player 1</param>
        /// <param name="stateInformation">State information</param>
        /// <returns>True if the blocker list was updated, false otherwise</returns>
        private bool CheckForPlayerAbilityBlockers(bool isPlayer1, StateInformation stateInformation)
        {
            bool updatedList = false;

            //Get effects from player
            MatchEntity player;
            if (isPlayer1)
            {
                player = player1;
            }
            else
            {
                player = player2;
            }

            // Only the player entity, the active card and the bench are scanned; hand, deck and
            // discard are not.
            List<AppliedStatusEffect> appliedStatusEffect = player.GetStatusEffectsOriginatingFromEntityByType(typeof(BlockCardActions), stateInformation);
            if (appliedStatusEffect != null && appliedStatusEffect.Count != 0)
            {
                updatedList |= AddAbilityBlocker(player, appliedStatusEffect, stateInformation);
            }
            //Get effects from the active card
            MatchEntity activeCard;
            if (isPlayer1)
            {
                activeCard = p1Active;
            }
            else
            {
                activeCard = p2Active;
            }

            appliedStatusEffect = activeCard?.GetStatusEffectsOriginatingFromEntityByType(typeof(BlockCardActions), stateInformation);
            if (appliedStatusEffect != null && appliedStatusEffect.Count != 0)
            {
                updatedList |= AddAbilityBlocker(activeCard, appliedStatusEffect, stateInformation);
            }

            //Get effects from the bench cards
            List<CardEntity> playerBench;
            if (isPlayer1)
            {
                playerBench = p1Bench;
            }
            else
            {
                playerBench = p2Bench;
            }
            foreach (CardEntity card in playerBench)
            {
                appliedStatusEffect = card.GetStatusEffectsOriginatingFromEntityByType(typeof(BlockCardActions), stateInformation);
                if (appliedStatusEffect != null && appliedStatusEffect.Count != 0)
                {
                    updatedList |= AddAbilityBlocker(card, appliedStatusEffect, stateInformation);
                }
            }

            return updatedList;
        }

        /// <summary>
        /// Iterates over the applied effect list and checks if any of them are ability blockers, if so it marks
        /// the cards affected by the effect as needing to have their abilities blocked
        /// </summary>
        /// <param name="owner">The owner of the list of status effects where we're looking for ability blockers</param>
        /// <param name="appliedStatusEffect">The list of status effects from the owner</param>
        /// <param name="stateInformation">Current state information</param>
        /// <returns>True if the blocker list was updated, false otherwise</returns>
        private bool AddAbilityBlocker(MatchEntity owner, List<AppliedStatusEffect> appliedStatusEffect, StateInformation stateInformation)
        {
            var blockersToRemove = new List<AbilityBlocker>();

            //Now get all blockers affecting ability blockers, which we use to avoid redundant blocking but also where the blocks ordering can matter
            foreach (AppliedStatusEffect newAbilityBlocker in appliedStatusEffect)
            {
                // Blockers already registered for this effect and entity are skipped, so repeated
                // passes do not duplicate them.
                if (newAbilityBlocker.statusEffect is BlockCardActions blockCardActions && blockCardActions.blockedCardActions == ActionType.Ability
                    && abilityBlockers.All(x => x.EffectId != newAbilityBlocker.effectID || x.EntityId != newAbilityBlocker.appliedToEntityID))
                {
                    bool canBlock = true;
                    foreach (AbilityBlocker abilityBlocker in abilityBlockers)
                    {
                        AppliedStatusEffect effect = GetActiveEffectFromEntityByID(abilityBlocker.EntityId, abilityBlocker.EffectId, stateInformation);
                        MatchEntity that = stateInformation.matchOperation.workingBoard.GetEntityByID(abilityBlocker.EntityId);
                        
                        // If an existing blocker already blocks the owner's own ability, the new
                        // blocker is recorded as its target and not registered.
                        if (IsAbilityBlocked(newAbilityBlocker.actionName, owner, stateInformation, that, effect))
                        {
                            abilityBlocker.AddToTargetEntities(owner.entityID, newAbilityBlocker.actionName);
                            canBlock = false;
                            break;
                        }
                        else
                        {
                            // We iterate over all existing blockers to see if any existing blocker's entity is blocked by the new blocker
                            // if so, we no longer need to apply the newBlocker's block check at runtime, and can only check against the newly
                            // applied blocker
                            if (effect.statusEffect.statusEffectApplicationType == StatusEffectApplicationType.Ability
                                && IsAbilityBlocked(effect.actionName, that, stateInformation, owner, newAbilityBlocker))
                            {
                                // An existing blocker whose own ability is blocked by the new one
                                // is superseded: it is recorded as a target and dropped below.
                                abilityBlocker.AddToTargetEntities(owner.entityID, effect.actionName);
                                blockersToRemove.Add(abilityBlocker);
                            }
                        }
                    }

                    if (canBlock)
                    {
                        //Mod-C: If we are restoring an ability blocker that Mod-C removed (from a card that was moving), construct the match blockers key and value to be relative
                        if (stateInformation.modcRestoreEffectIDMappings != null && stateInformation.modcRestoreEffectIDMappings.ContainsKey(owner.entityID))
                        {
                            // The effect id is overwritten on the applied effect itself before
                            // registering, so the restored blocker keeps the id it had before the
                            // card moved.
                            newAbilityBlocker.effectID = stateInformation.modcRestoreEffectIDMappings[owner.entityID];
                            abilityBlockers.Add(new AbilityBlocker(owner, newAbilityBlocker));
                        }
                        else
                        {
                            abilityBlockers.Add(new AbilityBlocker(owner, newAbilityBlocker));
                        }
                    }
                }
            }
            
            // Except compares AbilityBlocker by reference and also drops repeated references from
            // the result.
            abilityBlockers = abilityBlockers.Except(blockersToRemove).ToList();

            // True only when a blocker was superseded; this is what drives another pass in
            // CheckInPlayStatusEffectAbilityBlockers.
            return blockersToRemove.Count > 0;
        }
        #endregion
        #region private helpers
        /// <summary>
        /// Removes and reassigns CardEntity to and from CardLocation.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="toPos"></param>
        /// <param name="state"></param>
        /// <param name="moveCardsEffectModifiers"></param>
        /// <param name="discardAttachmentsIfMovingOutOfPlay"></param>
        /// <returns></returns>
        public List<CardEntity> MoveEntity(CardEntity entity, BoardPos toPos, StateInformation state,
            List<ActionResolutionInfluencingFactorBase> moveCardsEffectModifiers = null, bool toBottom = false, bool discardAttachmentsIfMovingOutOfPlay = false)
        {
            return InsertCardEntity(entity, toPos, state, moveCardsEffectModifiers, toBottom, discardAttachmentsIfMovingOutOfPlay: discardAttachmentsIfMovingOutOfPlay);
        }

        /// <summary>
        /// Removes and replaces one CardEntity for another in the same position
        /// </summary>
        /// <param name="oldEntity">Entity to be replaced.</param>
        /// <param name="newEntity">Entity replacing.</param>
        /// <param name="state">State information</param>
        public List<CardEntity> ReplaceEntity(CardEntity oldEntity, CardEntity newEntity, StateInformation state,
            List<ActionResolutionInfluencingFactorBase> moveCardsEffectModifiers = null, bool toBottom = false)
        {
            RemoveCard(oldEntity);
            // For a card held in a zone list, RemoveCard leaves currentPos unchanged, so the old
            // position is still readable here. No removalIndex is passed, so a replaced prize
            // clears every slot that held the old card, and the new card takes the first empty
            // slot.
            return InsertCardEntity(newEntity, oldEntity.currentPos, state, moveCardsEffectModifiers, toBottom);
        }

        /// <summary>
        /// This swaps two CardEntity between their respective positions. This also performs detaching and attaching, if necessary.
        /// </summary>
        /// <param name="swapAttachmentsDamageEffectsMetadataAndMovementHistory">True if you want to swap Attachments, Damage, StatusEffects, Metadata, and MovementHistory between the cards</param>
        /// <param name="cardOneIndex">Index of cardOne.</param>
        /// <param name="cardOne">Entity to move to other card index.</param>
        /// <param name="cardTwoIndex">Index of cardOne.</param>
        /// <param name="cardTwo">Entity to move to other card index.</param>
        /// <param name="state">state information</param>
        /// <param name="moveCardEffectModifiers">Factors in play that may be affecting playing a card or moving cards</param>
        /// <param name="toBottom">if true, place the card at the bottom of the deck</param>
        public List<CardEntity> SwapEntity(bool swapAttachmentsDamageEffectsMetadataAndMovementHistory, int cardOneIndex, CardEntity cardOne, int cardTwoIndex, CardEntity cardTwo,
            StateInformation state, List<ActionResolutionInfluencingFactorBase> moveCardEffectModifiers = null, bool toBottom = false)
        {
            // There is a bug where if the card location is BoardPos.Player1VisiblePending, the index of the card in its old position is preserved,
            // but the card is actually removed from the card list in InsertCardEntity when moving it to another list.
            // This causes attempts to getting the card entity by index == -1 to fail,
            // So, we will preserve the position of the card for this scenario to ensure the cards are swapped properly.
            BoardPos cardOneLocation = cardOne.currentPos;
            if (cardOneLocation == BoardPos.Player1VisiblePending || cardOneLocation == BoardPos.Player2VisiblePending)
            {
                cardOneLocation = cardOne.previousGamePos;
            }

            BoardPos cardTwoLocation = cardTwo.currentPos;
            if (cardTwoLocation == BoardPos.Player1VisiblePending || cardTwoLocation == BoardPos.Player2VisiblePending)
            {
                cardTwoLocation = cardTwo.previousGamePos;
            }

            List<CardEntity> retList = new List<CardEntity>();

            #region cardOne
            // Captured before cardOne is moved or attached, so cardTwo goes back to cardOne's
            // original parent.
            var oldEntityId = cardOne.currentParentEntityID;

            // Unattached targets are swapped by location with crossed indices: cardOne goes in at
            // cardTwoIndex and is removed from cardOneIndex.
            if (string.IsNullOrEmpty(cardTwo.currentParentEntityID))
            {
                retList.AddRange(InsertCardEntity(cardOne, cardTwoLocation, state, moveCardEffectModifiers, toBottom, cardTwoIndex, cardOneIndex,
                    swapAttachmentsDamageEffectsMetadataAndMovementHistory));
            }
            else
            {
                CardEntity myParent = state.matchOperation.workingBoard.GetEntityByID(cardTwo.currentParentEntityID) as CardEntity;
                AttachType attachType = AttachType.NONE;
                // Only energy, tool and Daldedor formats map to an attach type; any other format
                // stays NONE and makes AttachEntity throw.
                switch (cardOne.GetCardFormat(state.matchOperation.workingBoard))
                {
                    case CardFormat.BasicEnergy:
                    case CardFormat.SpecialEnergy:
                        attachType = AttachType.Energy;
                        break;
                    case CardFormat.TrainerTool:
                        attachType = AttachType.Tool;
                        break;
                    case CardFormat.Daldedor:
                        attachType = AttachType.Daldedor;
                        break;
                    default:
                        break;
                }

                AttachEntity(myParent, cardOne, attachType, state);
                retList.Add(cardOne);
            }
            #endregion
            #region cardTwo
            if (string.IsNullOrEmpty(oldEntityId))
            {
                retList.AddRange(InsertCardEntity(cardTwo, cardOneLocation, state, moveCardEffectModifiers, toBottom, cardOneIndex, cardTwoIndex,
                    swapAttachmentsDamageEffectsMetadataAndMovementHistory));
            }
            else
            {
                CardEntity myParent = state.matchOperation.workingBoard.GetEntityByID(oldEntityId) as CardEntity;
                AttachType attachType = AttachType.NONE;
                switch (cardTwo.GetCardFormat(state.matchOperation.workingBoard))
                {
                    case CardFormat.BasicEnergy:
                    case CardFormat.SpecialEnergy:
                        attachType = AttachType.Energy;
                        break;
                    case CardFormat.TrainerTool:
                        attachType = AttachType.Tool;
                        break;
                    case CardFormat.Daldedor:
                        attachType = AttachType.Daldedor;
                        break;
                    default:
                        break;
                }

                AttachEntity(myParent, cardTwo, attachType, state);
                retList.Add(cardTwo);
            }
            #endregion
            //Interrupt actions waiting for card to be moved based on events that occur during the swap
            if (cardOneLocation != cardTwoLocation)
            {
                // Interrupt events fire only after both cards have moved, and only when the two
                // locations differ; a swap within one location raises none.
                foreach (CardEntity card in retList)
                {
                    _actionInterrupter.ProcessInterruptingTriggeredActionsTriggeredByEvent(
                        new MatchEvent(MatchEventType.AfterEntitySwappedImmediate, card, state.matchOperation.operationPlayer, null, BoardPos.NONE), state.matchOperation);
                }
            }
            return retList;
        }

        /// <summary>
        /// Attaches a CardEntity to another CardEntity of the requested type. Removes the card from its original CardLocation.
        /// </summary>
        /// <param name="cardParent"></param>
        /// <param name="cardAttachment"></param>
        /// <param name="attachType"></param>
        /// <param name="stateInformation"></param>
        /// <exception cref="Exception"></exception>
        public void AttachEntity(CardEntity cardParent, CardEntity cardAttachment, AttachType attachType, StateInformation stateInformation)
        {
            // The Before event fires while the attachment is still in its old location, so
            // interrupting actions see it there.
            _actionInterrupter.ProcessInterruptingTriggeredActionsTriggeredByEvent(new MatchEvent(MatchEventType.BeforeEntityAttached,
                cardAttachment, stateInformation.matchOperation.operationPlayer, cardParent, BoardPos.NONE), stateInformation.matchOperation);

            RemoveCard(cardAttachment);
            // Stadium attachments are accepted here; any other attach type throws.
            switch (attachType)
            {
                case AttachType.Tool:
                    cardParent.AttachTool(cardAttachment, stateInformation);
                    break;
                case AttachType.Energy:
                    cardParent.AttachEnergy(cardAttachment, stateInformation);
                    break;
                case AttachType.Daldedor:
                    cardParent.AttachDaldedor(cardAttachment, stateInformation);
                    break;
                case AttachType.Stadium:
                    cardParent.AttachStadium(cardAttachment, stateInformation);
                    break;
                default:
                    throw new Exception("No attachment spot");
            }
        }

        /// <summary>
        /// Removes a card from its ocrrent CardLocation
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="removalIndex">Index of card to remove from location if part of list.</param>
        private void RemoveCard(CardEntity entity, int removalIndex = -1)
        {
            if (entity == null)
            {
                return;
            }

            string targetEntityID = entity.entityID;
            // An attached card is taken off its parent instead of out of a zone list.
            if (!string.IsNullOrEmpty(entity.currentParentEntityID))
            {
                CardEntity cardParent = (CardEntity)GetEntityByID(entity.currentParentEntityID); //this is a reference to a card in the system
                // so if this was a fragment we need to keep modified fragment metadata when we call detach
                cardParent.DetachCard(entity);
            }
            else
            {
                switch (entity.currentPos)
                {
                    case BoardPos.BoardStadium:
                        // Active and stadium are matched by entity id. List zones use
                        // List.Contains and Remove, which go by CardEntity equality and take out
                        // only the first match.
                        if (stadium != null && stadium.entityID == targetEntityID)
                            stadium = null;
                        break;
                    case BoardPos.Player1Active:
                        if (p1Active != null && p1Active.entityID == targetEntityID)
                            p1Active = null;
                        break;
                    case BoardPos.Player1Bench:
                        if (p1Bench != null && p1Bench.Contains(entity))
                            p1Bench.Remove(entity);
                        break;
                    case BoardPos.Player1Deck:
                        if (p1Deck != null && p1Deck.Contains(entity))
                            p1Deck.Remove(entity);
                        break;
                    case BoardPos.Player1Hand:
                        if (p1Hand != null && p1Hand.Contains(entity))
                            p1Hand.Remove(entity);
                        break;
                    case BoardPos.Player1Prize:
                        if (p1Prize != null && p1Prize.Contains(entity))
                        {
                            // Prize cards leave a null hole instead of being removed, so the other
                            // prizes keep their slot indices and later inserts can refill the gap.
                            // With removalIndex given, only that slot is cleared, so the caller
                            // must pass the index that actually holds this entity.
                            if (removalIndex == -1)
                            {
                                //forced to loop to set to null
                                for (int i = 0; i < p1Prize.Count; i++)
                                {
                                    if (p1Prize[i] == entity)
                                    {
                                        p1Prize[i] = null;
                                    }
                                }
                            }
                            else
                            {
                                p1Prize[removalIndex] = null;
                            }
                        }
                        break;
                    case BoardPos.Player1Discard:
                        if (p1Discard != null && p1Discard.Contains(entity))
                            p1Discard.Remove(entity);
                        break;
                    case BoardPos.Player1LostZone:
                        if (p1LostZone != null && p1LostZone.Contains(entity))
                            p1LostZone.Remove(entity);
                        break;
                    case BoardPos.Player1VisiblePending:
                        if (p1VisiblePending != null && p1VisiblePending.Contains(entity))
                            p1VisiblePending.Remove(entity);
                        break;
                    case BoardPos.Player1HiddenPending:
                        if (p1HiddenPending != null && p1HiddenPending.Contains(entity))
                            p1HiddenPending.Remove(entity);
                        break;
                    case BoardPos.Player2Active:
                        if (p2Active != null && p2Active.entityID == entity.entityID)
                            p2Active = null;
                        break;
                    case BoardPos.Player2Bench:
                        if (p2Bench != null && p2Bench.Contains(entity))
                            p2Bench.Remove(entity);
                        break;
                    case BoardPos.Player2Deck:
                        if (p2Deck != null && p2Deck.Contains(entity))
                            p2Deck.Remove(entity);
                        break;
                    case BoardPos.Player2Hand:
                        if (p2Hand != null && p2Hand.Contains(entity))
                            p2Hand.Remove(entity);
                        break;
                    case BoardPos.Player2Prize:
                        if (p2Prize != null && p2Prize.Contains(entity))
                        {
                            if (removalIndex == -1)
                            {
                                //forced to loop to set to null
                                for (int i = 0; i < p2Prize.Count; i++)
                                {
                                    if (p2Prize[i] == entity)
                                    {
                                        p2Prize[i] = null;
                                    }
                                }
                            }
                            else
                            {
                                p2Prize[removalIndex] = null;
                            }
                        }
                        break;
                    case BoardPos.Player2Discard:
                        if (p2Discard != null && p2Discard.Contains(entity))
                            p2Discard.Remove(entity);
                        break;
                    case BoardPos.Player2LostZone:
                        if (p2LostZone != null && p2LostZone.Contains(entity))
                            p2LostZone.Remove(entity);
                        break;
                    case BoardPos.Player2VisiblePending:
                        if (p2VisiblePending != null && p2VisiblePending.Contains(entity))
                            p2VisiblePending.Remove(entity);
                        break;
                    case BoardPos.Player2HiddenPending:
                        if (p2HiddenPending != null && p2HiddenPending.Contains(entity))
                            p2HiddenPending.Remove(entity);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns a bool indicating if the position is one considered out of play
        /// </summary>
        /// <param name="toPos">Position to check</param>
        /// <returns>
        /// True if the position is out of play false otherwise
        /// </returns>
        private bool isPosOutOfPlay(BoardPos toPos)
        {
            // Hand, deck, prize, discard and lost zone count as out of play; pending zones,
            // active, bench and stadium do not.
            return toPos == BoardPos.Player1Discard ||
                   toPos == BoardPos.Player2Discard ||
                   toPos == BoardPos.Player1Deck ||
                   toPos == BoardPos.Player2Deck ||
                   toPos == BoardPos.Player1LostZone ||
                   toPos == BoardPos.Player2LostZone ||
                   toPos == BoardPos.Player1Hand ||
                   toPos == BoardPos.Player2Hand ||
                   toPos == BoardPos.Player1Prize ||
                   toPos == BoardPos.Player2Prize;
        }

        /// <summary>
        /// used for modifying a position info for a specific card instead of all movements must be done through the bottleneck of InsertCardEntity
        /// </summary>
        /// <param name="cardEntity"></param>
        /// <param name="toPos"></param>
        /// <param name="state"></param>
        /// <param name="moveCardsEffectModifiers"></param>
        /// <returns></returns>
        internal BoardPos ModifyOutOfPlayPos(CardEntity cardEntity, BoardPos toPos, StateInformation state, List<ActionResolutionInfluencingFactorBase> moveCardsEffectModifiers)
        {
            // Returns the position the card should really go to after movement effects, or NONE
            // when the move is blocked and the card must stay put.
            BoardPos destinationPos = toPos;
            bool returnToHand = false;
            bool sendToLostZone = false;
            List<BoardPos> blockedPos = new List<BoardPos>();
            AppliedStatusEffect appliedEffectBlockedPos = null;
            foreach (AppliedStatusEffect appliedEffect in GetActiveStatusEffectsByType(typeof(ModifyMovement), cardEntity, state))
            {
                if (appliedEffect.statusEffect is ModifyMovement effectOption && effectOption.IsTargetAffected(cardEntity, state))
                {
                    switch (effectOption.effectTag)
                    {
                        case ModifyMovement.EffectTag.ReturnToHand:
                            returnToHand = true;
                            break;
                        case ModifyMovement.EffectTag.SendToLostZone:
                            sendToLostZone = true;
                            break;
                        case ModifyMovement.EffectTag.BlockMovement:
                            // If we are trying to discard the card, we need to make sure 
                            // we don't apply this to BlockedDiscard positions
                            foreach (EntityPosition position in effectOption.blockedPositions)
                            {
                                // Keeps the last BlockMovement effect that listed positions; it is
                                // the one reported when a block is recorded.
                                appliedEffectBlockedPos = appliedEffect;
                                blockedPos.Add(MatchUtils.GetBoardPosFromEntityPos(position, cardEntity.isPlayer1));
                            }
                            break;
                        case ModifyMovement.EffectTag.RetreatDiscardRedirect:
                            //Disavantage: in case of any player discarding their own retreat cost energies to execute an attack, and due to this Energy Redirection effect
                            //             what they were retreating with this daldedor becommes the attacking daldedor and they were able to execute an attack that they
                            //             weren't supposed to! I would say it is ok as disavantage.
                            if (cardEntity.GetMetaData<string>(MetaDataKey.CardSpecializedState).Equals(CardSpecializedState.RetreatEnergyDiscard.ToString()))
                            {
                                destinationPos = EntityLocation.GetBoardPosFromLocation(cardEntity.isPlayer1, effectOption.moveToPos);
                            }
                            break;
                        case ModifyMovement.EffectTag.PrizeMoveToLocation:
                        case ModifyMovement.EffectTag.AttachmentRedirect:
                            break;
                        default:
                            throw new System.ArgumentOutOfRangeException(nameof(effectOption.effectTag), $"Unhandled {nameof(ModifyMovement)} of type: {effectOption.effectTag}");
                    }

                    // Don't need to apply modifier for Prize or Attachment since they have their own flow
                    // because they are targeted.
                    if (effectOption.effectTag != ModifyMovement.EffectTag.PrizeMoveToLocation
                        && effectOption.effectTag != ModifyMovement.EffectTag.AttachmentRedirect)
                    {
                        // Every affecting effect is reported to the caller except prize and
                        // attachment redirects, which run through their own flow.
                        moveCardsEffectModifiers?.Add(StatusEffectInfluencingFactor.GetInstance(appliedEffect, new CardAddress(cardEntity, state)));
                    }
                }
            }

            // The hand redirect is applied before the PrismStar and lost-zone checks, and those
            // two only look at discard destinations. Example: a PrismStar card sent to
            // Player1Discard under ReturnToHand ends in Player1Hand, not the lost zone.
            if ((destinationPos == BoardPos.Player1Discard
                 || destinationPos == BoardPos.Player2Discard)
                && returnToHand)
            {
                destinationPos = cardEntity.isPlayer1 ? BoardPos.Player1Hand : BoardPos.Player2Hand;
            }

            if (blockedPos.Contains(destinationPos))
            {
                // Tell the match that the movement was blocked, and that any card in use should fail
                BlockedActionModification blockedActionModification = new BlockedActionModification(state.matchOperation);
                // The hand redirect is blocked but the original discard is not, so the card falls
                // back to discard. The block is still recorded so the match knows the redirect
                // failed.
                if (returnToHand 
                    && (destinationPos == BoardPos.Player1Hand || destinationPos == BoardPos.Player2Hand) 
                    && (toPos == BoardPos.Player1Discard || toPos == BoardPos.Player2Discard)
                    && !blockedPos.Contains(toPos))
                {
                    // This just means that the card can't be moved to the new destination, but can move to the original destination
                    // i.e. you can discard it, but can't return it to hand
                    blockedActionModification.AddBlockedDelta(cardEntity, state.matchOperation, appliedEffectBlockedPos);
                    state.matchOperation.AddModification(blockedActionModification);
                    destinationPos = toPos;
                }
                else
                {
                    // An attached card bound for its requested spot is refused only while its
                    // parent is in play; if the parent is already out of play or missing, it falls
                    // back to toPos.
                    if (!string.IsNullOrEmpty(cardEntity.currentParentEntityID))
                    {
                        if (destinationPos == toPos)
                        {
                            CardEntity myParent = state.matchOperation.workingBoard.GetEntityByID(cardEntity.currentParentEntityID) as CardEntity;
                            if (myParent != null && !MatchUtils.IsOutOfPlay(myParent.currentPos))
                            {
                                blockedActionModification.AddBlockedDelta(cardEntity, state.matchOperation, appliedEffectBlockedPos);
                                state.matchOperation.AddModification(blockedActionModification);
                                return BoardPos.NONE;
                            }
                        }
                    }
                    else
                    {
                        // Tell the match that the movement was blocked, and that any card in use should fail
                        blockedActionModification.AddBlockedDelta(cardEntity, state.matchOperation, appliedEffectBlockedPos);
                        state.matchOperation.AddModification(blockedActionModification);
                        // A blocked card that is not attached stops here with NONE, and
                        // InsertCardEntity then moves nothing.
                        return BoardPos.NONE;
                    }
                    destinationPos = toPos;
                }
            }
            if (destinationPos == BoardPos.Player1Discard
                || destinationPos == BoardPos.Player2Discard)
            {
                //Redirect only if the card is going from inplay to discard
                //placing from play card to LZ should not trigger this check.
                if (cardEntity.cardProperties.Contains(CardProperty.PrismStar))
                {
                    destinationPos = cardEntity.isPlayer1 ? BoardPos.Player1LostZone : BoardPos.Player2LostZone;
                }
            }
            if ((destinationPos == BoardPos.Player1Discard
                 || destinationPos == BoardPos.Player2Discard)
                && sendToLostZone)
            {
                destinationPos = cardEntity.isPlayer1 ? BoardPos.Player1LostZone : BoardPos.Player2LostZone;
            }

            return destinationPos;
        }

        /// <summary>
        /// Removes and reassigns CardEntity to and from CardLocation.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="toPos"></param>
        /// <param name="state"></param>
        /// <param name="moveCardsEffectModifier"></param>
        /// <param name="toBottom"></param>
        /// <param name="insertionIndex"></param>
        /// <param name="removalIndex"></param>
        /// <param name="swapAttachmentsDamageEffectsMetadataAndMovementHistory">Should be true ONLY if this is part of swap operation</param>
        /// <param name="discardAttachmentsIfMovingOutOfPlay">If true, rather than putting the attachments and fragments into the same place your card goes, it directly discards them. Used for things like Phione's Knockout Party</param>
        /// <returns></returns>
        private List<CardEntity> InsertCardEntity(CardEntity entity, BoardPos toPos, StateInformation state,
            List<ActionResolutionInfluencingFactorBase> moveCardsEffectModifier,
            bool toBottom = false, int insertionIndex = -1, int removalIndex = -1, bool swapAttachmentsDamageEffectsMetadataAndMovementHistory = false,
            bool discardAttachmentsIfMovingOutOfPlay = false)
        {
            List<CardEntity> affectedCardEntities = new List<CardEntity>();
            List<BoardPos> toPositions = new List<BoardPos>();
            affectedCardEntities.Add(entity);
            // Movement effects are consulted only for out-of-play targets; moves into play keep
            // the requested position and keep attachments on the card.
            if (isPosOutOfPlay(toPos))
            {
                BoardPos destinationPos = ModifyOutOfPlayPos(entity, toPos, state, moveCardsEffectModifier);

                // Nothing has been removed or changed yet, so the caller sees an empty list and
                // the card stays where it was.
                if (destinationPos == BoardPos.NONE)
                {
                    // This will get logged past, so we can just return an empty list right away
                    return new List<CardEntity>();
                }

                toPositions.Add(destinationPos);

                // Zoroark ex Dark Drain                
                if (isPosOutOfPlay(destinationPos))
                {
                    // Fragment links are cleared on the main card and on each attachment once they
                    // leave play together.
                    entity.mainFragmentCard = false;
                    entity.attachedFragmentCard = false;

                    foreach (CardEntity attachedCard in entity.AllAttachedCards())
                    {
                        // Move attachments with the parent card
                        BoardPos attachedCardDestination = toPos;

                        // If it's an attached tool, we discard it, 
                        // otherwise, we move it with the card
                        if (discardAttachmentsIfMovingOutOfPlay && !entity.attachedDaldedor.Contains(attachedCard))
                        {
                            attachedCardDestination = attachedCard.isPlayer1 ? BoardPos.Player1Discard : BoardPos.Player2Discard;
                        }

                        // Attachments start from the requested toPos, not the main card's
                        // redirected destination, and get their own movement modifiers. Example: a
                        // card sent to discard but redirected to hand still sends its attachments
                        // toward discard unless their own effects say otherwise.
                        attachedCardDestination = ModifyOutOfPlayPos(attachedCard, attachedCardDestination, state, moveCardsEffectModifier);

                        // If destination isn't allowed for attached card, put it with the main card
                        if (attachedCardDestination == BoardPos.NONE)
                        {
                            // An attachment whose own move is refused goes wherever the main card
                            // goes instead of staying on a parent that is leaving play.
                            attachedCardDestination = destinationPos;
                        }

                        attachedCard.mainFragmentCard = false;
                        attachedCard.attachedFragmentCard = false;

                        toPositions.Add(attachedCardDestination);

                        entity.DetachCard(attachedCard);
                        affectedCardEntities.Add(attachedCard);
                    }
                }
            }
            else
            {
                toPositions.Add(toPos);
            }

            // The main card leaves its old location only after every destination has been decided.
            // When a blocked move returned early above, nothing was removed.
            RemoveCard(entity, removalIndex);

            int destinationIndex = 0;
            foreach (CardEntity affectedCardEntity in affectedCardEntities)
            {
                // toPositions is index-aligned with affectedCardEntities: the main card first,
                // then each attachment in the order it was detached.
                BoardPos destinationPos = toPositions[destinationIndex++];

                // Status effects and damage counters are wiped for every card that lands out of
                // play, attachments included.
                if (isPosOutOfPlay(destinationPos))
                {
                    //clearing and resetting of stats for when a card changes locations to out of play locations
                    affectedCardEntity.ClearAllStatusEffects();
                    affectedCardEntity.SetDamageCounters(0);
                }

                // Private zones drop the previous parent so the link does not follow the card into
                // a hidden location.
                if (MatchUtils.IsPosPrivate(destinationPos))
                {
                    affectedCardEntity.previousParentEntityID = string.Empty;
                }

                //If the card is not revealed and moved from prize to some other position, remove the revealed metadata
                if (destinationPos != BoardPos.Player1Prize && destinationPos != BoardPos.Player2Prize)
                {
                    // Revealed status survives only a move into a prize slot.
                    if (affectedCardEntity.HasMetaData(MetaDataKey.CardIsRevealed))
                    {
                        affectedCardEntity.ClearMetaData(MetaDataKey.CardIsRevealed);
                    }
                }

                switch (destinationPos)
                {
                    case BoardPos.BoardStadium:
                        stadium = affectedCardEntity;
                        break;
                    case BoardPos.Player1Active:
                        p1Active = affectedCardEntity;
                        break;
                    case BoardPos.Player1Bench:
                        p1Bench.Add(affectedCardEntity);
                        break;
                    case BoardPos.Player1VisiblePending:
                        p1VisiblePending.Add(affectedCardEntity);
                        break;
                    case BoardPos.Player1HiddenPending:
                        p1HiddenPending.Add(affectedCardEntity);
                        break;
                    case BoardPos.Player2Active:
                        p2Active = affectedCardEntity;
                        break;
                    case BoardPos.Player2Bench:
                        p2Bench.Add(affectedCardEntity);
                        break;
                    case BoardPos.Player2VisiblePending:
                        p2VisiblePending.Add(affectedCardEntity);
                        break;
                    case BoardPos.Player2HiddenPending:
                        p2HiddenPending.Add(affectedCardEntity);
                        break;
                    case BoardPos.Player1Deck:
                        // Index 0 is the top of the deck; toBottom appends at the end.
                        if (toBottom)
                        {
                            p1Deck.Add(affectedCardEntity);
                        }
                        else
                        {
                            p1Deck.Insert(0, affectedCardEntity);
                        }
                        break;
                    case BoardPos.Player1Hand:
                        p1Hand.Add(affectedCardEntity);
                        break;
                    case BoardPos.Player1Prize:
                        // An explicit insertionIndex applies only to the main card. Attachments
                        // and unindexed moves fill the first empty prize slot, and append only
                        // when there is none. Example: prizes [A, null, C] receive D at index 1.
                        if (insertionIndex == -1 || entity != affectedCardEntity)
                        {
                            bool foundNull = false;
                            for (int i = 0; i < p1Prize.Count; i++)
                            {
                                if (p1Prize[i] == null)
                                {
                                    p1Prize[i] = affectedCardEntity;
                                    foundNull = true;
                                    break;
                                }
                            }

                            if (!foundNull)
                            {
                                p1Prize.Add(affectedCardEntity);
                            }
                        }
                        else
                        {
                            p1Prize[insertionIndex] = affectedCardEntity;
                        }
                        break;
                    case BoardPos.Player1Discard:
                        p1Discard.Add(affectedCardEntity);
                        break;
                    case BoardPos.Player1LostZone:
                        p1LostZone.Add(affectedCardEntity);
                        break;
                    case BoardPos.Player2Deck:
                        if (toBottom)
                        {
                            p2Deck.Add(affectedCardEntity);
                        }
                        else
                        {
                            p2Deck.Insert(0, affectedCardEntity);
                        }
                        break;
                    case BoardPos.Player2Hand:
                        p2Hand.Add(affectedCardEntity);
                        break;
                    case BoardPos.Player2Prize:
                        if (insertionIndex == -1 || entity != affectedCardEntity)
                        {
                            bool foundNull = false;
                            for (int i = 0; i < p2Prize.Count; i++)
                            {
                                if (p2Prize[i] == null)
                                {
                                    p2Prize[i] = affectedCardEntity;
                                    foundNull = true;
                                    break;
                                }
                            }
                            if (!foundNull)
                            {
                                p2Prize.Add(affectedCardEntity);

                            }
                        }
                        else
                        {
                            p2Prize[insertionIndex] = affectedCardEntity;
                        }
                        break;
                    case BoardPos.Player2Discard:
                        p2Discard.Add(affectedCardEntity);
                        break;
                    case BoardPos.Player2LostZone:
                        p2LostZone.Add(affectedCardEntity);
                        break;
                    default:
                        break;
                }

                // SetPosition runs after the card is in its list, for the main card and for each
                // attachment.
                affectedCardEntity.SetPosition(destinationPos, state, swapAttachmentsDamageEffectsMetadataAndMovementHistory);
            }

            // Only the main card is reset here; attachments are not.
            if (entity.IsOutOfPlay())
            {
                entity.ResetState();
            }

            return affectedCardEntities;
        }

        /// <summary>
        /// Places an entity and its attachments by reference, first removing any copy already on
        /// the board with the same id. Returns the PRIVATE placeholder that was stored, or null
        /// when the entity itself was stored or not placed.
        /// </summary>
        public CardEntity SetRootEntities(MatchEntity entity, BoardPos toPos, bool isPlayer1)
        {
            List<MatchEntity> allEntities = new List<MatchEntity>();
            allEntities.Add(entity);
            CardEntity cardEntity = entity as CardEntity;
            if (cardEntity != null)
            {
                allEntities.AddRange(cardEntity.AllAttachedCards());
            }

            //Remove the card initially
            foreach (MatchEntity addedEntity in allEntities)
            {
                MatchEntity reference;
                string id = addedEntity.entityID;
                reference = GetEntityByID(id);

                CardEntity referenceCard = reference as CardEntity;
                if (referenceCard != null && !string.IsNullOrEmpty(referenceCard.currentParentEntityID))
                {
                    CardEntity cardParent = (CardEntity) GetEntityByID(referenceCard.currentParentEntityID); //this is a reference to a card in the system
                    if (cardParent != null)
                    {
                        cardParent.RemoveAttachment(referenceCard); //this sets the card parent as null
                    }
                }
                else if (reference != null)
                {
                    BoardPos cardPos;
                    CardEntity referenceCarAsCard = reference as CardEntity;
                    if (referenceCarAsCard != null)
                    {
                        // Cards are located by currentGamePos; other entities by currentPos.
                        cardPos = referenceCarAsCard.currentGamePos;
                    }
                    else
                    {
                        cardPos = reference.currentPos;
                    }

                    switch (cardPos)
                    {
                        case BoardPos.Board:
                            boardEntity = null;
                            break;
                        case BoardPos.BoardStadium:
                            stadium = null;
                            break;
                        case BoardPos.Player1:
                            player1 = null;
                            break;
                        case BoardPos.Player2:
                            player2 = null;
                            break;
                        case BoardPos.Player1VisiblePending:
                            p1VisiblePending.Remove((CardEntity) reference);
                            break;
                        case BoardPos.Player2VisiblePending:
                            p2VisiblePending.Remove((CardEntity) reference);
                            break;
                        case BoardPos.Player1HiddenPending:
                            p1HiddenPending.Remove((CardEntity) reference);
                            break;
                        case BoardPos.Player2HiddenPending:
                            p2HiddenPending.Remove((CardEntity) reference);
                            break;
                        case BoardPos.Player1Deck:
                            p1Deck.Remove((CardEntity) reference);
                            break;
                        case BoardPos.Player2Deck:
                            p2Deck.Remove((CardEntity) reference);
                            break;
                        case BoardPos.Player1Discard:
                            p1Discard.Remove((CardEntity) reference);
                            break;
                        case BoardPos.Player2Discard:
                            p2Discard.Remove((CardEntity) reference);
                            break;
                        case BoardPos.Player1Hand:
                            p1Hand.Remove((CardEntity) reference);
                            break;
                        case BoardPos.Player2Hand:
                            p2Hand.Remove((CardEntity) reference);
                            break;
                        case BoardPos.Player1Bench:
                            p1Bench.Remove((CardEntity) reference);
                            break;
                        case BoardPos.Player2Bench:
                            p2Bench.Remove((CardEntity) reference);
                            break;
                        case BoardPos.Player1Active:
                            if (p1Active == reference)
                            {
                                p1Active = null;
                            }
                            break;
                        case BoardPos.Player2Active:
                            if (p2Active == reference)
                            {
                                p2Active = null;
                            }
                            break;
                        case BoardPos.Player1LostZone:
                            p1LostZone.Remove((CardEntity) reference);
                            break;
                        case BoardPos.Player2LostZone:
                            p2LostZone.Remove((CardEntity) reference);
                            break;
                        case BoardPos.Player1Prize:
                            // Prize removal here shortens the list instead of leaving a null slot
                            // as RemoveCard does.
                            p1Prize.Remove((CardEntity) reference);
                            break;
                        case BoardPos.Player2Prize:
                            p2Prize.Remove((CardEntity) reference);
                            break;
                        default:
                            // Throws when an existing copy sits at a position not listed here;
                            // entities handled earlier in the loop stay removed.
                            throw new ArgumentOutOfRangeException(nameof(toPos), toPos, null);
                    }
                }
            }

            CardEntity cE = entity as CardEntity;
            // An attached card is not put in any zone list; null is returned and the entity lists
            // are not rebuilt.
            if (cE != null && !string.IsNullOrEmpty(cE.currentParentEntityID))
            {
                return null; //if entity has attachment reference is already in system
            }

            //Move References to same objects
            CardEntity privateCard = null; //card obscured for private reasons
            switch (toPos)
            {
                case BoardPos.Board:
                    boardEntity = (BoardEntity) entity;
                    break;
                case BoardPos.BoardStadium:
                    stadium = (CardEntity) entity;
                    break;
                case BoardPos.Player1:
                    player1 = (PlayerEntity) entity;
                    break;
                case BoardPos.Player2:
                    player2 = (PlayerEntity) entity;
                    break;
                case BoardPos.Player1VisiblePending:
                    p1VisiblePending.Add((CardEntity) entity);
                    break;
                case BoardPos.Player2VisiblePending:
                    p2VisiblePending.Add((CardEntity) entity);
                    break;
                case BoardPos.Player1HiddenPending:
                    p1HiddenPending.Add((CardEntity) entity);
                    break;
                case BoardPos.Player2HiddenPending:
                    p2HiddenPending.Add((CardEntity) entity);
                    break;
                case BoardPos.Player1Deck:
                    CardEntity p1DeckCard = (CardEntity) entity;
                    // Deck cards are always stored as a PRIVATE placeholder regardless of
                    // isPlayer1, carrying over only the positions of the real card.
                    privateCard = new CardEntity("PRIVATE", p1DeckCard.previousPos, p1DeckCard.currentPos, p1DeckCard.currentGamePos, null);
                    p1Deck.Add(privateCard);
                    break;
                case BoardPos.Player2Deck:
                    CardEntity p2DeckCard = (CardEntity) entity;
                    privateCard = new CardEntity("PRIVATE", p2DeckCard.previousPos, p2DeckCard.currentPos, p2DeckCard.currentGamePos, null);
                    p2Deck.Add(privateCard);
                    break;
                case BoardPos.Player1Discard:
                    p1Discard.Add((CardEntity) entity);
                    break;
                case BoardPos.Player2Discard:
                    p2Discard.Add((CardEntity) entity);
                    break;
                case BoardPos.Player1Hand:
                    // A hand card is stored as itself only for the side given by isPlayer1; the
                    // other side gets a placeholder.
                    if (isPlayer1)
                    {
                        p1Hand.Add((CardEntity) entity);
                    }
                    else
                    {
                        CardEntity p1HandCard = (CardEntity) entity;
                        privateCard = new CardEntity("PRIVATE", p1HandCard.previousPos, p1HandCard.currentPos, p1HandCard.currentGamePos, null);
                        p1Hand.Add(privateCard);
                    }
                    break;
                case BoardPos.Player2Hand:
                    if (!isPlayer1)
                    {
                        p2Hand.Add((CardEntity) entity);
                    }
                    else
                    {
                        CardEntity p2HandCard = (CardEntity) entity;
                        privateCard = new CardEntity("PRIVATE", p2HandCard.previousPos, p2HandCard.currentPos, p2HandCard.currentGamePos, null);
                        p2Hand.Add(privateCard);
                    }
                    break;
                case BoardPos.Player1Bench:
                    p1Bench.Add((CardEntity) entity);
                    break;
                case BoardPos.Player2Bench:
                    p2Bench.Add((CardEntity) entity);
                    break;
                case BoardPos.Player1Active:
                    p1Active = (CardEntity) entity;
                    break;
                case BoardPos.Player2Active:
                    p2Active = (CardEntity) entity;
                    break;
                case BoardPos.Player1LostZone:
                    p1LostZone.Add((CardEntity) entity);
                    break;
                case BoardPos.Player2LostZone:
                    p2LostZone.Add((CardEntity) entity);
                    break;
                case BoardPos.Player1Prize:
                    CardEntity p1PrizeCard = (CardEntity) entity;
                    // Prize cards are stored as themselves only once revealed.
                    if (p1PrizeCard.HasMetaData(MetaDataKey.CardIsRevealed))
                    {
                        p1Prize.Add(p1PrizeCard);
                    }
                    else
                    {
                        privateCard = new CardEntity("PRIVATE", p1PrizeCard.previousPos, p1PrizeCard.currentPos, p1PrizeCard.currentGamePos, null);
                        p1Prize.Add(privateCard);
                    }
                    break;
                case BoardPos.Player2Prize:
                    CardEntity p2PrizeCard = (CardEntity) entity;

                    if (p2PrizeCard.HasMetaData(MetaDataKey.CardIsRevealed))
                    {
                        p2Prize.Add(p2PrizeCard);
                    }
                    else
                    {
                        privateCard = new CardEntity("PRIVATE", p2PrizeCard.previousPos, p2PrizeCard.currentPos, p2PrizeCard.currentGamePos, null);
                        p2Prize.Add(privateCard);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(toPos), toPos, null);
            }

            // References have changed, so both entity caches are rebuilt.
            RebuildEntityList();

            return privateCard;
        }

        /// <summary>
        /// Adds the entity id to the ability update list if it is not already in the list
        /// </summary>
        /// <param name="entityID">The status effect which may have updated ability blocking states</param>
        public void AddToUpdatedAbilityStates(string entityID)
        {
            // Duplicates are skipped; the list is emptied at the start of each pruning pass.
            if (!this.updatedAbilityStates.Contains(entityID))
            {
                this.updatedAbilityStates.Add(entityID);
            }
        }
        #endregion

        /// <summary>
        /// Records an ability-blocking effect, the entity it comes from and the abilities it currently blocks.
        /// </summary>
        [Serializable]
        public class AbilityBlocker
        {
            [JsonProperty]
            public string EntityId { get; private set; }

            [JsonProperty]
            public string EffectId { get; private set; }

            /// <summary>
            /// Exposed as read-only, so additions go through AddToTargetEntities and its duplicate
            /// check.
            /// </summary>
            [JsonIgnore]
            public IEnumerable<BlockedAbilityTarget> TargetEntities => _targetEntities;

            /// <summary>
            /// The private list is what gets serialized; TargetEntities is ignored by JSON, so the
            /// targets are saved once.
            /// </summary>
            [JsonProperty]
            private List<BlockedAbilityTarget> _targetEntities = new List<BlockedAbilityTarget>();

            /// <summary>
            /// Json.NET fills EntityId and EffectId through their private setters after this
            /// constructor.
            /// </summary>
            [JsonConstructor]
            public AbilityBlocker()
            {
            }

            public AbilityBlocker(string entityId, string effectId)
            {
                EntityId = entityId;
                EffectId = effectId;
            }

            public AbilityBlocker(MatchEntity entity, AppliedStatusEffect effect) : this(entity.entityID, effect.effectID)
            {
            }

            public void AddToTargetEntities(string targetEntityId, string blockedAbilityName)
            {
                AddToTargetEntities(new BlockedAbilityTarget(targetEntityId, blockedAbilityName));
            }

            private void AddToTargetEntities(BlockedAbilityTarget target)
            {
                // Duplicate check by value through the Equals override.
                if (!_targetEntities.Contains(target))
                {
                    _targetEntities.Add(target);
                }
            }

            /// <summary>
            /// Removes every blocked ability recorded for that entity, not just one.
            /// </summary>
            public void RemoveTargetEntity(string targetEntityId)
            {
                _targetEntities.RemoveAll(target => target.TargetEntityId == targetEntityId);
            }

            [Serializable]
            public class BlockedAbilityTarget
            {
                [JsonProperty]
                public string TargetEntityId { get; private set; }

                [JsonProperty]
                public string BlockedAbilityName { get; private set; }

                [JsonConstructor]
                public BlockedAbilityTarget()
                {
                }

                public BlockedAbilityTarget(string targetEntityId, string blockedAbilityName)
                {
                    TargetEntityId = targetEntityId;
                    BlockedAbilityName = blockedAbilityName;
                }

                /// <summary>
                /// other must be non-null; the object overload checks for null before calling this.
                /// </summary>
                public bool Equals(BlockedAbilityTarget other)
                {
                    return TargetEntityId == other.TargetEntityId && BlockedAbilityName == other.BlockedAbilityName;
                }

                public override bool Equals(object obj)
                {
                    if (obj == null)
                    {
                        return false;
                    }
                    if (ReferenceEquals(this, obj))
                    {
                        return true;
                    }
                    // An exact type match is required, so an instance of a subclass is never
                    // equal.
                    if (obj.GetType() != GetType())
                    {
                        return false;
                    }
                    return Equals((BlockedAbilityTarget)obj);
                }

                public override int GetHashCode()
                {
                    // Multiplying by 397 before the XOR makes a swapped id and name usually hash
                    // differently. Null fields hash as 0, consistent with Equals treating two
                    // nulls as equal.
                    return ((TargetEntityId != null ? TargetEntityId.GetHashCode() : 0) * 397) ^ (BlockedAbilityName != null ? BlockedAbilityName.GetHashCode() : 0);
                }
            }
        }
    }
}
