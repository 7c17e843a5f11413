using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
    /// <summary>
    /// A SubActionSucceededConditional is meant to query if the subAction at the referenced index has succeeded or not
    /// Succeeding means that a Check returned TRUE
    /// If no Checks exist, then TRUE is the default success state
    /// </summary>
    [Serializable]
    public class SubActionSuccessState : ConditionalVariable
    {
        #region Properties

        /// <summary>
        /// The index into subActions collection that this Conditional will reference
        /// </summary>
        [JsonProperty]
        public int comparedIndex;

        #endregion
        
        /// <summary>
        /// Evaluates this ConditionalVariable based on whether subAction at specified index has succeeded
        /// </summary>
        /// <returns></returns>
        public override ConditionalVariableValue EvaluateConditionalVariable(MatchEntity selfEntity, StateInformation stateInformation)
        {
            // The current action must exist; a comparedIndex out of range is handled only by
            // GetSubActionSuccess.
            QueuedAction currentAction = stateInformation.matchOperation.GetCurrentAction();
            bool successValue = currentAction.GetSubActionSuccess(comparedIndex);
            
            // conditionalResult FALSE asks whether the sub-action did not succeed.
            return new ConditionalVariableValue(conditionalResult == ConditionalResult.TRUE ? successValue : !successValue);
        }

        public override List<Tuple<string, string>> GetLocParams(string filteredObjectName)
        {
            return new List<Tuple<string, string>>();
        }

    }
}
