/*
 * Returns a configured enum setting as a number that never involves private cards. With MatchMode
 * selected, the result is the integer value of the matchMode field. NONE gives 0, and any other
 * type throws.
 */
using System;
using System.ComponentModel;

using JetBrains.Annotations;

using Newtonsoft.Json;

namespace MatchLogic {
    /// <summary>
    /// Add new Numbers/String options as needed
    /// </summary>
    public class EnumNumberVariable : NumberVariable {
        public enum EnumNumberType {
            NONE,
            MatchMode
        }

        [JsonProperty, DefaultValue(EnumNumberType.NONE)]
        public EnumNumberType enumNumberType;

        [JsonProperty, DefaultValue(MatchMode.Standard)]
        public MatchMode matchMode;

        [JsonConstructor]
        public EnumNumberVariable() { }

        public override NumberVariableValue GetVariableValue([NotNull] MatchEntity selfEntity, [NotNull] StateInformation stateInformation) {
            switch (enumNumberType) {
                case EnumNumberType.NONE:
                    return new DefaultVariableValue(0, false);
                case EnumNumberType.MatchMode:
                    // The cast gives the enum member's underlying integer, so the result depends
                    // on how MatchMode numbers its members.
                    return new DefaultVariableValue((int)matchMode, false);
                default:
                    throw new ArgumentOutOfRangeException(nameof(enumNumberType), "Unhandled EnumNumberType: " + enumNumberType.ToString());
            }
        }
    }
}
