/*
 * Builds CoinFlipModification instances fluently. The factory holds the parent action, the acting
 * entity and the state information. Each Create call returns a builder stamped with the process id
 * and sub-action process id of the match operation's current action at that moment. The With
 * methods fill in the flip data, and Build calls the object-based CoinFlipModification
 * constructor, which also records match battle flags.
 */
using MatchLogic.Utils;

namespace MatchLogic
{
    public class CoinFlipModificationBuilder : ICoinFlipModificationBuilder, IActionModificationBuilder<CoinFlipModification>
    {
        /// <summary>
        /// The action, entity, state information and process ids are fixed at construction; only
        /// the flip data can change afterwards.
        /// </summary>
        private readonly string _actionProcessId;
        private readonly string _currentSubActionProcessId;
        /// <summary>
        /// Unset values stay at their defaults: zero heads, null strings and false flags.
        /// </summary>
        private int _headsCount;
        private string _flipResults;
        private string _finalFlipResults;
        private bool _stayOpen;
        private bool _flipUntil;
        private bool _useP1Coin;
        private string _uiMessageOverride;
        private readonly MatchAction _modificationAction;
        private readonly MatchEntity _modificationEntity;
        private readonly StateInformation _stateInformation;

        public CoinFlipModificationBuilder(MatchAction modificationAction, MatchEntity modificationEntity, StateInformation stateInformation, string actionProcessId, string currentSubActionProcessId)
        {
            this._stateInformation = stateInformation;
            this._modificationEntity = modificationEntity;
            this._modificationAction = modificationAction;
            this._currentSubActionProcessId = currentSubActionProcessId;
            this._actionProcessId = actionProcessId;
        }

        /// <summary>
        /// Each call constructs a new modification through the constructor that counts flips, so
        /// building twice for one flip counts it twice. _flipResults must be set first, because its
        /// Length is read on every call.
        /// </summary>
        public CoinFlipModification Build()
        {
            return new CoinFlipModification(this._headsCount,this._flipResults,this._finalFlipResults,this._stayOpen,this._flipUntil,this._useP1Coin,this._uiMessageOverride,this._modificationAction,this._modificationEntity,this._stateInformation,this._actionProcessId,this._currentSubActionProcessId);
        }

        public ICoinFlipModificationBuilder WithHeadsCount(int headsCount)
        {
            this._headsCount = headsCount;
            return this;
        }

        public ICoinFlipModificationBuilder WithFlipResults(string flipResults)
        {
            this._flipResults = flipResults;
            return this;
        }

        public ICoinFlipModificationBuilder WithFinalFlipResults(string finalFlipResults)
        {
            this._finalFlipResults = finalFlipResults;
            return this;
        }

        public ICoinFlipModificationBuilder WithStayOpen(bool stayOpen)
        {
            this._stayOpen = stayOpen;
            return this;
        }

        public ICoinFlipModificationBuilder WithFlipUntil(bool flipUntil)
        {
            this._flipUntil = flipUntil;
            return this;
        }

        public ICoinFlipModificationBuilder WithUseP1Coin(bool useP1Coin)
        {
            this._useP1Coin = useP1Coin;
            return this;
        }

        public ICoinFlipModificationBuilder WithUiMessageOverride(string uiMessageOverride)
        {
            this._uiMessageOverride = uiMessageOverride;
            return this;
        }
    }

    /// <summary>
    /// Captures the shared context once so each Create call only has to add the current process
    /// ids.
    /// </summary>
    public class CoinFlipModificationBuilderFactory : IActionModificationBuilderFactory<ICoinFlipModificationBuilder,CoinFlipModification>
    {
        private readonly MatchAction _parentAction;
        private readonly MatchEntity _selfEntity;
        private readonly StateInformation _stateInformation;

        public CoinFlipModificationBuilderFactory(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            _stateInformation = stateInformation;
            _selfEntity = selfEntity;
            _parentAction = parentAction;
        }

        /// <summary>
        /// Reads the current action twice from the operation, so that action must exist at this
        /// point. The ids are taken when Create runs, not when the factory is built.
        /// </summary>
        public ICoinFlipModificationBuilder Create()
        {
            return new CoinFlipModificationBuilder(_parentAction, _selfEntity, _stateInformation,_stateInformation.matchOperation.GetCurrentAction().actionProcessID,_stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID());
        }
    }
}
