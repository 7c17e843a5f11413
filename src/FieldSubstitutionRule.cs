/*
 * Base for rules that convert a stored field value into another type. Each instance adds itself to
 * AbstractHelpers.fieldSubstitutionRules under its target type when constructed. Subclasses
 * override FieldSubstitute and check the input's type with TestBaseField first.
 */
using System;

namespace MatchLogic
{
    public class FieldSubstitutionRule : IFieldSubstitutionRule
    {
        public FieldSubstitutionRule(Type substitutionType)
        {
            // A null type is rejected before registration, so no rule is added under null.
            if (substitutionType == null)
            {
                throw new ArgumentException("substitutionType can not be null");
            }
            AbstractHelpers.fieldSubstitutionRules.Add(substitutionType, this);
        }
        /// <summary>
        /// Subclasses must override this; the base version always throws NotSupportedException.
        /// </summary>
        public virtual object FieldSubstitute(object baseField)
        {
            throw new NotSupportedException("FieldSubstitute must be overridden by a substitution rule");
        }
        public void TestBaseField(Type expectedFieldType, Type baseFieldType)
        {
            // Requires an exact type match, so an instance of a subclass of the expected type is
            // rejected too.
            if (baseFieldType != expectedFieldType)
            {
                throw new ArgumentException("baseField is of type " + baseFieldType + " expected " + expectedFieldType);
            }
        }
    }
}
