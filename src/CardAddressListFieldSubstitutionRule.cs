/*
 * Converts a List<string> of entity IDs into a List<CardAddress>, one address per ID in the same
 * order; the base constructor registers the rule for List<CardAddress>.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class CardAddressListFieldSubstitutionRule : FieldSubstitutionRule
    {
        public CardAddressListFieldSubstitutionRule() : base(typeof(List<CardAddress>))
        {
        }

        public override object FieldSubstitute(object baseField)
        {
            var expectedType = typeof(List<string>);
            var currentType = baseField.GetType();

            // Only an exact List<string> is accepted, and an empty list yields an empty result.
            TestBaseField(expectedType, currentType);

            var convertedField = baseField as List<string>;
            var substitutedField = new List<CardAddress>();

            foreach(var entityID in convertedField)
            {
                substitutedField.Add(new CardAddress() { entityID = entityID });
            }

            return substitutedField;
        }
    }
}
