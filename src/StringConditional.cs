/*
 * Compares two string totals under a chosen comparison type and returns the outcome as a
 * ConditionalVariableValue. EvaluateConditionalVariable resolves both values, replaces missing
 * ones with the V1NULL and V2NULL markers, may return early on private values, then calls
 * StringCompare and inverts its answer when conditionalResult is FALSE. StringCompare strips
 * square brackets and trailing semicolons, treats any value still holding a semicolon as a list,
 * and picks either a plain test or a per-element test based on the type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class StringConditional : ConditionalVariable
    {
        #region Properties

        [JsonProperty]
        public StringVariableTotal stringValue1 = new StringVariableTotal();

        [JsonProperty]
        [DefaultValue(ConditionalType.Equal)]
        public ConditionalType conditionalType;

        [JsonProperty]
        public StringVariableTotal stringValue2 = new StringVariableTotal();

        #endregion

        [JsonConstructor]
        public StringConditional()
        {
        }

        /// <summary>
        /// Evaluates this ConditionalVariable based on simple string comparison
        /// </summary>
        /// <returns></returns>
        public override ConditionalVariableValue EvaluateConditionalVariable(MatchEntity selfEntity, StateInformation stateInformation)
        {
            // A null total and a null result both fall back to empty, and empty is then replaced
            // by the V1NULL marker, which V1IsEmpty and V1NotEmpty test for.
            string value1 = stringValue1?.GetValue(selfEntity, stateInformation) ?? "";
            if (string.IsNullOrEmpty(value1))
            {
                value1 = "V1NULL";
            }

            string value2 = stringValue2?.GetValue(selfEntity, stateInformation) ?? "";
            if (string.IsNullOrEmpty(value2))
            {
                value2 = "V2NULL";
            }

            // During an action outcome with private conditions passed, a value containing PRIVATE
            // makes the result true at once, before any comparison and regardless of
            // conditionalResult.
            if (stateInformation.isActionOutcome && stateInformation.passPrivateConditions)
            {
                if (value1.Contains("PRIVATE") || value2.Contains("PRIVATE"))
                {
                    return new ConditionalVariableValue(true);
                }
            }

            bool evaluation = StringCompare(conditionalType, value1, value2);

            // With conditionalResult FALSE the comparison is negated, so DoesNotEqual under FALSE
            // behaves like Equal under TRUE.
            if (evaluation && conditionalResult == ConditionalResult.TRUE)
            {
                return new ConditionalVariableValue(true);
            }
            if (!evaluation && conditionalResult == ConditionalResult.FALSE)
            {
                return new ConditionalVariableValue(true);
            }
            return new ConditionalVariableValue(false);
        }

        /// <summary>
        /// No localization parameters are produced for this conditional.
        /// </summary>
        public override List<Tuple<string, string>> GetLocParams(string filteredObjectName)
        {
            return new List<Tuple<string, string>>();
        }
        
        #region Helper Methods

        [NonSerialized]
        private const string OPEN_BRACKET = "[";
        [NonSerialized]
        private const string CLOSE_BRACKET = "]";
        [NonSerialized]
        private const string LIST_SEPARATOR = ";";
        
        /// <summary>
        /// Checks the state of a string based on an entered type.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        public static bool StringCompare(ConditionalType type, string value1, string value2)
        {
            //remove [] items from the values
            value1 = value1.Replace(OPEN_BRACKET, string.Empty).Replace(CLOSE_BRACKET, string.Empty);
            value2 = value2.Replace(OPEN_BRACKET, string.Empty).Replace(CLOSE_BRACKET, string.Empty);

            // TrimEnd drops every trailing semicolon, so "[a;b;]" becomes "a;b" and a lone "a;"
            // becomes "a", which no longer counts as a list.
            if (value1.EndsWith(LIST_SEPARATOR))
                value1 = value1.TrimEnd(';');

            if (value2.EndsWith(LIST_SEPARATOR))
                value2 = value2.TrimEnd(';');

            // List detection runs after trimming; a semicolon anywhere else, even a leading one,
            // makes the value a list, and splitting then yields empty elements, such as the first
            // one of ";a".
            bool isV1List = value1.Contains(LIST_SEPARATOR);
            bool isV2List = value2.Contains(LIST_SEPARATOR);

            bool hasValue = false;
            switch (type)
            {
                case ConditionalType.Equal:
                    hasValue = value1.Equals(value2);
                    break;
                case ConditionalType.DoesNotEqual:
                    hasValue = !value1.Equals(value2);
                    break;
                case ConditionalType.Contain:
                    // Substring test in either direction: "fire" and "firefly" match whichever
                    // side holds the longer string.
                    hasValue = value1.Contains(value2) || value2.Contains(value1);
                    break;
                case ConditionalType.DoesNotContain:
                    hasValue = !value1.Contains(value2) && !value2.Contains(value1);
                    break;
                case ConditionalType.V1NotEmpty:
                    // Only value1 is checked, and value2 plays no part in either emptiness type. A
                    // value that is literally V1NULL also counts as empty.
                    hasValue = !value1.Equals("V1NULL");
                    break;
                case ConditionalType.V1IsEmpty:
                    hasValue = value1.Equals("V1NULL");
                    break;
                case ConditionalType.AnyMatch:
                    // BOTH LIST
                    if (isV1List && isV2List)
                    {
                        List<string> v1list = new List<string>(value1.Split(LIST_SEPARATOR[0]));
                        List<string> v2list = new List<string>(value2.Split(LIST_SEPARATOR[0]));
                        // Matching is by substring per element: for "a;bc" against "c;d", "bc"
                        // contains "c", so the result is true. An empty element in the second list
                        // matches any element, since every string contains the empty string.
                        hasValue = v1list.Any<string>(x => v2list.Any<string>(y => x.Contains(y)));
                    }
                    // V1 LIST
                    else if (isV1List && !isV2List)
                    {
                        List<string> v1list = new List<string>(value1.Split(LIST_SEPARATOR[0]));
                        hasValue = v1list.Any<string>(x => x.Contains(value2));
                    }
                    // V2 LIST
                    else if (!isV1List && isV2List)
                    {
                        List<string> v2list = new List<string>(value2.Split(LIST_SEPARATOR[0]));
                        hasValue = v2list.Any<string>(x => value1.Contains(x));
                    }
                    // ELSE NEITHER LIST
                    else if ((!isV1List && !isV2List))
                    {
                        // Unlike Contain, this fallback is one-way: value1 must contain value2.
                        hasValue = value1.Contains(value2);
                    }
                    break;
                    
                case ConditionalType.AnyNotEqual:
                    // BOTH LIST
                    if (isV1List && isV2List)
                    {
                        List<string> v1list = new List<string>(value1.Split(LIST_SEPARATOR[0]));
                        List<string> v2list = new List<string>(value2.Split(LIST_SEPARATOR[0]));
                        // True when any pair differs, so equal lists still pass once they hold two
                        // different elements: "a;b" against "a;b" gives true from the pair a and
                        // b.
                        hasValue = v1list.Any<string>(x => v2list.Any<string>(y => (!x.Equals(y))));
                    }
                    // V1 LIST
                    else if (isV1List && !isV2List)
                    {
                        List<string> v1list = new List<string>(value1.Split(LIST_SEPARATOR[0]));
                        hasValue = v1list.Any<string>(x => (!x.Equals(value2)));
                    }
                    // V2 LIST
                    else if (!isV1List && isV2List)
                    {
                        List<string> v2list = new List<string>(value2.Split(LIST_SEPARATOR[0]));
                        hasValue = v2list.Any<string>(x => (!x.Equals(value1)));
                    }
                    // ELSE NEITHER LIST
                    else if ((!isV1List && !isV2List))
                    {
                        hasValue = !value1.Equals(value2);
                    }
                    break;
                    
                case ConditionalType.AnyEqual:
                    // BOTH LIST
                    if (isV1List && isV2List)
                    {
                        List<string> v1list = new List<string>(value1.Split(LIST_SEPARATOR[0]));
                        List<string> v2list = new List<string>(value2.Split(LIST_SEPARATOR[0]));
                        // Exact element equality, unlike AnyMatch: "a;bc" against "c;d" gives
                        // false here, while "a;b" against "b" is true through the
                        // list-and-single-value branch below.
                        hasValue = v1list.Any<string>(x => v2list.Any<string>(y => (x.Equals(y))));
                    }
                    // V1 LIST
                    else if (isV1List && !isV2List)
                    {
                        List<string> v1list = new List<string>(value1.Split(LIST_SEPARATOR[0]));
                        hasValue = v1list.Any<string>(x => (x.Equals(value2)));
                    }
                    // V2 LIST
                    else if (!isV1List && isV2List)
                    {
                        List<string> v2list = new List<string>(value2.Split(LIST_SEPARATOR[0]));
                        hasValue = v2list.Any<string>(x => (x.Equals(value1)));
                    }
                    // ELSE NEITHER LIST
                    else if ((!isV1List && !isV2List))
                    {
                        hasValue = value1.Equals(value2);
                    }
                    break;

                // NONE and any unlisted type leave hasValue false, which
                // EvaluateConditionalVariable turns into true when conditionalResult is FALSE.
                case ConditionalType.NONE:
                default:
                    break;
            }

            return hasValue;
        }

        #endregion


        /// <summary>
        /// Numbers are explicit and skip 7, so each name keeps its value whatever order the members
        /// are listed in.
        /// </summary>
        public enum ConditionalType
        {
            NONE = 0,
            Equal = 1,
            Contain = 2,
            DoesNotContain = 3,
            DoesNotEqual = 4,
            V1NotEmpty = 5,
            V1IsEmpty = 6,
            AnyMatch = 8,
            AnyNotEqual = 9,
            AnyEqual = 10,
        }
    }
}
