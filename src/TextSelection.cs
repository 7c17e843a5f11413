/*
 * Defines a player choice among text options and the shared machinery behind such choices, plus a
 * rule check over conditions. The TextSelection constructor classifies the options as
 * rock-paper-scissors, energy types or default. It stores the settings and then runs the
 * VariableSelection helpers, which set card focus, the selecting player, the selection method and
 * localization params. The result is read through Validate, GetStrValue and
 * GetSelectionResultModification, and AI, timeout and auto paths can fill selectedIndex.
 * VariableSelectionSettings holds the per-selection configuration and a GUID id. GameRule decides
 * whether a rule of a given type holds, combining its conditions with AND or OR.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MatchLogic
{
    
    [System.Serializable]
    public class TextSelection : VariableSelection
    {        
        /// <summary>
        /// An exclusive upper bound on the integer value of EnergyType. The enum is walked from
        /// Colorless up to, but not including, this value when deciding whether every option names
        /// an energy type.
        /// </summary>
        private const int EnergyTypeCount = 12;

        [JsonProperty]        
        [DefaultValue(SelectionType.Default)]
        public SelectionType selectionType;

        [JsonProperty]
        public List<string> options = new List<string>();
        
        /// <summary>
        /// -1 means nothing has been chosen yet. Validate fails for it, so GetStrValue returns
        /// null.
        /// </summary>
        [JsonProperty]
        [DefaultValue(-1)]
        public int selectedIndex = -1;

        /// <inheritdoc />
        [JsonConstructor]
        public TextSelection()
        {        
        }
                    
        /// <summary>
        /// Initializes the selection with the given parameters.
        /// </summary>
        public TextSelection(List<string> options, VariableSelectionSettings selectionSettings, MatchEntity parentEntity, StateInformation stateInformation)
        {
            // The caller's list is stored by reference, not copied.
            this.options = options;
            
            // Initialize selection type specially -- may be overridden below.
            selectionType = SelectionType.Default;

            // A null or empty option list keeps the Default type.
            if (options != null && options.Count > 0)
            {
                // The rock-paper-scissors check runs first. A single matching option is enough,
                // even when the other options are energy names.
                if (options.Contains("option_rock") || options.Contains("option_paper") || options.Contains("option_scissors"))
                {
                    selectionType = SelectionType.RockPaperScissors;
                }
                else
                {
                    bool selectionIsEnergySelection = true;
                    
                    HashSet<string> energyTypes = new HashSet<string>();
                    for (EnergyType energyType = EnergyType.Colorless; (int)energyType < EnergyTypeCount; energyType++)
                    {
                        energyTypes.Add(energyType.ToString());
                    }

                    // Every option must be an energy type name. For example, ["Colorless"] becomes
                    // an energy selection, while ["Colorless", "Skip"] stays Default.
                    foreach (string option in options)
                    {
                        if (!energyTypes.Contains(option))
                        {
                            selectionIsEnergySelection = false;
                            break;
                        }
                    }

                    if (selectionIsEnergySelection)
                    {
                        selectionType = SelectionType.EnergySelection;
                    }
                }
            }

            // The settings must be assigned before the helpers below, which all read
            // variableSelectionSettings. SetSelectionMethod must come before SetTextLocParams,
            // because SetTextLocParams checks selectionMethod.
            subActionType = stateInformation.currentAction.GetSubActionType();
            variableSelectionSettings = selectionSettings;
            
            DetermineCardFocus(parentEntity, stateInformation);
            DetermineSelectionPlayer(parentEntity, stateInformation);
            SetSelectionMethod(parentEntity, stateInformation);
            SetTextLocParams(parentEntity, stateInformation);
        }

        public override bool Validate()
        {
            // A choice is valid only when the index is in range and the option at that index is
            // not the removed-option marker.
            return selectedIndex >= 0 && selectedIndex < options.Count && options[selectedIndex] != "REMOVED_OPTION";
        }

        public override bool PerformAutoSelection(StateInformation stateInformation)
        {
            // Text selections never resolve on their own, so a player, the AI or a timeout must
            // choose.
            return false;
        }

        public override void TimeOutAutoSelection()
        {
            // A timeout always picks the first option, whatever its content.
            selectedIndex = 0;
        }

        public override void AISelection(MatchBoard board)
        {                        
            // Picks uniformly over the options not marked "REMOVED_OPTION", or over all options
            // when every one is marked. With zero options Next(0, 0) returns 0, which is out of range.
            var random = new Random();
            var keptIndices = Enumerable.Range(0, options.Count).Where(i => options[i] != MatchUtils.REMOVED_OPTION).ToList();
            var randomIndex = keptIndices.Count > 0 ? keptIndices[random.Next(0, keptIndices.Count)] : random.Next(0, options.Count);
            
            // Check if the options are ["option1_yes", "option2_no"], in which case we always pick the first option.
            // Obviously, this is very much a hack, but I don't see a neat way to do this by overriding the mulligan selection
            // behavior, so here we are.
            if (options.Count == 2 && options[0].Equals("option1_yes"))
            {
                randomIndex = 0;
            }

            // Both the random pick and the first-option override end here.
            selectedIndex = randomIndex;
        }

        /// <summary>
        /// For a Number selection, the first and last options are published as the range. For
        /// example, ["1","2","3"] gives selection0_min "1" and selection0_max "3". The overrides
        /// then edit the list before SetParams appends everything to locParams.
        /// </summary>
        private void SetTextLocParams(MatchEntity parentEntity, StateInformation stateInformation)
        {
            // Add selection default params
            List<Tuple<string,string>> locParamsToAddToSelection = new List<Tuple<string,string>>();
            if (selectionMethod == VariableSelectionSettings.SelectionMethod.Number && options.Count > 0)
            {
                locParamsToAddToSelection.Add(new Tuple<string, string>("selection0_min", options[0]));
                locParamsToAddToSelection.Add(new Tuple<string, string>("selection0_max", options[options.Count-1]));
            }
            
            // Add selection specific params
            foreach (LocDynamicVariableOverride overrideData in variableSelectionSettings.locDynamicVariableOverrides)
            {
                overrideData.OverrideLocParams(locParamsToAddToSelection);
            }
            SetParams(locParamsToAddToSelection, parentEntity, stateInformation);
        }

        /// <summary>
        /// Copies the method from the settings. Both parameters are unused.
        /// </summary>
        public void SetSelectionMethod(MatchEntity parentEntity, StateInformation stateInformation)
        {            
            selectionMethod = variableSelectionSettings.selectionMethod;
        }

        /// <summary>
        /// A text choice refers to no entities.
        /// </summary>
        internal override List<string> GetReferencedEntities()
        {
            return new List<string>();
        }

        public int GetIndexValue()
        {
            return selectedIndex;
        }
        
        /// <summary>
        /// Returns null whenever Validate fails, including before any choice is made. The result
        /// modification then carries null.
        /// </summary>
        public string GetStrValue()
        {
            return Validate() ? options[selectedIndex] : null;
        }

        public override void MatchInputUpdateSimulation(MatchOperation operation, StateInformation stateInformation,
            ref List<ActionModification> actionModifications)
        {
            // generic text selection does not have simulation considerations.
        }
        
        /// <summary>
        /// Converts the chosen string into a modification carrying the detected selectionType and
        /// the selecting player.
        /// </summary>
        public override SelectionResultModification GetSelectionResultModification(string actionGuid, string actionOriginEntityId, string actionProcessId, string subActionProcessId)
        {
            return new TextSelectionResultModification(
                GetStrValue(),
                selectionType,
                SelectingPlayer,                
                actionGuid,
                actionOriginEntityId,
                actionProcessId,
                subActionProcessId);
        }

        /// <summary>
        /// Values are numbered explicitly. Json.NET writes enums as integers by default, so
        /// existing numbers should not change.
        /// </summary>
        public enum SelectionType
        {
            Default = 0,
            MulliganSelection = 1, // Used to handle custom OOTB UI during player mulligan.
            NumberSelectionRoller = 2,
            EnergySelection = 3, // Used to colorize the energy buttons when doing an energy selection.
            RockPaperScissors = 4,
            QuizSelection = 5, // Used to Quiz vs. normal red toggle buttons on destroy confirmation.
        }
    }

    /// <summary>
    /// The base for player selections. It holds the serialized settings, localization params and
    /// card focus, and derived classes supply validation and the automatic choice paths.
    /// </summary>
    [System.Serializable]
    public abstract class VariableSelection
    {
        #region Public Types and Members

        [JsonProperty]
        public VariableSelectionSettings variableSelectionSettings = new VariableSelectionSettings();

        [JsonProperty]
        public SubAction.SubActionType subActionType;

        [JsonProperty]
        public List<Tuple<string, string>> locParams = new List<Tuple<string, string>>();

        [JsonProperty]
        [DefaultValue(VariableSelectionSettings.SelectionMethod.Default)]
        public VariableSelectionSettings.SelectionMethod selectionMethod;

        [JsonProperty]
        public List<string> overrideCardFocus = new List<string>();
                
        public abstract bool Validate();

        public abstract bool PerformAutoSelection(StateInformation stateInformation);
        
        public abstract void TimeOutAutoSelection();
        
        public abstract void AISelection(MatchBoard board);
        
        public abstract void MatchInputUpdateSimulation(MatchOperation operation, StateInformation stateInformation , ref List<ActionModification> actionModifications);

        internal abstract List<string> GetReferencedEntities();

        #endregion Public Types and Members

        #region Private Members

        /// <summary>
        /// Set by DetermineSelectionPlayer and serialized, so SelectingPlayer can be derived again
        /// after a round trip.
        /// </summary>
        [JsonProperty]
        public bool forPlayer1 { get; protected set; }

        /// <summary>
        /// The player for which this selection applies.
        /// </summary>
        [JsonIgnore]
        public PlayerNumber SelectingPlayer =>
            forPlayer1 ? PlayerNumber.Player1 : PlayerNumber.Player2;
        
        #endregion

        #region Helpers

        /// <summary>
        /// The factory returns an evaluator for the configured player subset. That evaluator
        /// decides, from the parent entity and state, whether Player1 is the one choosing.
        /// </summary>
        protected void DetermineSelectionPlayer(MatchEntity parentEntity, StateInformation stateInformation)
        {
            var entityCategoryPlayerSubsetEvaluatorFactory = new EntityCategoryPlayerSubsetEvaluatorFactory();
            var entityCategoryPlayerSubsetEvaluator = entityCategoryPlayerSubsetEvaluatorFactory.GetEntityCategoryPlayerSubsetEvaluator(variableSelectionSettings.selectionPlayer);
            forPlayer1 = entityCategoryPlayerSubsetEvaluator.CorrespondsToPlayer1(parentEntity, stateInformation);
        }

        /// <summary>
        /// Returns early without a focus grouping or state. Only CardEntity results are added, by
        /// entity id. When the grouping yields nothing, focus falls back to the parent of the
        /// current effect check, if there is one.
        /// </summary>
        protected void DetermineCardFocus(MatchEntity parentEntity, StateInformation stateInformation)
        {
            if(variableSelectionSettings.clientCardFocusTargets == null) { return; }
            if(stateInformation == null) { return; }
            var list = variableSelectionSettings.clientCardFocusTargets.GetEntities(parentEntity, stateInformation);
            if(list.Count > 0)
            {                
                foreach(var entity in list)
                {
                    if(entity is CardEntity card)
                    {
                        overrideCardFocus.Add(card.entityID);
                    }
                }
            }
            else
            {
                if(stateInformation.currentEffectCheck != null)
                    overrideCardFocus.Add(stateInformation.currentEffectCheck.parent.entityID);
            }

        }

        /// <summary>
        /// With state present, it adds the current action's GUID param, then the referenced
        /// action's source id and name, then the sub-action params. After that comes the selected
        /// card's source id when the previous selection was an EntitySelection. The parent entity's
        /// card GUID param is always added last. Everything is appended to locParams without
        /// clearing it.
        /// </summary>
        protected void SetParams(List<Tuple<string,string>> locParamsToAddToSelection, MatchEntity parentEntity, StateInformation stateInformation)
        {
            // Add selection card name params
            var locParamProvider = new LocParameterProvider();
            if (stateInformation != null )
            {
                var queuedAction = stateInformation.currentAction;

                if (queuedAction != null)
                {
                    // Add params from the current queued action.
                    locParamsToAddToSelection.Add(locParamProvider.GetActionGuidParam(queuedAction.matchAction));
                    // The source id and name come from the action looked up by actionReferenceId,
                    // while the GUID param above comes from queuedAction.matchAction.
                    var matchAction = stateInformation.matchOperation.workingBoard.GetActionByGUID(queuedAction.actionReferenceId);
                    locParamsToAddToSelection.Add(locParamProvider.GetActionSourceIdParam(matchAction));
                    locParamsToAddToSelection.Add(locParamProvider.GetActionNameParam(matchAction));
                    locParamsToAddToSelection.AddRange(locParamProvider.GetSubActionLocParams(queuedAction.GetCurrentSubAction().subAction));
                }

                // Add having selected card source id as param, it if is an entity selection
                EntitySelection selection = stateInformation.matchOperation.GetPreviousSelection()?.variableSelection as EntitySelection;
                if (selection != null)
                {
                    if (locParamProvider.TryGetSelectedCardSourceIdParam(selection, stateInformation.matchOperation.workingBoard.AllEntityList(), out var cardSourceIdParam))
                    {
                        locParamsToAddToSelection.Add(cardSourceIdParam);
                    }
                }
            }
            
            // Parent entity params
            locParamsToAddToSelection.Add(locParamProvider.GetActionCardGuidParam(parentEntity));

            // Add loc params to selection.
            locParams.AddRange(locParamsToAddToSelection);
        }

        /// <summary>
        /// True only when plLocID is non-empty. The default "" gives false.
        /// </summary>
        public bool HasLocId()
        {
            return !string.IsNullOrEmpty(GetLocId());
        }
        
        public virtual string GetLocId()
        {
            // Returns null when the settings are null, and HasLocId treats that as no id.
            return variableSelectionSettings?.plLocID;
        }

        #endregion

        #region Match Input Update & Match Processing
        
        /// <summary>
        /// The base returns null, meaning no modification.
        /// </summary>
        public virtual SelectionResultModification GetSelectionResultModification(string actionGuid, string actionOriginEntityID, string actionProcessID, string subActionProcessID)
        {
            // Derived classes should override and translate their selection to a post-processing modification that
            // mutates the action after all processing has settled (but it's still a player selection).
            // For example: energy value scaling effects from energy selections.
            return null;
        }
        #endregion
    }

    [System.Serializable]
    public class VariableSelectionSettings
    {
        #region Public Types and Members
       
        public enum SelectionMethod
        {
            NONE = -1,
            Default = 0,
            Pile = 1,
            Hand = 2,
            Board = 3,
            Attached = 4,
            Reparent = 5,
            Text = 6,
            Coin = 7,
            ReparentDamage = 8,
            Prize = 9,
            Number = 10,
            Action = 11,
            BoardAttached = 12,
            DragActive = 13,
            Quiz = 14,
            AttachFromPile = 15,
            SelectReparentEntitiesFromEntitySlots = 16,
            SelectReparentDestinationsFromEntityReparentSource = 17,
        }

        [JsonProperty]
        [DefaultValue(EntityCategoryPlayerSubset.Both)]
        public EntityCategoryPlayerSubset selectionPlayer;

        [JsonProperty]
        public bool ignoreOpponentMessaging;

        [JsonProperty]
        public bool keepOpenThroughFlaggedInterrupts;

        /// <summary>
        /// Json.NET can set this private setter because the property is marked JsonProperty, so a
        /// stored id replaces the one generated in the constructor.
        /// </summary>
        [JsonProperty]
        public string selectionID { get; private set; }

        [JsonProperty]
        public string plLocID = "";

        [JsonProperty]
        public List<LocDynamicVariableOverride> locDynamicVariableOverrides = new List<LocDynamicVariableOverride>();

        [JsonProperty]
        public EntityGrouping clientCardFocusTargets = new EntityGrouping();

        [JsonProperty]
        [DefaultValue(SelectionMethod.NONE)]
        public SelectionMethod selectionMethod = SelectionMethod.NONE;

        #endregion

        #region Construction

        /// <inheritdoc />
        [JsonConstructor]
        public VariableSelectionSettings()
        {
            // Each new instance, including one created for deserialization, gets a fresh GUID
            // here.
            SetID();
        }
        
        #endregion
        
        #region Private Members
               
        public void SetID()
        {
            // Keeps an existing id, so calling SetID again never changes it.
            if (string.IsNullOrEmpty(selectionID))
            {
                selectionID = Guid.NewGuid().ToString();
            }
        }
        #endregion
    }
    
    [System.Serializable]
    public class GameRule
    {
        #region Public Types and Members

        [JsonProperty]
        [DefaultValue(RuleType.Attack)]
        public RuleType ruleType;

        [JsonProperty]
        public EntityGrouping ruleTarget;

        [JsonProperty]
        [DefaultValue(GameMode.Standard)]
        public GameMode gameMode;

        [JsonProperty]
        public bool mustPass;

        [JsonProperty]
        public List<ConditionalVariable> conditions = new List<ConditionalVariable>();

        [JsonProperty]
        public bool orConditions;

        [JsonProperty]
        public string ruleGuid;

        [JsonProperty]
        public string ruleName = "";

        #endregion

        #region Construction
     
        /// <inheritdoc />
        [JsonConstructor]
        public GameRule()
        {
            // Each rule gets a new GUID and an empty target grouping. Deserialized values can
            // replace both.
            ruleGuid = Guid.NewGuid().ToString();
            ruleTarget = new EntityGrouping();
        }
        #endregion

        #region Public Functions
        
        /// <summary>
        /// If the rule type differs, or the target excludes the trigger entity, execution reaches
        /// the final return, so the result is true in AND mode and false in OR mode. Otherwise, in
        /// AND mode the first failing condition returns false. In OR mode the first passing
        /// condition returns true.
        /// </summary>
        public bool IsValid(RuleType ruleType, StateInformation stateInformation)
        {
            if (this.ruleType == ruleType)
            {
                // An empty target location list makes the rule apply to any trigger entity.
                if (ruleTarget.entityLocations.Count == 0 ||
                    ruleTarget.Includes(stateInformation.triggerEvent.triggerEntity, stateInformation.matchOperation.workingBoard.boardEntity, stateInformation))
                {
                    // For example, with conditions [fail, pass]: AND mode returns false at the
                    // first condition, while OR mode logs that failure and returns true at the
                    // second. With no conditions, AND gives true and OR gives false.
                    for (int i = 0; i < conditions.Count; i++)
                    {
                        if (!conditions[i].EvaluateConditionalVariable(stateInformation.matchOperation.workingBoard.boardEntity, stateInformation).isTrue)
                        {
                            // Every failing condition is logged in OR mode, but in AND mode only
                            // the first one is logged before returning.
                            PelnetorServiceLogger.Log($"\tFailed conditions[{i}]  for rule: {ruleName}" + "notes:" + conditions[i].notes, PelnetorServiceLogger.LogLevel.LOG);
                            if (!orConditions)
                            {
                                return false;
                            }
                        }
                        else if (orConditions)
                        {
                            return true;
                        }
                    }
                }
            }
            // if no matching conditions, return false.  Otherwise return true.
            return !orConditions;
        }

        #endregion
    }
}
