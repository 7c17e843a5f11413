/*
 * Moves the current action's process index to a chosen subaction position, in one of three modes.
 * LEGACY uses the evaluated switch value as an index into subActionIndex. CaseValue tests that
 * value against each GoToSwitchCase in list order. CaseConditions takes the first case whose
 * conditions pass together with the subaction's own conditions. RunSubAction returns true only
 * when it has set a new process index.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.ComponentModel;

namespace MatchLogic
{
    /// <summary>
    /// One case: CaseValue tests the switch value against switchValue using conditionalType,
    /// CaseConditions tests conditions instead, and a match in either mode jumps to jumpTo.
    /// </summary>
    public class GoToSwitchCase
    {
        [JsonProperty]
        public int switchValue = 0;

        [JsonProperty]
        [DefaultValue(NumberConditional.ConditionalType.Equal)]
        public NumberConditional.ConditionalType conditionalType;

        [JsonProperty]
        public int jumpTo = 0;

        [JsonProperty]
        public List<ConditionalVariable> conditions = new List<ConditionalVariable>();
    }

    [Serializable]
    public class GoToSwitchSubAction : SubAction
    {
        [JsonProperty]
        public NumberVariableTotal switchValue = new NumberVariableTotal();

        /// <summary>
        /// LEGACY jump table indexed by the switch value. Example: value 2 with [4, 7, 9] jumps to
        /// 9; value 3 or -1 is out of range and the run returns false.
        /// </summary>
        [JsonProperty]
        public List<int> subActionIndex = new List<int>();

        [JsonProperty]
        public List<GoToSwitchCase> switchCases = new List<GoToSwitchCase>();

        [JsonProperty]
        [DefaultValue(GoToSwitchType.LEGACY)]
        public GoToSwitchType switchType;

        /// <summary>
        /// When set, the latest selection is cleared before the jump is chosen; in CaseConditions
        /// mode this also requires doesNotInterruptSelection.
        /// </summary>
        [JsonProperty]
        public bool clearLatestSelection = false;

        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            if (switchType == GoToSwitchType.LEGACY || switchType == GoToSwitchType.CaseValue)
            {
                // A null switchValue counts as 0, which in LEGACY mode selects the first entry of
                // subActionIndex.
                var switchIndex = switchValue?.GetValue(selfEntity, stateInformation) ?? 0;
                // If evaluating the value leaves the operation waiting for input, false is
                // returned before any clearing or jump.
                if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                {
                    return false;
                }

                if (clearLatestSelection)
                {
                    stateInformation.matchOperation.ClearLatestSelection();
                }

                if (switchType == GoToSwitchType.LEGACY)
                {
                    if (switchIndex < 0 || switchIndex >= subActionIndex.Count)
                    {
                        return false;
                    }

                    stateInformation.matchOperation.GetCurrentAction().SetCurrentProcessIndex(subActionIndex[switchIndex]);
                    return true;
                }

                // In CaseValue mode, -1 jumps to the last case's jumpTo without testing its
                // conditional.
                if (switchIndex == -1)
                {
                    stateInformation.matchOperation.GetCurrentAction().SetCurrentProcessIndex(switchCases[switchCases.Count - 1].jumpTo);
                    return true;
                }

                // Cases are tested in list order and the first match wins. Example with cases
                // (LessThan 3, jump 5) and (Equal 3, jump 8): value 2 jumps to 5, value 3 jumps to
                // 8, and value 4 matches nothing, so the run returns false.
                foreach (var switchCase in switchCases)
                {
                    var switchBool = false;
                    switch (switchCase.conditionalType)
                    {
                        case NumberConditional.ConditionalType.LessThan:
                            switchBool = switchIndex < switchCase.switchValue;
                            break;
                        case NumberConditional.ConditionalType.LessThanEqual:
                            switchBool = switchIndex <= switchCase.switchValue;
                            break;
                        case NumberConditional.ConditionalType.GreaterThan:
                            switchBool = switchIndex > switchCase.switchValue;
                            break;
                        case NumberConditional.ConditionalType.GreaterThanEqual:
                            switchBool = switchIndex >= switchCase.switchValue;
                            break;
                        case NumberConditional.ConditionalType.Equal:
                            switchBool = switchIndex == switchCase.switchValue;
                            break;
                        case NumberConditional.ConditionalType.NotEqual:
                            switchBool = switchIndex != switchCase.switchValue;
                            break;
                        // A NONE case never matches.
                        case NumberConditional.ConditionalType.NONE:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(switchCase.conditionalType),
                                            "Unhandled Conditional of type: " + switchCase.conditionalType.ToString());
                    }

                    if (switchBool)
                    {
                        stateInformation.matchOperation.GetCurrentAction().SetCurrentProcessIndex(switchCase.jumpTo);
                        return true;
                    }
                }
            }
            else if (switchType == GoToSwitchType.CaseConditions)
            {
                if (clearLatestSelection && doesNotInterruptSelection)
                {
                    stateInformation.matchOperation.ClearLatestSelection();
                }

                foreach (GoToSwitchCase switchCase in switchCases)
                {
                    // The subaction's own conditions are checked again for every case, so if they
                    // fail no case can be taken; otherwise the first case whose own conditions
                    // also pass wins.
                    if (!MatchUtils.AnyConditionalVariablesFailed(selfEntity, stateInformation, conditions) &&
                        !MatchUtils.AnyConditionalVariablesFailed(selfEntity, stateInformation, switchCase.conditions))
                    {
                        stateInformation.matchOperation.GetCurrentAction().SetCurrentProcessIndex(switchCase.jumpTo);
                        return true;
                    }
                }
            }
            return false;
        }

        internal override List<Tuple<string, string>> GetLocParams()
        {
            return new List<Tuple<string, string>>();
        }

        public override SubActionType GetSubActionType()
        {
            return SubActionType.GoToSwitch;
        }

        // GoToSwitchType exists to decriminate switch types at the GoToSwitchSubAction level to enable different behavior
        // while the LEGACY and CaseValue types exist to decriminate switch types at the SwitchCase list level to share functionality
        public enum GoToSwitchType
        {
            LEGACY, // This was the original Switch subaction, which only uses an index to jump to a subaction list index.
            CaseValue, // This is the new type of Switch subaction, which uses a value to jump to a subaction list index.
            CaseConditions // This is the newest Switch subaction, which uses a list of conditions to jump to a subaction list index.
        }
    }
}
