/*
 * Carries one client UI trigger: a trigger key with an integer value and body text, localization
 * parameter pairs, and flags saying which players see it. The constructors chain toward the
 * id-based one that sets every field. The shortest adds an empty parameter list, the next turns
 * the action into its guid and the origin into its id. The state-information one takes the origin
 * position and process ids from the match operation's current action.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MatchLogic
{
    /// <summary>
    /// Holds the UI trigger data for the CreateUITrigger action.
    /// </summary>
    [System.Serializable]
    public class CreateUITriggerModification : ActionModification
    {
        [JsonProperty] public bool revealToP1;
        [JsonProperty] public bool revealToP2;
        /// <summary>
        /// Created here so the constructor can set its fields directly.
        /// </summary>
        [JsonProperty] public UITriggerDelta uiTriggerDelta = new UITriggerDelta();

        /// <summary>
        /// Replaced by the list passed to the constructor, so the modification holds the caller's
        /// list object itself.
        /// </summary>
        [JsonProperty] public List<Tuple<string, string>> locParams = new List<Tuple<string, string>>();

        /// <summary>
        /// Serialization Constructor! Do NOT use this to create new Modifications!
        /// </summary>
        [JsonConstructor]
        public CreateUITriggerModification() : base() { }

        public CreateUITriggerModification(MatchAction modificationAction, MatchEntity modificationOrigin, BoardPos modOriginPos, string actionProcessID, string subActionProcessID, bool revealToP1, bool revealToP2,ClientTrigger triggerKey, int value, string body)
            : this(modificationAction, modificationOrigin, modOriginPos, actionProcessID, subActionProcessID, revealToP1, revealToP2, triggerKey, value, body, new List<Tuple<string, string>>())
        {
        }

        public CreateUITriggerModification(MatchAction modificationAction, MatchEntity modificationOrigin, BoardPos modOriginPos, string actionProcessID, string subActionProcessID, bool revealToP1, bool revealToP2, ClientTrigger triggerKey, int value, string body, List<Tuple<string, string>> locParams)
            : this(modificationAction.GetActionGUID(), modificationOrigin.entityID, modOriginPos, actionProcessID, subActionProcessID, revealToP1, revealToP2, triggerKey, value, body, locParams)
        {
        }

        public CreateUITriggerModification(string modificationActionGuid, string modificationOriginEntityId, BoardPos modOriginPos, string actionProcessID, string subActionProcessID, bool revealToP1, bool revealToP2, ClientTrigger triggerKey, int value, string body, List<Tuple<string, string>> locParams)
            : base(modificationActionGuid, modificationOriginEntityId, actionProcessID, subActionProcessID, modOriginPos, null)
        {
            this.revealToP1 = revealToP1;
            this.revealToP2 = revealToP2;
            this.uiTriggerDelta.triggerKey = triggerKey;
            this.uiTriggerDelta.value = value;
            this.uiTriggerDelta.body = body;
            this.locParams = locParams;
        }

        /// <summary>
        /// Needs a current action on stateInformation's match operation, which it reads twice to
        /// get the process ids.
        /// </summary>
        public CreateUITriggerModification(StateInformation stateInformation, string modificationActionGuid, string modificationOriginEntityId, bool revealToP1, bool revealToP2, ClientTrigger triggerKey, int value, string body, List<Tuple<string, string>> locParams)
            :this(modificationActionGuid, modificationOriginEntityId, stateInformation.actionOriginPos, stateInformation.matchOperation.GetCurrentAction().actionProcessID, stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID(), revealToP1, revealToP2, triggerKey, value, body, locParams)
        {
        }

        [System.Serializable]
        public class UITriggerDelta
        {
            [JsonProperty, DefaultValue(ClientTrigger.ShowMessageBar)] public ClientTrigger triggerKey;
            [JsonProperty] public int value;
            /// <summary>
            /// Starts empty, which Print treats as nothing to show when not verbose.
            /// </summary>
            [JsonProperty] public string body = "";

            /// <summary>
            /// When not verbose, the value is left out if it equals -1 and the body if it is empty.
            /// Example: key ShowMessageBar, value -1 and body "" print only "TriggerKey:
            /// ShowMessageBar", while value 3 adds "\nValue: 3".
            /// </summary>
            public string Print(bool verbose)
            {
                return $"TriggerKey: {triggerKey}" +
                        (verbose || value != -1
                            ? $"\nValue: {value}" : string.Empty) +
                        (verbose || !body.Equals("")
                            ? $"\nBody: {body}" : string.Empty);
            }
        }

        /// <summary>
        /// Each reveal-flag line appears only when verbose is set or the flag is true. The trigger
        /// text is trimmed and its lines are tab-indented under the UiTriggerDelta header.
        /// </summary>
        public override string PrintInheritor(MatchBoard board, bool verbose)
        {
            return
                $"{(verbose || this.revealToP1 ? $"RevealToP1: {this.revealToP1}\n" : string.Empty)}" +
                $"{(verbose || this.revealToP2 ? $"RevealToP2: {this.revealToP2}\n" : string.Empty)}" +
                                "UiTriggerDelta:\n\t" + this.uiTriggerDelta.Print(verbose).Trim().Replace("\n", "\n\t");
        }
    }
}
