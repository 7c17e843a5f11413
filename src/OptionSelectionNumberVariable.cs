/*
 * Turns a player choice into a number over two evaluations. If the operation already holds a
 * selection with this settings' ID, the answer is read back. That answer is the parsed number for
 * number-range and HP-quiz selections and the chosen index otherwise. If there is no such
 * selection, the choices for the selection type are built and a TextSelection is registered on the
 * operation, returning 0, or -1 when input is blocked for that player. The settings' selection
 * method is overwritten to suit each type before the selection is built.
 */
namespace MatchLogic {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    using JetBrains.Annotations;

    using Newtonsoft.Json;

    [Serializable]
    public class OptionSelectionNumberVariable : NumberVariable {
        public enum SelectionType {
            NONE = 0,
            NumberRange = 2,
            Strings = 3,
            Coin = 4,
            PreviousInput = 5,
            QuizChoicesHP = 6,
        }

        /// <summary>
        /// Shared with the registered selection: its ID links a later evaluation to the answer, and
        /// GetVariableValue overwrites its method.
        /// </summary>
        [JsonProperty]
        public VariableSelectionSettings variableSelectionSettings;

        [JsonProperty]
        [DefaultValue(SelectionType.NumberRange)]
        public SelectionType selectionType;

        [JsonProperty]
        public NumberVariableTotal numberRangeMin = new NumberVariableTotal();

        [JsonProperty]
        public NumberVariableTotal numberRangeMax = new NumberVariableTotal();

        [JsonProperty]
        public NumberVariableTotal numberOfTotalChoices;

        [JsonProperty]
        public StringVariableTotal stringVarOptions = new StringVariableTotal();

        /// <summary>
        /// For NumberRange this decides whether max is a choice; for the HP quiz it widens the
        /// range by 10 so that max can be drawn.
        /// </summary>
        [JsonProperty]
        public bool maxInclusive = true;

        [JsonProperty]
        [DefaultValue(-1)]
        public int prevSubActionIndex = -1;

        [JsonProperty]
        [DefaultValue(-1)]
        public int prevSelectionIndex = -1;

        /// <summary>
        /// HP-quiz values that are always offered, each taking one of the total choice slots before
        /// any random values are drawn.
        /// </summary>
        [JsonProperty]
        public List<NumberVariableTotal> guaranteedChoicesToAdd = new List<NumberVariableTotal>();

        /// <summary>
        /// Used only for the HP-quiz count check.
        /// </summary>
        internal IServiceLogger Logger = PelnetorServiceLogger.Logger;

        [JsonConstructor]
        public OptionSelectionNumberVariable() { }

        public override NumberVariableValue GetVariableValue([NotNull] MatchEntity selfEntity, [NotNull] StateInformation stateInformation) {
            PlayerSelection existingSelection = stateInformation.matchOperation.GetPlayerSelectionByID(variableSelectionSettings.selectionID);
            if (existingSelection != null) {
                if (existingSelection.variableSelection is TextSelection text) {
                    switch (selectionType) {
                        case SelectionType.NumberRange:
                        case SelectionType.QuizChoicesHP:
                            // A text that does not parse leaves the value at 0.
                            int.TryParse(text.GetStrValue(), out var value);
                            return new OptionSelectionNumberVariableValue(value);

                        default:
                            return new OptionSelectionNumberVariableValue(text.GetIndexValue());
                    }
                }
            }

            List<string> selectionValues = new List<string>();
            switch (selectionType) {
                case SelectionType.NONE:
                    return new OptionSelectionNumberVariableValue(0);

                case SelectionType.NumberRange:
                    //always force selection method 
                    variableSelectionSettings.selectionMethod = VariableSelectionSettings.SelectionMethod.Number;
                    // A null total counts as 0. Min 1 and max 3 give "1", "2", "3" when inclusive
                    // and "1", "2" when not; a min above the max gives no choices and so 0.
                    int min = numberRangeMin?.GetValue(selfEntity, stateInformation) ?? 0;
                    int max = numberRangeMax?.GetValue(selfEntity, stateInformation) ?? 0;
                    if (maxInclusive) {
                        for (int i = min; i <= max; i++) {
                            selectionValues.Add(i.ToString());
                        }
                    } else {
                        for (int i = min; i < max; i++) {
                            selectionValues.Add(i.ToString());
                        }
                    }

                    break;

                case SelectionType.Strings:
                    //always force selection method 
                    variableSelectionSettings.selectionMethod = VariableSelectionSettings.SelectionMethod.Text;
                    string options = stringVarOptions?.GetValue(selfEntity, stateInformation) ?? string.Empty;
                    // Brackets are dropped and entries are split on ';' with empties removed, so
                    // "[a;b;;c]" gives a, b and c.
                    options = options.Replace("[", string.Empty).Replace("]", string.Empty);
                    selectionValues.AddRange(options.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                    break;
                case SelectionType.Coin:
                    //always force selection method
                    variableSelectionSettings.selectionMethod = VariableSelectionSettings.SelectionMethod.Coin;
                    string coinOptions = stringVarOptions?.GetValue(selfEntity, stateInformation) ?? string.Empty;
                    coinOptions = coinOptions.Replace("[", string.Empty).Replace("]", string.Empty);
                    selectionValues.AddRange(coinOptions.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                    break;
                case SelectionType.PreviousInput:
                    // Looks up an earlier answer by its selection and sub-action indices; if none
                    // exists, the case ends with no choices and yields 0.
                    PlayerSelection previousSelect = stateInformation.matchOperation.GetPlayerSelectionByIndex(prevSelectionIndex, prevSubActionIndex);
                    if (previousSelect != null) {
                        if (previousSelect.variableSelection is TextSelection prevText) {
                            // A number-range answer gives its number; any other gives its index.
                            if (prevText.selectionMethod != VariableSelectionSettings.SelectionMethod.Number) {
                                return new OptionSelectionNumberVariableValue(prevText.GetIndexValue());
                            }

                            int.TryParse(prevText.GetStrValue(), out var prevValue);
                            return new OptionSelectionNumberVariableValue(prevValue);
                        }

                        // A previous selection that is not text gives 0.
                        return new OptionSelectionNumberVariableValue(0);
                    }

                    break;
                case SelectionType.QuizChoicesHP:
                    CreateHPQuizChoices(selfEntity, stateInformation, selectionValues);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(selectionType), "Unhandled SelectionType: " + selectionType.ToString());
            }

            // No choices means there is nothing to ask, so no selection is registered.
            if (selectionValues.Count == 0) {
                return new OptionSelectionNumberVariableValue(0);
            }

            TextSelection returnSelection = new TextSelection(selectionValues, variableSelectionSettings, selfEntity, stateInformation);
            if (stateInformation.PlayerInputIsBlocked(returnSelection.forPlayer1)) {
                return new OptionSelectionNumberVariableValue(-1);
            }

            // Registered for the player; a later evaluation reads the answer through the ID check
            // at the top of the method.
            stateInformation.matchOperation.AddSelection(returnSelection);
            return new OptionSelectionNumberVariableValue(0);
        }

        /// <summary>
        /// Fills selectionValues with HP quiz answers: guaranteed values first, then distinct
        /// multiples of 10 drawn at random from the range. It then shuffles them all and sets the
        /// quiz method, so the TextSelection built afterwards carries it.
        /// </summary>
        private void CreateHPQuizChoices(MatchEntity selfEntity, StateInformation stateInformation, List<string> selectionValues) {
            int numOfChoices = numberOfTotalChoices.GetValue(selfEntity, stateInformation);

            // Guaranteed values are added until the slots run out; any beyond the total are
            // skipped and later trip the count check.
            foreach (NumberVariableTotal numberVariableTotal in guaranteedChoicesToAdd) {
                if (numOfChoices <= 0) {
                    break;
                }

                NumberVariableValue numVariableValue = numberVariableTotal.GetVariableValue(selfEntity, stateInformation);
                selectionValues.Add(numVariableValue.value.ToString());
                --numOfChoices;
            }

            int min = numberRangeMin.GetValue(selfEntity, stateInformation);
            int max = numberRangeMax.GetValue(selfEntity, stateInformation);

            if (maxInclusive) {
                // Enumerable.Range(min, max - min) stops at max - 1, so adding 10 brings a max
                // that is a multiple of 10 into the range. For example, min 30 and max 60 becomes
                // 70, covering 30 to 69 and keeping 30, 40, 50 and 60.
                max += 10;
            }

            List<int> rangeList = new List<int>();

            // The guard skips empty or reversed ranges, leaving no random candidates.
            if (min != int.MaxValue && max != int.MinValue && min < max) {
                rangeList = System.Linq.Enumerable.Range(min, max - min).Where(number => number % 10 == 0).ToList();
            }

            var rng = new MatchLogic.Utils.SystemRandomNumberGenerator(stateInformation.matchOperation.GetRandomSeed());

            for (int i = 0; i < numOfChoices; i++) {
                if (rangeList.Count == 0) {
                    break;
                }

                int index = rng.GetNextInteger(0, rangeList.Count);
                string value = rangeList[index].ToString();

                // A value already offered is removed and the slot retried, so choices stay
                // distinct; running out of candidates ends the loop early.
                if (selectionValues.Contains(value)) {
                    rangeList.RemoveAt(index);
                    --i;
                    continue;
                }

                selectionValues.Add(value);
                rangeList.RemoveAt(index);
            }

            // After the loop, numOfChoices holds only the random slots, so the expected count adds
            // back every guaranteed value.
            if (selectionValues.Count != numOfChoices + guaranteedChoicesToAdd.Count) {
                Logger.Log($"{nameof(CreateHPQuizChoices)} did not return the correct number of choices. Expected {numOfChoices + guaranteedChoicesToAdd.Count}, got {selectionValues.Count}.", PelnetorServiceLogger.LogLevel.ERROR);
            }

            // Shuffling with a second seeded generator mixes the guaranteed values in among the
            // random ones.
            MatchUtils.ShuffleList(selectionValues, new MatchLogic.Utils.SystemRandomNumberGenerator(stateInformation.matchOperation.RandomSeedGenerator.GetRandomSeed()));
            // Force selection type.
            variableSelectionSettings.selectionMethod = VariableSelectionSettings.SelectionMethod.Quiz;
        }
    }
}
