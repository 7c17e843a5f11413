/*
 * Runs one step of a two-player card match: it holds the working board, the player's requested
 * operation, a queue of actions to process, and the modifications, selections and clocks recorded
 * for that step. Constructors start a match, chain from the previous operation, or wrap an
 * existing board. Handle drains the action queue and pauses when an action asks for input through
 * AddSelection; UpdateSelection supplies the answer so a later Handle call resumes. When the queue
 * is empty, Handle queues follow-up checks in a fixed order until none adds anything, then marks
 * the operation Finished and restarts the next player's clocks. ResetOperation re-runs the
 * operation, answering input from the selections made before. Most state is marked JsonProperty,
 * so CopyOperation and dry runs such as CanPerformCardAction work on JSON round-tripped copies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using MatchLogic.Utils;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public partial class MatchOperation
    {
        /// <summary>
        /// Shared cap for both loops in Handle: once this many actions have been processed in one
        /// call, the operation stops with Error and a diagnostic report instead of looping forever.
        /// </summary>
        private const int MaximumActionsPerOperation = 1000;

        /// <summary>
        /// When false, Handle returns before processing anything; the constructor that wraps a
        /// board without a canModify flag starts it false.
        /// </summary>
        [JsonProperty]
        public bool isModifiable { get; private set; }
        [JsonProperty]
        public readonly string operationID = "";
        [JsonProperty]
        public readonly string matchID = "";
        [JsonProperty]
        public int lastSentDeltaIndex = 0;
        /// <summary>
        /// Handle sets this to the modification count once the KO-check stage leaves the queue
        /// empty, and ResetOperation sets it back to 0.
        /// </summary>
        [JsonProperty]
        public int actionModsSinceKoCheck = 0;
        /// <summary>
        /// Defaults to Finished, so an operation deserialized without a status counts as done; the
        /// constructors set InProgress.
        /// </summary>
        [JsonProperty][DefaultValue(OperationStatus.Finished)]
        public OperationStatus status = OperationStatus.Finished;
        [JsonProperty]
        public PlayerOperation playerOperation;
        [JsonProperty]
        public int operationIndex;
        /// <summary>
        /// Tick count of the time-traveled UTC clock when the operation was created;
        /// GetMatchStartTime returns it.
        /// </summary>
        [JsonProperty]
        internal long beginTime = DateTime.MinValue.Ticks;
        /// <summary>
        /// Set true by SetFinishedOperationTimer once MatchUtils.IsGameActive reports an active
        /// game; match clocks only drain after that, and the flag is carried into each following
        /// operation.
        /// </summary>
        [JsonProperty]
        public bool matchStarted = false;
        [JsonProperty]
        public MatchBoard workingBoard;
        /// <summary>
        /// Reference point for HandlePlayerOperationTimers: the time elapsed since this value is
        /// subtracted from an active player's match clock.
        /// </summary>
        [JsonProperty]
        public DateTime lastOperationUpdateTime { get; private set; }
        [JsonProperty]
        public bool p1TimeActive { get; private set; } = false;
        /// <summary>
        /// Seconds left on player 1's match clock, reduced by elapsed TotalSeconds while the clock
        /// runs.
        /// </summary>
        [JsonProperty]
        public float p1MatchTimeRemaining { get; private set; }
        /// <summary>
        /// End times are absolute tick counts from GetFutureTicksFromAddedSeconds, and 0 marks a
        /// paused or inactive clock; the p2 fields follow the same scheme.
        /// </summary>
        [JsonProperty]
        public long p1MatchEndTime { get; private set; } = 0;
        [JsonProperty]
        public float p1OperationTimeRemaining { get; private set; } = 0f;
        [JsonProperty]
        public long p1OperationEndTime { get; private set; } = 0;
        [JsonProperty]
        public int p1TimeOuts { get; set; } = 0;
        [JsonProperty]
        public int p1MessageIndex { get; set; } = 0;
        [JsonProperty]
        public bool p2TimeActive { get; private set; } = false;
        [JsonProperty]
        public float p2MatchTimeRemaining { get; private set; }
        [JsonProperty]
        public long p2MatchEndTime { get; private set; } = 0;
        [JsonProperty]
        public float p2OperationTimeRemaining { get; private set; } = 0f;
        [JsonProperty]
        public long p2OperationEndTime { get; private set; } = 0;
        [JsonProperty]
        public int p2TimeOuts { get; set; } = 0;
        [JsonProperty]
        public int p2MessageIndex { get; set; } = 0;
        [JsonProperty]
        public bool p1UseMatchTimer { get; private set; } = false;
        [JsonProperty]
        public bool p1UseOperationTimer { get; private set; } = false;
        [JsonProperty]
        public bool p1UseAutoSelect { get; private set; } = false;
        [JsonProperty]
        public bool p2UseMatchTimer { get; private set; } = false;
        [JsonProperty]
        public bool p2UseOperationTimer { get; private set; } = false;
        [JsonProperty]
        public bool p2UseAutoSelect { get; private set; } = false;
        /// <summary>
        /// Selections in request order, each tied to an action process ID and sub-action index;
        /// replay in Handle pairs old and new selections by position in this list.
        /// </summary>
        [JsonProperty]
        private List<PlayerSelection> playerSelections = new List<PlayerSelection>();
        /// <summary>
        /// Named values set by RecordVariable and read by GetVariable; ResetOperation clears them.
        /// </summary>
        [JsonProperty]
        private Dictionary<string, object> variableValues = new Dictionary<string, object>();
        /// <summary>
        /// Coin-flip results per effect ID; GetBlockedActionCoinFlipResult gives -1 for an effect
        /// with no recorded result.
        /// </summary>
        [JsonProperty]
        private Dictionary<string, int> blockedActionCoinFlipOutcomes = new Dictionary<string, int>();
        /// <summary>
        /// Actions waiting to be processed; element 0 is the current action and is removed only
        /// after it finishes without pausing.
        /// </summary>
        [JsonProperty]
        internal List<QueuedAction> operationActionQueue = new List<QueuedAction>();
        /// <summary>
        /// Actions gathered outside the main queue; QueueTriggeredModificationActions moves them
        /// into a queue and clears this list, and the handlers attached in SubscribeEvents may
        /// remove entries when status effects are removed.
        /// </summary>
        [JsonProperty]
        public List<QueuedAction> pendingActionQueue { get; private set; } = new List<QueuedAction>();
        /// <summary>
        /// Ordered record of what happened during this operation, including selection results and
        /// end-turn markers; CopyActionMods returns a JSON copy of it.
        /// </summary>
        [JsonProperty]
        public List<ActionModification> actionModifications = new List<ActionModification>();
        [JsonProperty]
        public string previousOperationID = "";
        /// <summary>
        /// Selection ID of the latest selection flagged to stay open through flagged interrupts;
        /// AddSelection sets it.
        /// </summary>
        [JsonProperty]
        public string keepOpenThroughFlaggedInterruptsSelectionID = "";
        /// <summary>
        /// The end-turn flags drive one sequence in Handle: the before-turn-end checks repeat while
        /// shouldQueueEndTurnEvents is true, BeforeEndTurn fires once and clears its own flag, the
        /// during-end-turn stage clears shouldQueueEndTurnEvents, and the after-end-turn stage runs
        /// only once both are false.
        /// </summary>
        [JsonProperty]
        internal bool shouldQueueBeforeEndTurnEvents = true;
        [JsonProperty]
        internal bool shouldQueueEndTurnEvents = false; // until player operation is an end turn
        [JsonProperty]
        internal EndTurnReason endTurnReason;
        [JsonProperty]
        internal bool shouldQueueAfterEndTurnEvents = true;
        [JsonProperty]
        internal bool shouldProcessDaldedorCheckup = true;
        /// <summary>
        /// Each queueBetweenTurn flag makes Handle call its matching Daldedor checkup queuer when
        /// the queue is empty; the special-conditions one also records an EndTurnModification built
        /// from endTurnReason.
        /// </summary>
        [JsonProperty]
        internal bool queueBetweenTurnSC = false;
        [JsonProperty]
        internal bool queueBetweenTurnAB = false;
        [JsonProperty]
        internal bool queueBetweenTurnStadium = false;
        [JsonProperty]
        internal List<string> checkUpAbilityCards = new List<string>();
        /// <summary>
        /// When true, Handle queues the start-turn operation after the end-turn stages have queued
        /// nothing more, then clears it.
        /// </summary>
        [JsonProperty]
        internal bool queueStartTurn = false;
        /// <summary>
        /// Lets Handle queue the ModifyRetreat visual-effect events once, the first time the queue
        /// empties; ResetOperation turns it back on.
        /// </summary>
        [JsonProperty]
        internal bool queueVFXTriggers = true;
        [JsonProperty]
        internal List<int> previousSeeds = new List<int>();
        [NonSerialized]
        internal int previousSeedPos = 0;
        [NonSerialized]
        private bool modc;
        /// <summary>
        /// Snapshot of the selections made before ResetOperation, replayed in order by Handle.
        /// </summary>
        [NonSerialized]
        private List<PlayerSelection> previousPlayerSelections = new List<PlayerSelection>();
        /// <summary>
        /// Position of the next previous selection to replay; it advances once per replayed input
        /// and ResetOperation sets it to 0.
        /// </summary>
        [NonSerialized]
        private int inputCounter;
        /// <summary>
        /// Guards SubscribeEvents so handlers are attached once per instance; it is not serialized,
        /// so a copy subscribes again on its first Handle call.
        /// </summary>
        [NonSerialized]
        private bool initializedEventSubscriptions = false;
        [JsonProperty]
        public bool doesNotInterruptSelection = false;
        [NonSerialized] // these aren't needed because we store the entityIDs in playerOperation
        internal MatchEntity operationOrigin;
        [NonSerialized]
        internal MatchEntity operationPlayer;
        [NonSerialized]
        internal MatchEntity operationTarget;
        [NonSerialized]
        internal MatchAction operationSelectedAction;
        
        /// <summary>
        /// Optional injected seed source; when it is null, the RandomSeedGenerator property creates
        /// a MatchOperationRandomSeedGenerator on first use.
        /// </summary>
        [NonSerialized]
        private IRandomSeedGenerator _randomSeedGenerator;
        [JsonProperty]
        public DateBasedVersion cardCacheVersion;

        [JsonProperty]
        public List<ConditionalVariableValue> ConditionalVariableDataDefinedInCurrentSubAction = new List<ConditionalVariableValue>();
        
        private const string FORCE_WIN_DEBUG_ACTION_NAME = "ForceWin";

        private readonly IOperationRulesValidator _operationRulesValidator;

        private IActionSorter _actionSorter;

        /// <summary>
        /// Created on demand by GetCoinFlipState and dropped by ClearCoinFlipState.
        /// </summary>
        [JsonProperty]
        public CoinFlipState currentCoinFlipState { get; private set; }

        /// <summary>
        /// Used when deserializing: only the rule validator, action queuer and sorter are created
        /// here, with default implementations bound to this instance, and all other state comes
        /// from the JSON.
        /// </summary>
        [JsonConstructor]
        public MatchOperation()
        {
            _operationRulesValidator = new OperationRulesValidator(this);
            ActionQueuer = new ActionQueuer(this, _operationRulesValidator);
            _actionSorter = new ActionSorter();
        }
        /// <summary>
        /// Starts a match: builds a fresh board from both deck lists, sets a Start player operation
        /// against the board entity, loads each player's match time and timer options, and resolves
        /// the operation's entities. Any collaborator left null gets its default implementation
        /// bound to this instance.
        /// </summary>
        public MatchOperation(
            string matchID,
            GameMode gameMode,
            GameplayType gameplayType,
            string p1ID,
            string p1Username,
            string[] p1DeckList,
            float p1MatchTime,
            bool p1UseMatchTimer,
            bool p1UseOperationTimer,
            bool p1UseAutoSelect,
            string p2ID,
            string p2Username,
            string[] p2DeckList,
            float p2MatchTime,
            bool p2UseMatchTimer,
            bool p2UseOperationTimer,
            bool p2UseAutoSelect,
            DateBasedVersion matchStartTimeVersion,
            MatchMode matchMode = MatchMode.Standard,
            int prizeCount = 6,
            bool debug = false,
            Dictionary<string, bool> featureFlags = null,
            IActionQueuer actionQueuer = null,
            IOperationRulesValidator operationRulesValidator = null,
            IRandomSeedGenerator randomSeedGenerator = null,
            IActionSorter actionSorter = null
            )
        {
            isModifiable = true;
            operationID = Guid.NewGuid().ToString();;
            operationIndex = 0;
            this.matchID = matchID;
            _operationRulesValidator = operationRulesValidator ?? new OperationRulesValidator(this);
            ActionQueuer = actionQueuer ?? new ActionQueuer(this, _operationRulesValidator);
            _actionSorter = actionSorter ?? new ActionSorter();

            // Every clock read in this class uses TimeProvider's time-traveled UTC value, so
            // shifting that clock shifts all timers here.
            beginTime = TimeProvider.source.DateTimeProvider.UtcNowTimeTraveled.Ticks;
            cardCacheVersion = matchStartTimeVersion;
            workingBoard = new MatchBoard(
                matchID,
                gameMode,
                p1ID,
                p1Username,
                p1DeckList,
                p2ID,
                p2Username,
                p2DeckList,
                matchStartTimeVersion,
                matchMode,
                prizeCount,
                debug,
                featureFlags);
            playerOperation = new PlayerOperation(
                OperationType.Start,
                matchID,
                workingBoard.boardEntity.entityID,
                "",
                "",
                BoardPos.Board,
                "");
            status = OperationStatus.InProgress;

            p1TimeActive = false;
            p1MatchTimeRemaining = p1MatchTime;
            this.p1UseMatchTimer = p1UseMatchTimer;
            this.p1UseOperationTimer = p1UseOperationTimer;
            this.p1UseAutoSelect = p1UseAutoSelect;
            p1MatchEndTime = 0;
            p1OperationTimeRemaining = 0;
            p1OperationEndTime = 0;
            p1TimeOuts = 0;
            p1MessageIndex = 0;

            p2TimeActive = false;
            p2MatchTimeRemaining = p2MatchTime;
            this.p2UseMatchTimer = p2UseMatchTimer;
            this.p2UseOperationTimer = p2UseOperationTimer;
            this.p2UseAutoSelect = p2UseAutoSelect;
            p2MatchEndTime = 0;
            p2OperationTimeRemaining = 0;
            p2OperationEndTime = 0;
            p2TimeOuts = 0;
            p2MessageIndex = 0;

            lastOperationUpdateTime = TimeProvider.source.DateTimeProvider.UtcNowTimeTraveled;
            _randomSeedGenerator = randomSeedGenerator;

            // Resolves operationPlayer, origin, target and selected action from the new board; its
            // result is not checked here.
            UpdatePlayerOperationValues();
            PelnetorServiceLogger.Log($"Setup game between p1:{p1Username} & {p2Username} ({nameof(matchStartTimeVersion)}:{matchStartTimeVersion})");
        }

        /// <summary>
        /// Creates the next operation in a chain: the index is the previous one plus one, match
        /// state and clock settings carry over, and running end times are zeroed so clocks restart
        /// only when SetFinishedOperationTimer or AddSelection sets them again.
        /// </summary>
        public MatchOperation(
            PlayerOperation playerOperation,
            MatchOperation prevOperation,
            bool copyBoard = true,
            IRandomSeedGenerator randomSeedGenerator = null,
            IActionQueuer actionQueuer = null,
            IOperationRulesValidator operationRulesValidator = null,
            IActionSorter actionSorter = null
            )
        {
            isModifiable = true;
            operationID = playerOperation.operationID;
            matchID = prevOperation.matchID;
            this.playerOperation = playerOperation;
            operationIndex = prevOperation.operationIndex + 1;
            _operationRulesValidator = operationRulesValidator ?? new OperationRulesValidator(this);
            ActionQueuer = actionQueuer ?? new ActionQueuer(this, _operationRulesValidator);
            _actionSorter = actionSorter ?? new ActionSorter();
            _randomSeedGenerator = randomSeedGenerator;
            // The coin-flip override is copied explicitly because it is not serialized with the
            // operation.
            CoinFlipRandomBoolGetterOverride = prevOperation.CoinFlipRandomBoolGetterOverride;
            matchStarted = prevOperation.matchStarted;
            beginTime = TimeProvider.source.DateTimeProvider.UtcNowTimeTraveled.Ticks;
            cardCacheVersion = prevOperation.cardCacheVersion;
            previousOperationID = prevOperation.operationID;

            // With copyBoard false, both operations reference the same board object, so changes
            // made here also appear in prevOperation's board.
            if (copyBoard)
            {
                workingBoard = prevOperation.workingBoard.CopyMatchBoard();
            }
            else
            {
                workingBoard = prevOperation.workingBoard;
            }

            status = OperationStatus.InProgress;
            // Must run before the log line below, which reads operationPlayer.
            UpdatePlayerOperationValues();

            p1TimeActive = prevOperation.p1TimeActive;
            p1MatchTimeRemaining = prevOperation.p1MatchTimeRemaining;
            p1MatchEndTime = 0;
            p1OperationTimeRemaining = 0;
            p1OperationEndTime = 0;
            p1TimeOuts = prevOperation.p1TimeOuts;
            p1MessageIndex = prevOperation.p1MessageIndex;
            p1UseMatchTimer = prevOperation.p1UseMatchTimer;
            p1UseAutoSelect = prevOperation.p1UseAutoSelect;
            p1UseOperationTimer = prevOperation.p1UseOperationTimer;

            p2TimeActive = prevOperation.p2TimeActive;
            p2MatchTimeRemaining = prevOperation.p2MatchTimeRemaining;
            p2MatchEndTime = 0;
            p2OperationTimeRemaining = 0;
            p2OperationEndTime = 0;
            p2TimeOuts = prevOperation.p2TimeOuts;
            p2MessageIndex = prevOperation.p2MessageIndex;
            p2UseMatchTimer = prevOperation.p2UseMatchTimer;
            p2UseOperationTimer = prevOperation.p2UseOperationTimer;
            p2UseAutoSelect = prevOperation.p2UseAutoSelect;

            lastOperationUpdateTime = prevOperation.lastOperationUpdateTime;

            PelnetorServiceLogger.Log("\nCreate " + playerOperation.operationType.ToString() + " operation from Player " + (operationPlayer.isPlayer1 ? "1" : "2"));
        }

        /// <summary>
        /// Wraps an existing board in a non-modifiable operation, so Handle returns at once; the
        /// board object is used as given, not copied.
        /// </summary>
        public MatchOperation(MatchBoard boardState,
            IRandomSeedGenerator randomSeedGenerator = null,
            IActionQueuer actionQueuer = null,
            IOperationRulesValidator operationRulesValidator = null,
            IActionSorter actionSorter = null)
        {
            isModifiable = false;
            operationID = Guid.NewGuid().ToString();;
            matchID = boardState.matchID;
            workingBoard = boardState;
            status = OperationStatus.InProgress;

            _randomSeedGenerator = randomSeedGenerator;
            _operationRulesValidator = operationRulesValidator ?? new OperationRulesValidator(this);
            ActionQueuer = actionQueuer ?? new ActionQueuer(this, _operationRulesValidator);
            _actionSorter = actionSorter ?? new ActionSorter();
        }

        /// <summary>
        /// Like the constructor above, but the caller chooses whether it is modifiable, both match
        /// clocks start at MatchUtils.MAX_MATCH_TIME, and both operation clocks start at 1200
        /// seconds.
        /// </summary>
        public MatchOperation(MatchBoard boardState,
            bool canModify,
            IRandomSeedGenerator randomSeedGenerator = null,
            IActionQueuer actionQueuer = null,
            IOperationRulesValidator operationRulesValidator = null,
            IActionSorter actionSorter = null
            )
        {
            isModifiable = canModify;
            operationID = Guid.NewGuid().ToString();;
            matchID = boardState.matchID;
            workingBoard = boardState;
            status = OperationStatus.InProgress;

            p1MatchTimeRemaining = MatchUtils.MAX_MATCH_TIME;
            p2MatchTimeRemaining = MatchUtils.MAX_MATCH_TIME;
            p1OperationTimeRemaining = 1200f;
            p2OperationTimeRemaining = 1200f;

            _operationRulesValidator = operationRulesValidator ?? new OperationRulesValidator(this);
            ActionQueuer = actionQueuer ?? new ActionQueuer(this, _operationRulesValidator);
            _actionSorter = actionSorter ?? new ActionSorter();
            _randomSeedGenerator = randomSeedGenerator;
        }

        internal bool UsingModc => modc;

        /// <summary>
        /// Creates the default generator lazily, so operations built through the JSON constructor
        /// or without an injected generator still get one tied to this instance.
        /// </summary>
        internal IRandomSeedGenerator RandomSeedGenerator
        {
            get
            {
                if (_randomSeedGenerator == null)
                {
                    _randomSeedGenerator = new MatchOperationRandomSeedGenerator(this);
                }
                return _randomSeedGenerator;
            }
        }

        internal int GetRandomSeed()
        {
            return RandomSeedGenerator.GetRandomSeed();
        }

        [field: NonSerialized]
        internal IRandomBoolGetter CoinFlipRandomBoolGetterOverride { get; set; }

        /// <summary>
        /// Uses the override when set, otherwise a getter derived from this operation's seed.
        /// </summary>
        internal IRandomBoolGetter GetCoinFlipRandomBoolGetter()
        {
            return CoinFlipRandomBoolGetterOverride ?? RandomBoolGetter.FromMatchOperationSeed(this);
        }

        /// <summary>
        /// Replaces the requested operation and clears the action queue but keeps selections and
        /// modifications; the operation entities are resolved again, which may set status to Error.
        /// </summary>
        public void SetPlayerOperation(PlayerOperation playerOperation)
        {
            this.playerOperation = playerOperation;
            status = OperationStatus.InProgress;
            operationActionQueue.Clear();
            UpdatePlayerOperationValues();
        }

        /// <summary>
        /// Rewinds the operation so it can run again in replay mode. Selections made so far are
        /// kept as previousPlayerSelections, and all per-operation records and end-turn flags
        /// return to their starting values. The player operation is queued again if its entities
        /// still resolve, and both match clocks are refilled to MatchUtils.MAX_MATCH_TIME.
        /// </summary>
        public void ResetOperation()
        {
            modc = true;
            actionModsSinceKoCheck = 0;
            status = OperationStatus.InProgress;

            // The snapshot must be taken before the clear below, since Handle replays from it by
            // position.
            previousPlayerSelections = new List<PlayerSelection>(playerSelections);
            playerSelections.Clear();
            variableValues.Clear();
            operationActionQueue.Clear();
            actionModifications.Clear();

            shouldQueueBeforeEndTurnEvents = true;
            shouldQueueEndTurnEvents = false;
            shouldQueueAfterEndTurnEvents = true;
            shouldProcessDaldedorCheckup = true;
            queueBetweenTurnSC = false;
            queueBetweenTurnAB = false;
            queueBetweenTurnStadium = false;
            queueVFXTriggers = true;
            checkUpAbilityCards.Clear();
            inputCounter = 0;
            previousSeedPos = 0;

            p1MatchTimeRemaining = MatchUtils.MAX_MATCH_TIME;
            p2MatchTimeRemaining = MatchUtils.MAX_MATCH_TIME;

            if (UpdatePlayerOperationValues())
            {
                QueuePlayerOperation();
            }

            // This final assignment also replaces an Error status set by
            // UpdatePlayerOperationValues.
            status = OperationStatus.InProgress;
        }

        /// <summary>
        /// Replaces the board with CopyMatchBoard of the given one, leaving queues, selections and
        /// timers untouched.
        /// </summary>
        public void ResetBoard(MatchBoard boardState)
        {
            workingBoard = boardState.CopyMatchBoard();
        }
        
        /// <summary>
        /// Copies the operation by a JSON round trip with the shared serialize and deserialize
        /// settings; the copy is rebuilt through the JSON constructor, so its collaborators are new
        /// default instances and not this operation's.
        /// </summary>
        public MatchOperation CopyOperation()
        {
            var settings = SerializeResolver.settings;

            string operationSerialized = JsonConvert.SerializeObject(this, settings);
            return JsonConvert.DeserializeObject<MatchOperation>(operationSerialized, DeserializeResolver.settings);
        }

        public List<ActionModification> CopyActionMods()
        {
            var settings = SerializeResolver.settings;

            string operationSerialized = JsonConvert.SerializeObject(actionModifications, settings);

            return JsonConvert.DeserializeObject<List<ActionModification>>(operationSerialized, DeserializeResolver.settings);
        }

        /// <summary>
        /// Resolves the operation's player, origin, target and selected action from playerOperation
        /// on the current board. The player falls back to player2 whenever accountID does not match
        /// player1's owner. An empty ID never causes a failure, but a non-empty ID that resolves to
        /// nothing logs an error, sets Error and returns false, stopping at the first failure.
        /// </summary>
        internal bool UpdatePlayerOperationValues()
        {
            operationPlayer = workingBoard.player1.ownerPlayerId == playerOperation.accountID ? workingBoard.player1 : workingBoard.player2;
            operationOrigin = workingBoard.GetEntityByID(playerOperation.originEntityID);
            if (playerOperation.originEntityID != "" && operationOrigin == null)
            {
                PelnetorServiceLogger.Log("GetEntityByID failed for origin entity ID - " + playerOperation.originEntityID, PelnetorServiceLogger.LogLevel.ERROR);
                status = OperationStatus.Error;
                return false;
            }
            operationTarget = workingBoard.GetEntityByID(playerOperation.targetID);
            if (playerOperation.targetID != "" && operationTarget == null)
            {
                PelnetorServiceLogger.Log("GetEntityByID failed for target ID - " + playerOperation.targetID, PelnetorServiceLogger.LogLevel.ERROR);
                status = OperationStatus.Error;
                return false;
            }
            operationSelectedAction = workingBoard.GetActionByGUID(playerOperation.actionGuid);
            if (playerOperation.actionGuid != "" && operationSelectedAction == null)
            {
                PelnetorServiceLogger.Log("GetActionByGUID failed for action Guid - " + playerOperation.actionGuid, PelnetorServiceLogger.LogLevel.ERROR);
                status = OperationStatus.Error;
                return false;
            }
            return true;
        }

        public void SetModifiable(bool modifiable)
        {
            isModifiable = modifiable;
        }

        /// <summary>
        /// Registers an input request against the current action and pauses the operation: status
        /// becomes WaitingForInput, which makes Handle return, and the requesting player's clocks
        /// start, with the operation clock set to the selection's own time limit. With no current
        /// action, it logs a critical error and changes nothing.
        /// </summary>
        internal void AddSelection(VariableSelection inputRequest)
        {
            var currentAction = GetCurrentAction();
            if (currentAction == null)
            {
                CriticalErrorLogger.LogCriticalError($"Unable to find current action to add new selection to. Last known selected Action: {operationSelectedAction?.actionName}");
                return;
            }
            
            // The selection records the action's process ID and current process index, so
            // GetPlayerSelectionByID and GetPlayerSelectionByIndex can find it later.
            PlayerSelection playerSelection = new PlayerSelection(currentAction.actionProcessID, currentAction.GetCurrentProcessIndex(), inputRequest, currentAction.parentEntityID, currentAction.actionReferenceId, this);
            playerSelections.Add(playerSelection);
            if (playerSelection.KeepOpenThroughFlaggedInterrupts)
            {
                keepOpenThroughFlaggedInterruptsSelectionID = playerSelection.selectionID;
            }

            status = OperationStatus.WaitingForInput;
            // Turn on timer for correct player
            if (playerSelection.variableSelection.forPlayer1)
            {
                // The match end time is now plus whatever remains on the match clock; for example,
                // 300 seconds left gives now plus 3,000,000,000 ticks.
                p1MatchEndTime = GetFutureTicksFromAddedSeconds(p1MatchTimeRemaining);
                p1OperationTimeRemaining = playerSelection.selectionTime;
                p1OperationEndTime = GetFutureTicksFromAddedSeconds(p1OperationTimeRemaining);
                p1TimeActive = true;
            }
            else
            {
                p2MatchEndTime = GetFutureTicksFromAddedSeconds(p2MatchTimeRemaining);
                p2OperationTimeRemaining = playerSelection.selectionTime;
                p2OperationEndTime = GetFutureTicksFromAddedSeconds(p2OperationTimeRemaining);
                p2TimeActive = true;
            }
        }
        /// <summary>
        /// Applies the answer and then marks the passed selection complete; UpdateSelection stores
        /// that same object, so the stored entry ends up complete too.
        /// </summary>
        public void UpdateSelectionAndMarkComplete(PlayerSelection playerSelection)
        {
            UpdateSelection(playerSelection);
            playerSelection.MarkComplete();
        }

        /// <summary>
        /// Replaces the stored selection that has the same selectionID with the answered one,
        /// records its result as a modification for the current action, and sets status back to
        /// InProgress so Handle can continue. If no stored selection has that ID, status becomes
        /// Error.
        /// </summary>
        public void UpdateSelection(PlayerSelection playerSelection)
        {
            for (int i = 0; i < playerSelections.Count; i++)
            {
                if (playerSelections[i].selectionID == playerSelection.selectionID)
                {
                    // obscure prize card ids
                    if (!modc)
                    {
                        // Outside replay, hidden prize picks arrive with PRIVATE-prefixed entity
                        // IDs, and each is swapped for the card address of the option at the same
                        // index in the stored selection's group.
                        if (playerSelection.variableSelection is EntitySelection entitySelection)
                        {
                            if (entitySelection.IsHiddenPrizeSelection())
                            {
                                if (playerSelections[i].variableSelection is EntitySelection originalEntitySelection)
                                {
                                    for (int sel = 0; sel < entitySelection.selectionGroups.Count; sel++)
                                    {
                                        var selGroup = entitySelection.selectionGroups[sel];
                                        var originalSelGroup = originalEntitySelection.selectionGroups[sel];
                                        var selSelectedOptions = selGroup.selectedOptions;
                                        
                                        for (int opt = 0; opt < selSelectedOptions.Count; opt++)
                                        {
                                            if (selSelectedOptions[opt].entityID.StartsWith("PRIVATE"))
                                            {
                                                // The index comes from the incoming group's valid
                                                // options and is applied to the stored group's
                                                // options, so both lists must share their order; for
                                                // example, a pick matching incoming option 2 becomes
                                                // stored option 2's cardAddress. A pick matching no
                                                // option is left as sent.
                                                var entityIndex = selGroup.validOptions.IndexOf(selGroup.validOptions.FirstOrDefault(x => x.entityID == selSelectedOptions[opt].entityID));
                                                if (entityIndex >= 0)
                                                {
                                                    selSelectedOptions[opt] = originalSelGroup.validOptions[entityIndex].cardAddress;
                                                }
                                            }
                                        }
                                        
                                    }
                                }
                            }
                        }
                    }

                    // With no current action, the result modification is still built, with null
                    // action details.
                    var currentAction = GetCurrentAction();
                    // Record the selection result player has made as a modification + Selection Prefab
                    SelectionResultModification selectionResultMod = playerSelection.variableSelection.GetSelectionResultModification(currentAction?.parentAction?.actionGuid, currentAction?.parentEntityID, currentAction?.actionProcessID, currentAction?.GetCurrentSubActionProcessID());
                    if (selectionResultMod != null)
                    {
                        AddModification(selectionResultMod);
                    }

                    playerSelections[i] = playerSelection;
                    status = OperationStatus.InProgress;
                    UpdatePlayerOperationValues();
                    return;
                }
            }
            status = OperationStatus.Error;
        }

        internal void ClearSelections()
        {
            playerSelections.Clear();
        }

        /// <summary>
        /// Removes only the most recent selection and does nothing when there are none.
        /// </summary>
        internal void ClearLatestSelection()
        {
            if (playerSelections.Count > 0)
            {
                playerSelections.RemoveAt(playerSelections.Count - 1);
            }
        }

        /// <summary>
        /// Finds the current action's selection with the given settings selectionID at a sub-action
        /// index, defaulting to the current process index; it needs a current action, since
        /// GetCurrentAction is dereferenced.
        /// </summary>
        internal PlayerSelection GetPlayerSelectionByID(string selectionID, int subActionIndex = -1)
        {
            if (subActionIndex == -1)
            {
                subActionIndex = GetCurrentAction().GetCurrentProcessIndex();
            }
            return playerSelections.FirstOrDefault(x => x.actionProcessID == GetCurrentAction().actionProcessID &&
                                                        x.subActionIndex == subActionIndex &&
                                                        x.variableSelection.variableSelectionSettings.selectionID == selectionID);
        }

        /// <summary>
        /// Lists the IDs of completed selections in request order.
        /// </summary>
        public List<string> GetCompletedSelectionIDs()
        {
            List<string> selectionIDs = new List<string>();
            foreach (PlayerSelection selection in playerSelections)
            {
                if (selection.isComplete)
                {
                    selectionIDs.Add(selection.selectionID);
                }
            }

            return selectionIDs;
        }

        /// <summary>
        /// Checks whether the selection matching both IDs holds an answer, by type: any entity
        /// picked in any group, a chosen index other than -1 for text and action choices, any
        /// damage counter changed, or any reparent target set. Unknown types and missing selections
        /// give false.
        /// </summary>
        public bool SelectionIsAlreadyMade(string selectionReferenceID, string selectionID)
        {
            var playerSelection = playerSelections.FirstOrDefault(x => x.variableSelection.variableSelectionSettings.selectionID == selectionReferenceID && x.selectionID == selectionID);
            if (playerSelection == null)
            {
                return false;
            }
            if (playerSelection.variableSelection is EntitySelection entitySelection)
            {
                return entitySelection.selectionGroups.Any(group => group.selectedOptions.Count > 0);
            }
            if (playerSelection.variableSelection is TextSelection textSelection)
            {
                return !(textSelection.selectedIndex == -1);
            }
            if (playerSelection.variableSelection is ActionSelection actionSelection)
            {
                return !(actionSelection.selectedIndex == -1);
            }
            if (playerSelection.variableSelection is DamageSelection damageSelection)
            {
                foreach (var finalSelection in damageSelection.finalDamageSelections)
                {
                    if (finalSelection.currentDamageCounters != finalSelection.newDamageCounters)
                    {
                        return true;
                    }
                }

                return false;
            }
            if (playerSelection.variableSelection is ReparentSelection reparentSelection)
            {
                foreach (var finalSelection in reparentSelection.reparentOptions)
                {
                    if (!string.IsNullOrEmpty(finalSelection.newParentEntityID))
                    {
                        return true;
                    }
                }

                return false;
            }
            return false;
        }

        /// <summary>
        /// Returns the index-th selection of the current action at a sub-action index. The default
        /// uses the current process index directly, while an explicit index is shifted by the
        /// action's queued-action offset; for example, 1 with offset 3 looks at index 4. An
        /// out-of-range index gives null.
        /// </summary>
        internal PlayerSelection GetPlayerSelectionByIndex(int index, int subActionIndex = -1)
        {
            if (subActionIndex == -1)
            {
                subActionIndex = GetCurrentAction().GetCurrentProcessIndex();
            }
            else
            {
                subActionIndex += GetCurrentAction().GetQueuedActionOffset();
            }
            List<PlayerSelection> thisSubActionSelections = playerSelections.FindAll(x => x.actionProcessID == GetCurrentAction().actionProcessID && x.subActionIndex == subActionIndex);
            return thisSubActionSelections.Count > index ? thisSubActionSelections[index] : null;
        }

        public PlayerSelection GetPreviousSelection()
        {
            return playerSelections.Count > 0 ? playerSelections.Last() : null;
        }

        public bool HasPlayerSelections()
        {
            return playerSelections.Count > 0;
        }
        /// <summary>
        /// The head of operationActionQueue is the current action; this is null when the queue is
        /// empty.
        /// </summary>
        public QueuedAction GetCurrentAction()
        {
            return operationActionQueue.Count > 0 ? operationActionQueue[0] : null;
        }

        /// <summary>
        /// Runs the operation until it finishes, pauses for input, fails or hits the action cap.
        /// Each outer pass drains the queue front to back. When the queue is empty, follow-up
        /// stages are tried in a fixed order, and the first one that queues anything sends control
        /// back to the draining loop, so every earlier check runs again afterward. Status becomes
        /// Finished only once a whole pass queues nothing or the game ends.
        /// </summary>
        public void Handle(Dictionary<string, string> effectIdMappings = null)
        {
            // Subscription and timer accounting run on every call, including resumes after input;
            // the timer step pauses all running clocks before processing starts.
            SubscribeEvents();

            // Start and Stop Player Timers with updated values
            HandlePlayerOperationTimers();
            // The player entity list is fetched once per call and reused after every processed
            // action.
            var playerEntityRetriever = new MatchBoardEntityRetriever(workingBoard);
            var playerEntities = playerEntityRetriever.RetrievePlayerEntities();

            int numActionsProcessedThisOperation = 0;
            while (numActionsProcessedThisOperation < MaximumActionsPerOperation)
            {
                // Checked on every pass, so an operation that becomes non-modifiable stops at the
                // next pass with its status left as it was.
                if (!isModifiable)
                {
                    return;
                }

                // A finished game ends the run as Finished without starting any clocks.
                if (workingBoard.isGameOver)
                {
                    status = OperationStatus.Finished;
                    break;
                }

                PelnetorServiceLogger.Log("\nHandle queued operation actions:" + operationActionQueue.Count.ToString(), PelnetorServiceLogger.LogLevel.LOG);

                // Sequentially Process all operations from the queue in order
                while (operationActionQueue.Count > 0 && numActionsProcessedThisOperation < MaximumActionsPerOperation)
                {
                    workingBoard.IterateAndReturnActionCount();
                    operationActionQueue[0].ProcessAction(this, effectIdMappings);
                    // Every processed action counts toward the cap, whatever its outcome.
                    numActionsProcessedThisOperation++;
                    workingBoard.RebuildEntityList();

                    // Outside replay, waiting for input or an error returns with the action still
                    // at the head of the queue, so the next Handle call processes that same action
                    // again.
                    if (!modc && (status == OperationStatus.WaitingForInput || status == OperationStatus.Error))
                    {
                        return;
                    }
                    
                    // In replay, each input request is answered from the previous selection at the
                    // same position instead of returning. Replay stops and waits for a real answer
                    // when the old selections run out, or when the old answer looks empty for its
                    // type.
                    if (modc)
                    {
                        if (status == OperationStatus.Error)
                        {
                            return;
                        }
                        if (status == OperationStatus.WaitingForInput)
                        {
                            if (inputCounter >= previousPlayerSelections.Count)
                            {
                                return;
                            }
                            // Relies on the new request having been appended at the same position
                            // that inputCounter refers to.
                            PlayerSelection oldSelection = previousPlayerSelections[inputCounter];
                            PlayerSelection newSelection = playerSelections[inputCounter];
                            var variableSelection = oldSelection.variableSelection;
                            if (variableSelection is ActionSelection actionSel)
                            {
                                if (actionSel.options.Count == 0)
                                {
                                    return;
                                } 
                            }
                            else if (variableSelection is DamageSelection damageSel)
                            {
                                // hasDamageChanges stays true when every final damage selection
                                // has equal current and new counters, including when there are
                                // none, and replay then stops here.
                                bool hasDamageChanges = true;
                                foreach (var finalSelection in damageSel.finalDamageSelections)
                                {
                                    if (finalSelection.currentDamageCounters != finalSelection.newDamageCounters)
                                    {
                                        hasDamageChanges = false;
                                        break;
                                    }
                                }

                                if (hasDamageChanges)
                                {
                                    return;
                                }
                            }
                            else if (variableSelection is EntitySelection entitySel)
                            {
                                // An entity selection stops replay if any group had no picks and
                                // the old selection was not complete.
                                foreach (var group in entitySel.selectionGroups)
                                {
                                    if (group.selectedOptions.Count == 0 && !oldSelection.isComplete)
                                    {
                                        return;
                                    } 
                                }
                            }
                            else if (variableSelection is ReparentSelection reparentSelection)
                            {
                                if (reparentSelection.reparentOptions.Count == 0)
                                {
                                    return;
                                } 
                            }
                            else if (variableSelection is TextSelection textSelection)
                            {
                                if (textSelection.options.Count == 0)
                                {
                                    return;
                                } 
                            }

                            // The old answer takes the new request's IDs so UpdateSelection finds
                            // the new entry. The continue then processes the same head action
                            // again with the answer in place, skipping the trigger scan and
                            // removal for this pass.
                            oldSelection.selectionID = newSelection.selectionID;
                            oldSelection.actionProcessID = newSelection.actionProcessID;
                            UpdateSelection(oldSelection);
                            inputCounter++;
                            continue;
                        }
                    }

                    // Mark all passive and specialCondition modifications as triggers
                    var stateInformation = new StateInformation(this);
                    // After each finished action, changed cards and players queue their reactions
                    // and pending actions are merged in. The action leaves the head of the queue
                    // only afterward, because the triggered events read operationActionQueue[0]
                    // for their trigger action.
                    QueueTriggeredModificationActions(stateInformation, ref operationActionQueue);

                    StatusEffectVFXHandler vfxHandler = new StatusEffectVFXHandler(stateInformation);
                    vfxHandler.UpdateMatchOperationWithModifyingSpecialConditionMods();

                    // Bench-limit discard priority is recomputed for each player after every
                    // action.
                    foreach (PlayerEntity playerEntity in playerEntities)
                    {
                        playerEntity.CacheBenchDiscardInfoIntoState(stateInformation);
                    }
                    // Finish that action
                    operationActionQueue.RemoveAt(0);
                }

                // Each stage below acts only if the queue is still empty, so stages are tried in
                // this order and only the first one that queues actions takes effect in a pass.
                if (operationActionQueue.Count == 0 && queueVFXTriggers)
                {
                    var stateInformation = new StateInformation(this);
                    StatusEffectVFXHandler vfxHandler = new StatusEffectVFXHandler(stateInformation);
                    var vfxMatchEvents = vfxHandler.CreateMatchEventsForVisualStatusEffectTypes(typeof(ModifyRetreat));
                    foreach (var matchEvent in vfxMatchEvents)
                    {
                        ActionQueuer.QueueActions(matchEvent, operationActionQueue);
                    }

                    queueVFXTriggers = false;
                }

                // Note: nothing inside the queue so far can endTurn/retreat, so we are safe to process without continuing to observe endTurn/retreat operations
                // Process Daldedor Checkup
                if (operationActionQueue.Count == 0 && queueBetweenTurnSC)
                {
                    // An EndTurnModification is recorded before the special-condition checkup is
                    // queued.
                    AddModification(new EndTurnModification(new EndTurnContext(endTurnReason)));
                    ActionQueuer.QueueDaldedorCheckupSpecialConditionsOperation(operationActionQueue);
                }
                // Note: similar to the daldedor checkup, we can handle these independent of endTurnType since SC does not own them or timer-based effects

                if (operationActionQueue.Count == 0 && queueBetweenTurnStadium)
                {
                    ActionQueuer.QueueDaldedorCheckupStadiumOperation(operationActionQueue);
                }
                
                if (operationActionQueue.Count == 0 && queueBetweenTurnAB)
                {
                    ActionQueuer.QueueDaldedorCheckupAbilitiesOperation(operationActionQueue);
                }

                // The before-KO, KO-check, turn-start, win and game-state stages have no flags, so
                // they are tried on every pass; a pass finishes the operation only once all of
                // them queue nothing.
                if ( operationActionQueue.Count == 0) 
                {
                    ActionQueuer.QueueBeforeKOEffects(operationActionQueue);
                } 

                if (operationActionQueue.Count == 0 )
                {
                    ActionQueuer.QueueKOCheck(operationActionQueue);
                }
                
                if (operationActionQueue.Count == 0)
                {
                    var stateInformation = new StateInformation(this);
                    int playerID = operationPlayer.isPlayer1 ? 1 : 2;
                    // The board call returns a player number. If it equals the operation player's
                    // number, this block raises BeforeTurnStartPlayer2, otherwise
                    // BeforeTurnStartPlayer1; the next block, reached only if this one queued
                    // nothing, uses the opposite mapping.
                    MatchEventType matchEventType = workingBoard.SetsGameNextPlayerToGameCurrentPlayerIfOperationPlayerHasAnExtraTurnEffect(stateInformation) == playerID ? MatchEventType.BeforeTurnStartPlayer2 : MatchEventType.BeforeTurnStartPlayer1;

                    var matchEvent = new MatchEvent()
                    {
                        matchEventType = matchEventType,
                        triggerEntity = operationPlayer,
                        triggerEntityID = operationPlayer.entityID
                    };
                    ActionQueuer.QueueActions(matchEvent, operationActionQueue);
                }

                if (operationActionQueue.Count == 0)
                {
                    var stateInformation = new StateInformation(this);
                    int playerID = operationPlayer.isPlayer1 ? 1 : 2;
                    MatchEventType matchEventType = workingBoard.SetsGameNextPlayerToGameCurrentPlayerIfOperationPlayerHasAnExtraTurnEffect(stateInformation) == playerID ? MatchEventType.BeforeTurnStartPlayer1 : MatchEventType.BeforeTurnStartPlayer2;

                    var matchEvent = new MatchEvent()
                    {
                        matchEventType = matchEventType,
                        triggerEntity = operationPlayer,
                        triggerEntityID = operationPlayer.entityID,
                    };
                    ActionQueuer.QueueActions(matchEvent, operationActionQueue);
                }

                if (operationActionQueue.Count == 0)
                {
                    // This is reached only when the before-KO, KO and turn-start stages queued
                    // nothing, so actionModsSinceKoCheck marks the modification count at a KO
                    // check that found nothing to do.
                    actionModsSinceKoCheck = actionModifications.Count;
                }

                if (operationActionQueue.Count == 0)
                {
                    var matchEvent = new MatchEvent()
                    {
                        matchEventType = MatchEventType.WinCheck,
                        triggerEntity = workingBoard.boardEntity,
                        triggerEntityID = workingBoard.boardEntity.entityID
                    };
                    // Win and game-state checks are raised on the board entity rather than on a
                    // player.
                    ActionQueuer.QueueActions(matchEvent, operationActionQueue);
                }

                if (operationActionQueue.Count == 0)
                {
                    var matchEvent = new MatchEvent()
                    {
                        matchEventType = MatchEventType.GameStateCheck,
                        triggerEntity = workingBoard.boardEntity,
                        triggerEntityID = workingBoard.boardEntity.entityID
                    };
                    ActionQueuer.QueueActions(matchEvent, operationActionQueue);
                }
                
                // Queue End-Turn effects
                if (operationActionQueue.Count == 0 && shouldQueueEndTurnEvents)
                {
                    // blank event for before end turn effects
                    var matchEvent = new MatchEvent()
                    {
                        matchEventType = MatchEventType.BeforeTurnEndAttackCheck,
                        triggerEntity = operationOrigin,
                        triggerEntityID = operationOrigin.entityID
                    };
                    // Both before-turn-end checks use operationOrigin as their trigger, so an
                    // end-turn operation needs a resolved origin entity; they repeat on every pass
                    // while shouldQueueEndTurnEvents stays true.
                    ActionQueuer.QueueActions(matchEvent, operationActionQueue);
                }
                if (operationActionQueue.Count == 0 && shouldQueueEndTurnEvents)
                {
                    // only run end of turn game states once clean
                    var matchEvent2 = new MatchEvent()
                    {
                        matchEventType = MatchEventType.BeforeTurnEndEffectCheck,
                        triggerEntity = operationOrigin,
                        triggerEntityID = operationOrigin.entityID
                    };
                    ActionQueuer.QueueActions(matchEvent2, operationActionQueue);
                }
                // Clearing shouldQueueBeforeEndTurnEvents first makes BeforeEndTurn fire only once
                // per run, even when later stages send control back through here.
                if (operationActionQueue.Count == 0 && shouldQueueBeforeEndTurnEvents && shouldQueueEndTurnEvents)
                {
                    shouldQueueBeforeEndTurnEvents = false;
                    MatchEvent matchEvent = CreateEvent(MatchEventType.BeforeEndTurn, operationPlayer, operationPlayer);
                    ActionQueuer.QueueActions(matchEvent, operationActionQueue);
                }
                // Clearing the flag ends the before-turn-end checks; the during-end-turn actions
                // must then drain before the after-end-turn stage can run.
                if (operationActionQueue.Count == 0 && shouldQueueEndTurnEvents)
                {
                    shouldQueueEndTurnEvents = false;
                    ActionQueuer.QueueDuringEndTurnOperation(operationActionQueue);
                }
                // shouldQueueBeforeEndTurnEvents starts true and is cleared in this loop only by
                // the BeforeEndTurn stage, so after-end-turn actions follow only a run in which
                // the end-turn sequence took place.
                if (operationActionQueue.Count == 0 && shouldQueueAfterEndTurnEvents && !shouldQueueBeforeEndTurnEvents && !shouldQueueEndTurnEvents)
                {
                    shouldQueueAfterEndTurnEvents = false;
                    ActionQueuer.QueueAfterEndTurnOperation(operationActionQueue);
                }
                
                // Handle processing after end-turn processing to confirm these only get set if there's nothing aborting the endturn effects
                if (operationActionQueue.Count == 0 && queueStartTurn)
                {
                    // Start-turn queuing waits until the end-turn stages queue nothing more, and
                    // it clears its flag so it happens once.
                    queueStartTurn = false;
                    ActionQueuer.QueueStartTurnOperation(operationActionQueue);
                }
                
                // No stage queued anything, so the operation is done and the clocks of whoever
                // acts next are started.
                if (operationActionQueue.Count <= 0)
                {
                    // Reaches the end, return as finished
                    status = OperationStatus.Finished;
                    SetFinishedOperationTimer();
                    break;
                }
            }

            // Reaching the cap ends the run with Error and a critical log, whether the loop was
            // still draining or restarting stages.
            if (numActionsProcessedThisOperation >= MaximumActionsPerOperation)
            {
                status = OperationStatus.Error;
                CriticalErrorLogger.LogCriticalError(GetInfiniteLoopErrorMessage(numActionsProcessedThisOperation));
            }
        }

        /// <summary>
        /// Builds the cap-exceeded report: the operation type, the origin entity (with card name
        /// and source ID when it is a card), the first action that logged a Start boundary, what is
        /// still queued, each distinct started action with how many Start boundaries it logged, and
        /// the printed board.
        /// </summary>
        private string GetInfiniteLoopErrorMessage(int numActionsProcessedThisOperation)
        {
            string operationOriginCardNameInfo = string.Empty;
            string operationOriginCardDefinitionInfo = string.Empty;

            if (operationOrigin is CardEntity operationOriginCard)
            {
                operationOriginCardNameInfo = $" ({operationOriginCard.cardName})";
                operationOriginCardDefinitionInfo = $" ({operationOriginCard.cardSourceID})";
            }

            string firstActionName = string.Empty;

            string firstActionGUID = actionModifications
                .FirstOrDefault(mod => mod is ActionBoundaryModification actionMod && actionMod.ActionBoundary == ActionBoundaryModification.ActionBoundaryType.Start)
                ?.actionGUID;

            string firstActionTypeInfo = string.Empty;

            if (!string.IsNullOrEmpty(firstActionGUID))
            {
                MatchAction firstAction = workingBoard.GetActionByGUID(firstActionGUID);
                firstActionName = firstAction?.actionName;
                firstActionTypeInfo = $"({firstAction?.GetType()})";
            }

            var actionsProcessed = actionModifications.OfType<ActionBoundaryModification>()
                .Where(boundaryMod => boundaryMod.ActionBoundary == ActionBoundaryModification.ActionBoundaryType.Start)
                .Select(boundaryMod => boundaryMod.actionGUID);
            
            // Each distinct GUID is listed once with its count; for example, a GUID started 400
            // times prints a single line ending in Processed 400 times.
            var actionsProcessedString = string.Join("\n", actionsProcessed.Distinct().Select(guid =>
            {
                var processedAction = workingBoard.GetActionByGUID(guid);
                return processedAction != null
                    ? $"{processedAction.actionName} (GUID: {processedAction.actionGuid}) ({processedAction.GetType()}) (Processed {actionsProcessed.Count(g => g.Equals(guid))} times)"
                    : guid;
            }));

            return $"{nameof(MatchOperation)}.{nameof(Handle)} processed {numActionsProcessedThisOperation} actions " +
                $"which exceeded the maximum number of actions ({MaximumActionsPerOperation}) in a single operation. " +
                $"An infinite loop may be occurring.\n" +
                $"Player operation type: {playerOperation?.operationType}\n" +
                $"Origin entity: {operationOrigin?.entityID} ({operationOrigin?.GetType()}){operationOriginCardNameInfo}{operationOriginCardDefinitionInfo}\n" +
                $"First action: {firstActionName} (GUID: {firstActionGUID}) {firstActionTypeInfo}\n" +
                $"Actions still in queue:\n{string.Join("\n", operationActionQueue.Select(action => $"{action.matchAction?.actionName} (GUID: {action.matchAction?.actionGuid}) {action.matchAction?.GetType()}"))}\n" +
                $"All actions processed this operation:\n{actionsProcessedString}\n" +
                $"Board state:\n{workingBoard.PrintBoard()}";
        }

        /// <summary>
        /// Scans every in-play entity for state changes: a changed card queues an EntityModified
        /// event carrying the head action's parent GUID, and a player queues whatever its
        /// GetEventsTriggered returns. Then pendingActionQueue is merged into actionQueue, with
        /// sorter-approved actions at the front and the rest at the back, and emptied. The target
        /// queue is a parameter so HasAsOftenAsYouLikeInterrupt can run the same checks into a
        /// scratch list.
        /// </summary>
        internal void QueueTriggeredModificationActions(StateInformation stateInformation, ref List<QueuedAction> actionQueue)
        {
            foreach (MatchEntity entity in workingBoard.InPlayEntityList())
            {
                stateInformation.statusEffectPasses = 0;
                if (entity is CardEntity card)
                {
                    // triggerActionID reads operationActionQueue[0], so a card that reports a
                    // change needs a non-empty main queue, even when actionQueue is a scratch
                    // list.
                    if (card.IsStateChanged(true, stateInformation))
                    {
                        MatchEvent matchEvent = new MatchEvent()
                        {
                            triggerEntity = card,
                            triggerActionID = operationActionQueue[0].parentAction.actionGuid,
                            matchEventType = MatchEventType.EntityModified,
                            triggerEntityID = card.entityID
                        };
                        ActionQueuer.QueueActions(matchEvent, actionQueue);
                    }
                }
                else if (entity is PlayerEntity player)
                {
                    var matchEvents = player.GetEventsTriggered(stateInformation);

                    foreach (var matchEvent in matchEvents)
                    {
                        ActionQueuer.QueueActions(matchEvent, actionQueue);
                    }
                }
            }

            var actionsToQueueInFront = pendingActionQueue.Where(_actionSorter.ShouldEnqueueInFront).ToList();
            // Except compares by equality and also drops repeated entries, so an action listed
            // twice among the remaining ones is queued once.
            var remainingActions = pendingActionQueue.Except(actionsToQueueInFront).ToList();

            ActionQueuer.QueueActions(actionQueue, actionsToQueueInFront, true);
            ActionQueuer.QueueActions(actionQueue, remainingActions, false);
            
            pendingActionQueue.Clear();
        }

        /// <summary>
        /// Attaches one OnStatusEffectRemoved handler per entity, all sharing a consumer that
        /// removes temporary triggered actions from pendingActionQueue. It runs once per instance
        /// and skips a null board; entities that join the board later are not subscribed here.
        /// </summary>
        private void SubscribeEvents()
        {
            if (initializedEventSubscriptions || workingBoard == null)
            {
                return;
            }

            OnStatusEffectRemovedEventHandler consumer = new OnStatusEffectRemovedEventHandler(pendingActionQueue);
            var allEntities = workingBoard.AllEntityList();
            foreach (var entity in allEntities)
            {
                entity.OnStatusEffectRemoved += (consumer.RemoveTempTriggeredActionFromQueue);
            }

            initializedEventSubscriptions = true;
        }

        #region ActionModifications
        /// <summary>
        /// All three overloads append in order; the list overload forwards to the enumerable one.
        /// </summary>
        public void AddModification(ActionModification entityActionModification)
        {
            actionModifications.Add(entityActionModification);
        }
        public void AddModification(List<ActionModification> entityActionModifications)
        {
            AddModification(entityActionModifications.AsEnumerable());
        }
        public void AddModification(IEnumerable<ActionModification> entityActionModifications)
        {
            actionModifications.AddRange(entityActionModifications);
        }
        #endregion
        #region Operation Upkeep
        // Update ticks time will need to be handled by the Board in a turn based game such as this one
        // When turn is ended, the timer is stopped at match startPlayer is paused + operation timer = 0 + set endDate
        // When turn is started, the timer needs to start at match startPlayer + operation timer

        public void HandlePlayerOperationTimers()
        {
            // Charges the time since lastOperationUpdateTime to every running match clock, then
            // pauses all clocks and resets lastOperationUpdateTime to now. A clock drains only
            // once matchStarted is true and that player's match timer is enabled; for example, 600
            // seconds left with 25 seconds passed leaves 575.
            TimeSpan timePassed = TimeProvider.source.DateTimeProvider.UtcNowTimeTraveled - lastOperationUpdateTime;
            if (p1TimeActive)
            {
                // Update match and operation timers
                if (matchStarted && p1UseMatchTimer)
                {
                    p1MatchTimeRemaining -= (float)timePassed.TotalSeconds;
                }

                // Pause player match and operation timers in respective boards
                p1MatchEndTime = 0;
                p1OperationTimeRemaining = 0;
                p1OperationEndTime = 0;
                p1TimeActive = false;
            }
            if (p2TimeActive)
            {
                // Update match and operation timers
                if (matchStarted && p2UseMatchTimer)
                {
                    p2MatchTimeRemaining -= (float)timePassed.TotalSeconds;
                }

                p2MatchEndTime = 0;
                p2OperationTimeRemaining = 0;
                p2OperationEndTime = 0;
                p2TimeActive = false;
            }

            lastOperationUpdateTime = TimeProvider.source.DateTimeProvider.UtcNowTimeTraveled;
        }

        /// <summary>
        /// Restarts the clocks of whoever must act next, based on the board's GameCurrentPlayer
        /// metadata. A value of 0 starts an operation clock for each player whose PlayerSetupState
        /// is 0, while 1 or 2 starts both clocks for that player and clears the other player's. Any
        /// other value, including the default -1, leaves the clocks as they are.
        /// </summary>
        public void SetFinishedOperationTimer()
        {
            // matchStarted turns on at the first finished operation where the game counts as
            // active, and it stays on.
            if (matchStarted == false && MatchUtils.IsGameActive(this))
            {
                matchStarted = true;
            }
            
            if (workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.GameCurrentPlayer, -1, true) == 0)
            {
                if (workingBoard.player1.GetMetaData<int>(MetaDataKey.PlayerSetupState, -1, true) == 0)
                {
                    p1TimeActive = true;
                    p1OperationTimeRemaining = GetOperationTimer(true);
                    p1OperationEndTime = GetFutureTicksFromAddedSeconds(p1OperationTimeRemaining);
                }
                if (workingBoard.player2.GetMetaData<int>(MetaDataKey.PlayerSetupState, -1, true) == 0)
                {
                    p2TimeActive = true;
                    p2OperationTimeRemaining = GetOperationTimer(false);
                    p2OperationEndTime = GetFutureTicksFromAddedSeconds(p2OperationTimeRemaining);
                }
            }
            
            if (workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.GameCurrentPlayer, -1, true) == 1)
            {
                p1TimeActive = true;
                p1OperationTimeRemaining = GetOperationTimer(true);
                p1OperationEndTime = GetFutureTicksFromAddedSeconds(p1OperationTimeRemaining);
                p1MatchEndTime = GetFutureTicksFromAddedSeconds(p1MatchTimeRemaining);
                p2TimeActive = false;
                p2OperationTimeRemaining = 0;
                p2OperationEndTime = 0;
                p2MatchEndTime = 0;
            }
            if (workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.GameCurrentPlayer, -1, true) == 2)
            {
                p1TimeActive = false;
                p1OperationTimeRemaining = 0;
                p1OperationEndTime = 0;
                p1MatchEndTime = 0;
                p2TimeActive = true;
                p2OperationTimeRemaining = GetOperationTimer(false);
                p2OperationEndTime = GetFutureTicksFromAddedSeconds(p2OperationTimeRemaining);
                p2MatchEndTime = GetFutureTicksFromAddedSeconds(p2MatchTimeRemaining);
            }
        }

        /// <summary>
        /// The operation time is the player's remaining match time clamped to 0 to 45 seconds, or a
        /// fixed 30 when the game is not active; for example, 120 gives 45, 12.5 gives 12.5 and -3
        /// gives 0.
        /// </summary>
        public float GetOperationTimer(bool isPlayer1)
        {
            float timer = 0f;

            if (isPlayer1)
            {
                timer = p1MatchTimeRemaining;
            }
            else
            {
                timer = p2MatchTimeRemaining;
            }

            if (!MatchUtils.IsGameActive(this))
            {
                return 30f;
            }
            return (float)Math.Max(Math.Min(timer, 45f), 0f);
        }

        /// <summary>
        /// Resolves the operation entities, lets the latest selection pick an answer for a player
        /// who ran out of time, and sets InProgress so Handle can resume. It needs at least one
        /// selection, since GetPreviousSelection returns null otherwise.
        /// </summary>
        public void HandlePlayerSelectionTimeOut()
        {
            UpdatePlayerOperationValues();
            GetPreviousSelection().HandleTimeOutAutoSelection();
            status = OperationStatus.InProgress;
        }

        #endregion
        #region Variables
        /// <summary>
        /// Adds or overwrites, so a later write under the same name replaces the earlier value.
        /// </summary>
        public void RecordVariable(string variableName, object varValue)
        {
            if (variableValues.ContainsKey(variableName))
            {
                variableValues[variableName] = varValue;
            }
            else
            {
                variableValues.Add(variableName, varValue);
            }
        }


        /// <summary>
        /// Returns the value cast to T when it already is one, otherwise it tries
        /// Convert.ChangeType. For example, a stored long 5 read as int gives 5, while a value that
        /// cannot convert is written to the console and gives default(T); a missing name also gives
        /// default(T).
        /// </summary>
        public T GetVariable<T>(string variableName)
        {
            if (variableValues.ContainsKey(variableName))
            {
                try
                {
                    if (variableValues[variableName] is T)
                    {
                        return (T)variableValues[variableName];
                    }

                    return (T)Convert.ChangeType(variableValues[variableName], typeof(T));
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    return default(T);
                }
            }
            return default(T);
        }

        #endregion

        /// <summary>
        /// Adds or overwrites the result for an effect ID.
        /// </summary>
        public void RecordBlockedActionCoinFlip(string effectID, int result)
        {
            if (blockedActionCoinFlipOutcomes.ContainsKey(effectID))
            {
                blockedActionCoinFlipOutcomes[effectID] = result;
            }
            else
            {
                blockedActionCoinFlipOutcomes.Add(effectID, result);
            }
        }

        public int GetBlockedActionCoinFlipResult(string effectID)
        {
            // Returns -1 if no result exists
            return blockedActionCoinFlipOutcomes.GetValueOrDefault(effectID, -1);
        }

        public void ClearRecordedBlockedActionCoinFlipResults()
        {
            blockedActionCoinFlipOutcomes.Clear();
        }

        #region Print Methods

        /// <summary>
        /// Serializes only the board, with the shared serialize settings.
        /// </summary>
        public string PrintWorking()
        {
            var settings = SerializeResolver.settings;

            return JsonConvert.SerializeObject(workingBoard, settings);
        }
        /// <summary>
        /// Serializes the whole operation with the replayAuto settings.
        /// </summary>
        public string PrintJson()
        {
            var settings = SerializeResolver.replayAuto;

            return JsonConvert.SerializeObject(this, settings);
        }

        /// <summary>
        /// Builds a readable summary of the player's action: who acted, the origin and target card
        /// names, the action named by the first modification, and the resulting board. It throws
        /// when the operation's account matches neither player.
        /// </summary>
        public string PrintActionAndMatchOperationInfo()
        {
            MatchEntity origin = workingBoard.GetEntityByID(playerOperation.originEntityID);
            MatchEntity target = workingBoard.GetEntityByID(playerOperation.targetID);

            string originName = "";
            string targetName = "";
            if (origin != null && origin is CardEntity originC)
            {
                originName = originC.cardName;
            }
            if (target != null && target is CardEntity targetC)
            {
                targetName = targetC.cardName;
            }

            string actionName = "";
            if (actionModifications.Count > 0)
            {
                string guid = actionModifications[0].actionGUID;
                actionName = workingBoard.GetActionByGUID(guid).actionName; // there will always be one
            }

            var player1ID = workingBoard.player1.ownerPlayerId;
            var player2ID = workingBoard.player2.ownerPlayerId;
            var currentPlayerID = playerOperation.accountID;
            bool isCurrentPlayer1;

            if (currentPlayerID == player1ID)
            {
                isCurrentPlayer1 = true;
            }
            else if (currentPlayerID == player2ID)
            {
                isCurrentPlayer1 = false;
            }
            else
            {
                throw new Exception("Could not confirm current player ID");
            }

            string opStr = playerOperation.operationType.ToString();

            var printOut = (isCurrentPlayer1 ? "Player 1 Action: " : "Player 2 Action: ")
                + opStr + " " + (originName != "" ? originName + " " : "")
                + "(" + actionName + ")" + (targetName != "" ? " On " + targetName : "") + "\n";

            printOut += (originName != "" ? "Origin Card Name: " + originName + ", Entity ID: " + ((CardEntity)origin).entityID + "\n" : "");
            printOut += (targetName != "" ? "Target Card Name: " + targetName + ", Entity ID: " + ((CardEntity)target).entityID + "\n" : "");

            MatchBoard board = workingBoard;
            BoardEntity boardEntity = board.boardEntity;

            printOut += "\nRESULTING BOARD STATE:\n";
            printOut += "Current player turn is: " + boardEntity.GetMetaData<int>(MetaDataKey.GameCurrentPlayer, -1, true).ToString() + "\n";
            printOut += "player 1: " + board.player1.userName + " EntityID:" + board.player1.entityID + " AccountID:" + board.player1.ownerPlayerId + "\n";
            printOut += "player 2: " + board.player2.userName + " EntityID:" + board.player2.entityID + " AccountID:" + board.player2.ownerPlayerId + "\n\n";
            
            return printOut + board.PrintBoard();
        }

        #endregion
        #region Replay

        /// <summary>
        /// Replaces the board with a copy of newBoard, drops all selections and marks the operation
        /// Finished.
        /// </summary>
        public void OverrideBoard(MatchBoard newBoard)
        {
            playerSelections.Clear();
            status = OperationStatus.Finished;
            workingBoard = newBoard.CopyMatchBoard();
        }

        public long GetMatchStartTime()
        {
            return beginTime;
        }
        #endregion

        /// <summary>
        /// Checks whether the given modifications would lead to an interrupt. It returns true at
        /// once if any modification belongs to an action on the origin card whose ability is
        /// blocked. Otherwise it runs the trigger, before-KO, KO and game-state queuing into a
        /// scratch list and reports whether anything was queued. The trigger step also moves
        /// pendingActionQueue into that list and clears it.
        /// </summary>
        public bool HasAsOftenAsYouLikeInterrupt(StateInformation stateInformation, List<ActionModification> actionModifications)
        {
            // Blocked abilities are refreshed first so IsAbilityBlocked reflects the current
            // board.
            workingBoard.UpdateBlockedAbilities(stateInformation);
            
            foreach (var actionMod in actionModifications)
            {
                if (operationOrigin is CardEntity originCard)
                {
                    var originAction = originCard.GetActionByGUID(actionMod.actionGUID);
                    if (originAction != null && originCard.IsAbilityBlocked(originAction.actionName))
                    {
                        return true;
                    }
                }
            }
            
            // Queue the triggered action mods in a separate queue
            List<QueuedAction> queuedActionMods = new List<QueuedAction>();
            
            // Queue any triggered action mods
            QueueTriggeredModificationActions(stateInformation, ref queuedActionMods);
            
            // queue any KO effects that would be triggerd
            ActionQueuer.QueueBeforeKOEffects(queuedActionMods);
            ActionQueuer.QueueKOCheck(queuedActionMods);
            
            var matchEvent = new MatchEvent()
            {
                matchEventType = MatchEventType.GameStateCheck,
                triggerEntity = workingBoard.boardEntity,
                triggerEntityID = workingBoard.boardEntity.entityID
            };
            ActionQueuer.QueueActions(matchEvent, queuedActionMods);
            
            return queuedActionMods.Count > 0;
        }

        /// <summary>
        /// Tests an action as a Use operation on a JSON copy of this operation, leaving this
        /// operation and its board untouched. The board and owner for the player operation come
        /// from the operation argument, while the copy is taken from this instance.
        /// </summary>
        public bool CanPerformCardAction(MatchOperation operation, string cardEntityID, string actionGuid)
        {
            PlayerOperation playerOperation = new PlayerOperation(
                OperationType.Use,
                operation.workingBoard.matchID,
                cardEntityID,
                actionGuid,
                "",
                BoardPos.Board,
                operation.workingBoard.GetEntityByID(cardEntityID)?.ownerPlayerId);
            MatchOperation matchOperation = CopyOperation();
            matchOperation.SetPlayerOperation(playerOperation);

            return matchOperation.CanPerformOperation();
        }

        /// <summary>
        /// Reads the assembly's informational version; ElementAt(0) throws if the attribute is
        /// absent.
        /// </summary>
        public static string GetMatchLogicVersion()
        {
            return typeof(MatchOperation).Assembly.GetCustomAttributes<AssemblyInformationalVersionAttribute>().ElementAt(0).InformationalVersion;
        }

        /// <summary>
        /// Given stored extra data per operation ID, returns false when this operation's ID is not
        /// stored. It returns true with a log when the stored data serializes to the same text as
        /// this operation's freshly built data, and throws ArgumentException when the text differs.
        /// </summary>
        public static bool CheckMatchOperationsDataForDuplicates(Dictionary<string, ExtraMatchOperationData> matchOperationsData, MatchOperation matchOperation)
        {
            if (!matchOperationsData.TryGetValue(matchOperation.operationID, out var currentMatchOperationData))
            {
                return false;
            }
            
            var currentMatchOperationDataSerialized = JsonConvert.SerializeObject(currentMatchOperationData);
            var matchOperationDataSerialized = JsonConvert.SerializeObject(matchOperation.GetExtraMatchOperationData());
            if (currentMatchOperationDataSerialized == matchOperationDataSerialized)
            {
                string message = $"Duplicate match operation ID's exist with same data \n" +
                                 $"Operation ID Key: {matchOperation.operationID} \n" +
                                 $"Match Operation Data: {currentMatchOperationDataSerialized}";
                
                PelnetorServiceLogger.Log(message);
                Console.WriteLine(message);
                
                return true;
            }
            throw new ArgumentException("Duplicate match operation ID's exist with different data");
        }

        /// <summary>
        /// Gathers the limits for both players and, for each active card of both players, its extra
        /// data plus a dry-run result for every use action through CanPerformCardAction. Each dry
        /// run copies the whole operation, so the work grows with cards times actions.
        /// Dictionary.Add throws if a card lists the same action GUID twice.
        /// </summary>
        public ExtraMatchOperationData GetExtraMatchOperationData()
        {
            var stateInformation = new StateInformation(this);
            var extraData = new ExtraMatchOperationData();
            extraData.extraPlayerEntityData.Add(workingBoard.player1.GetExtraPlayerData(stateInformation));
            extraData.extraPlayerEntityData.Add(workingBoard.player2.GetExtraPlayerData(stateInformation));
            
            var cardsInPlay = workingBoard.GetPlayer1ActiveCards();
            cardsInPlay.AddRange(workingBoard.GetPlayer2ActiveCards());

            foreach (var card in cardsInPlay)
            {
                var cardData = card.GetExtraCardData(stateInformation);
                var cardUseActions =  card.GetUseActions(stateInformation);
                for (int i = 0; i < cardUseActions.Count; i++)
                {
                    var canUseCheck = CanPerformCardAction(this, card.entityID, cardUseActions[i].actionGuid);
                    cardData.testCardUseActions.Add(cardUseActions[i].actionGuid, canUseCheck);
                }
                
                extraData.extraCardEntityData.Add(cardData);
            }
            return extraData;
        }
        
        /// <summary>
        /// Gets the coinflip state, creates a new one if one doesn't exist
        /// </summary>
        /// <returns></returns>
        public CoinFlipState GetCoinFlipState()
        {
            if (currentCoinFlipState == null)
            {
                currentCoinFlipState = new CoinFlipState();
            }
            return currentCoinFlipState;
        }

        public void ClearCoinFlipState()
        {
            currentCoinFlipState = null;
        }

        /// <summary>
        /// Converts a duration to an absolute tick count; one second is 10,000,000 ticks, so 45
        /// seconds adds 450,000,000.
        /// </summary>
        public long GetFutureTicksFromAddedSeconds(float secondsToAdd)
        {
            var futureDateTime = TimeProvider.source.DateTimeProvider.UtcNowTimeTraveled;
            futureDateTime = futureDateTime.AddSeconds(secondsToAdd);
            return futureDateTime.Ticks;
        }

        /// <summary>
        /// Player1 and Player2 are the only accepted values here and in the two toggles below;
        /// anything else throws.
        /// </summary>
        public void TogglePlayerAutoSelect(PlayerNumber playerNumber, bool flag)
        {
            switch (playerNumber)
            {
                case PlayerNumber.Player1:
                    p1UseAutoSelect = flag;
                    break;
                case PlayerNumber.Player2:
                    p2UseAutoSelect = flag;
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Invalid Player Number Of {playerNumber}");
            }
        }

        /// <summary>
        /// Turns the match and operation timers on or off together.
        /// </summary>
        public void TogglePlayerTimers(PlayerNumber playerNumber, bool flag)
        {
            switch (playerNumber)
            {
                case PlayerNumber.Player1:
                    p1UseMatchTimer = flag;
                    p1UseOperationTimer = flag;
                    break;
                case PlayerNumber.Player2:
                    p2UseMatchTimer = flag;
                    p2UseOperationTimer = flag;
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Invalid Player Number Of {playerNumber}");
            }
        }


        public void TogglePlayerTimeActive(PlayerNumber playerNumber, bool flag)
        {
            switch (playerNumber)
            {
                case PlayerNumber.Player1:
                    p1TimeActive = flag;
                    break;
                case PlayerNumber.Player2:
                    p2TimeActive = flag;
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Invalid Player Number Of {playerNumber}");
            }
        }

        public MatchBoard GetWorkingBoard()
        {
            return workingBoard;
        }

        public bool IsOperationFinished()
        {
            return status == OperationStatus.Finished;
        }

        /// <summary>
        /// Needs a current action; returns true only when that action's parent is a CardAction with
        /// asOftenAsYouLike set.
        /// </summary>
        public bool IsAsOftenAsYouLikeToggledOnForParentAction()
        {
            var parentCardAction = GetCurrentAction().parentAction as CardAction;
            return parentCardAction != null && parentCardAction.asOftenAsYouLike;
        }
    }
}
