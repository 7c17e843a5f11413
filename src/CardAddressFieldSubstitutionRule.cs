/*
 * Wraps a string entity ID in a CardAddress whose entityID is that string. The rule is registered
 * both for the CardAddress type and as the rule for the entityID field of EntityOption.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class CardAddressFieldSubstitutionRule : FieldSubstitutionRule
    {
        /// <summary>
        /// The base constructor registers this instance for CardAddress before the per-class field
        /// entry is added.
        /// </summary>
        public CardAddressFieldSubstitutionRule() : base(typeof(CardAddress))
        {
            var cardAddressDictionary = new Dictionary<string, IFieldSubstitutionRule>();
            cardAddressDictionary[nameof(CardAddress.entityID)] = this;

            AbstractHelpers.classFieldNameSubstitutionRules.Add(typeof(EntityOption).FullName, cardAddressDictionary);
        }

        public override object FieldSubstitute(object baseField)
        {
            var expectedType = typeof(string);
            var currentType = baseField.GetType();

            // A null baseField throws at GetType, and any type other than exactly string throws
            // ArgumentException.
            TestBaseField(expectedType, currentType);

            var convertedField = baseField as string;
            var substitutedField = new CardAddress();

            substitutedField.entityID = convertedField;

            return substitutedField;
        }
    }
}
