/*
 * Offers a player a choice among text options and returns the chosen one. If a selection with
 * variableSelectionSettings.selectionID already exists and is a TextSelection, its chosen string
 * is returned. Otherwise the options come from stringVarOptions, a selection built by the
 * overridable GetVariableSelection is queued, and an empty string is returned for now.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic {
    [Serializable]
    public class OptionSelectionStringVariable : StringVariable {
        [JsonProperty]
        public VariableSelectionSettings variableSelectionSettings;

        [JsonProperty]
        public StringVariableTotal stringVarOptions = new StringVariableTotal();

        public override string GetValue(MatchEntity selfEntity, StateInformation stateInformation) {
            PlayerSelection playerSelection = stateInformation.matchOperation.GetPlayerSelectionByID(variableSelectionSettings.selectionID, -1);
            if (playerSelection != null) {
                if (playerSelection.variableSelection is TextSelection selection) {
                    return selection.GetStrValue();
                }
            }

            List<string> selectionValues = new List<string>();
            string availableValues = stringVarOptions?.GetValue(selfEntity, stateInformation) ?? "";
            // Brackets are stripped and empty pieces dropped, so "[a];;[b]" becomes the two
            // options a and b.
            availableValues = availableValues.Replace("[", "").Replace("]", "");
            selectionValues.AddRange(availableValues.Split(';', StringSplitOptions.RemoveEmptyEntries));

            if (selectionValues.Count == 0) return "";

            // Sets the method on the settings object held by this variable, so the change persists
            // on it.
            variableSelectionSettings.selectionMethod = VariableSelectionSettings.SelectionMethod.Text;

            VariableSelection curSelection = GetVariableSelection(selfEntity, stateInformation, selectionValues);
            // When that player's input is blocked, nothing is queued.
            if (stateInformation.PlayerInputIsBlocked(curSelection.forPlayer1)) return "";

            stateInformation.matchOperation.AddSelection(curSelection);
            return "";
        }

        protected virtual TextSelection GetVariableSelection(MatchEntity selfEntity, StateInformation stateInformation, List<string> selectionValues) {
            return new TextSelection(selectionValues, variableSelectionSettings, selfEntity, stateInformation);
        }
    }
}
