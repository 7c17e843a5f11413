/*
 * Works like its base text-option selection, but builds a CoinFlipContextualTextSelection that
 * also receives the match's current coin-flip state from GetCoinFlipState.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class CoinFlipContextualOptionSelectionStringVariable : OptionSelectionStringVariable
    {
        protected override TextSelection GetVariableSelection(MatchEntity selfEntity, StateInformation stateInformation, List<string> selectionValues) {
            return new CoinFlipContextualTextSelection(stateInformation.matchOperation.GetCoinFlipState(), selectionValues, variableSelectionSettings, selfEntity, stateInformation);
        }
    }
}
