/*
 * Result objects for number variables: each carries the computed int, a flag for whether private
 * cards fed into it, and a list of child results, so one calculation forms a tree.
 * ConstructDamageTerm walks that tree to fill DamageTerm objects, with the caller supplying the
 * list that gathers new terms and the term to start from. Arithmetic results open a new term for
 * their children, and Single passes straight through. Leaf results such as coin flips, card data,
 * card counts and user data stamp their count, filter parameters and type name onto the term they
 * are given. DefaultVariableValue and its subclasses other than Single stop the walk by doing
 * nothing.
 */
using System.Collections.Generic;

namespace MatchLogic
{
	// NumberVariableValue design: store the value and any child variables that this variable is made up of
	
	public abstract class NumberVariableValue
	{
		/// <summary>
		/// The computed result; damage-term builders copy it into a term's damage or count.
		/// </summary>
		public int value;
		public bool calculationInvolvedPrivateCards;
		/// <summary>
		/// Starts empty on construction; the code building the value adds children, and only
		/// Numerical and Single read them when building terms.
		/// </summary>
		public List<NumberVariableValue> variables;

		public NumberVariableValue(int val, bool calculationInvolvedPrivateCards = false)
		{
			value = val;
			this.calculationInvolvedPrivateCards = calculationInvolvedPrivateCards;
			variables = new List<NumberVariableValue>();
		}
		/// <summary>
		/// Fills currTerm from this value; parentsNumberVariableValue is the value of the enclosing
		/// node, which leaf results record as the term's damage.
		/// </summary>
		public abstract void ConstructDamageTerm(List<DamageTerm> allTerms, DamageTerm currTerm, int parentsNumberVariableValue);
	}

	//blind concrete class used when no calculation is required 
	public class DefaultVariableValue : NumberVariableValue
	{
		public DefaultVariableValue(int val, bool calculationInvolvedPrivateCards = false) : base(val, calculationInvolvedPrivateCards)
		{ }
		/// <summary>
		/// Leaves the term untouched and visits no children, so anything below a default value is
		/// ignored when building terms.
		/// </summary>
		public override void ConstructDamageTerm(List<DamageTerm> allTerms, DamageTerm currTerm, int parentsNumberVariableValue)
		{}
	}

    public class NumericalVariableValue : NumberVariableValue
    {
        public NumericalVariableValue(int val, bool calculationInvolvedPrivateCards = false) : base(val, calculationInvolvedPrivateCards)
        {
        }

        /// <summary>
        /// Records its own value as the current term's damage, then appends one fresh term to
        /// allTerms and has the first two children fill that term, passing this value as their
        /// parent value; further children are not visited. E.g. an addition of 5 over a card count
        /// of 2 sets currTerm.damage to 5, and the new term gets damage 5, count 2 and the card
        /// count's filters. Both children write into the same new term, so fields they both set
        /// hold the second child's value.
        /// </summary>
        public override void ConstructDamageTerm(List<DamageTerm> allTerms, DamageTerm currTerm, int parentsNumberVariableValue)
        {
            var newTerm = new DamageTerm();
            allTerms.Add(newTerm);
            currTerm.damage = value;

            if (variables.Count > 0)
                variables[0]?.ConstructDamageTerm(allTerms, newTerm, currTerm.damage);
            if (variables.Count > 1)
                variables[1]?.ConstructDamageTerm(allTerms, newTerm, currTerm.damage);
        }
    }

	/// <summary>
	/// The arithmetic kinds below only tag which operation produced the value; all share
	/// Numerical's term building.
	/// </summary>
	public class MultiplicationVariableValue : NumericalVariableValue
    {
		public MultiplicationVariableValue(int val, bool calculationInvolvedPrivateCards = false) : base(val, calculationInvolvedPrivateCards)
        {
            
        }
	}

	public class AdditionVariableValue : NumericalVariableValue
    {
		public AdditionVariableValue(int val, bool calculationInvolvedPrivateCards = false) : base(val, calculationInvolvedPrivateCards)
        {
            
        }
	}

	public class DifferenceVariableValue : NumericalVariableValue
    {
		public DifferenceVariableValue(int val, bool calculationInvolvedPrivateCards = false) : base(val, calculationInvolvedPrivateCards)
        {
            
        }
	}
	
	public class LowestVariableValue : NumericalVariableValue
	{
		public LowestVariableValue(int val, bool calculationInvolvedPrivateCards = false) : base(val, calculationInvolvedPrivateCards)
		{
		}
	}
	
	public class HighestVariableValue : NumericalVariableValue
	{
		public HighestVariableValue(int val, bool calculationInvolvedPrivateCards = false) : base(val, calculationInvolvedPrivateCards)
		{
		}
	}

	public class SingleVariableValue : DefaultVariableValue
    {
		public SingleVariableValue(int val, bool calculationInvolvedPrivateCards = false) : base(val, calculationInvolvedPrivateCards)
        {
            
        }

        /// <summary>
        /// Copies the parent value into the current term and lets its first child fill that same
        /// term, creating no new term.
        /// </summary>
        public override void ConstructDamageTerm(List<DamageTerm> allTerms, DamageTerm currTerm, int parentsNumberVariableValue)
        {
            currTerm.damage = parentsNumberVariableValue;
            if (variables.Count > 0)
                variables[0]?.ConstructDamageTerm(allTerms, currTerm, parentsNumberVariableValue);
        }
    }
	
	public class CoinFlipVariableValue : NumberVariableValue
	{
		public bool IsHeadsCount { get; }
		
		public CoinFlipVariableValue(int val, bool isHeadsCount, bool calculationInvolvedPrivateCards = false) : base(val, calculationInvolvedPrivateCards)
		{
			IsHeadsCount = isHeadsCount;
		}

		/// <summary>
		/// Writes into the term's existing parameters object rather than replacing it, records the
		/// flip count and whether heads are counted, and visits no children.
		/// </summary>
		public override void ConstructDamageTerm(List<DamageTerm> allTerms, DamageTerm currTerm, int parentsNumberVariableValue)
		{
			currTerm.damage = parentsNumberVariableValue;
			currTerm.count = value;
			currTerm.parameters.isHeadsCount = IsHeadsCount;
			// The full type name, e.g. MatchLogic.CoinFlipVariableValue, records which kind of
			// value produced the term.
			currTerm.influencingType = this.GetType().ToString();
		}
	}
	
	public class ActionDataNumberValue : DefaultVariableValue
	{
		public ActionDataNumberValue(int val, bool calculationInvolvedPrivateCards = false) : base(val, calculationInvolvedPrivateCards)
		{
		}
	}

	public class CardDataNumberValue : NumberVariableValue
    {
        EntityGrouping entityGrouping;
        CardDataNumber.CardField cardField;
        /// <summary>
        /// The field initializer is overwritten by the constructor, so the list is whatever the
        /// caller passed.
        /// </summary>
        List<EntityFilter> usePreviousStoredGroupFilters = new List<EntityFilter>();

		public CardDataNumberValue(int val, EntityGrouping entityGrouping, List<EntityFilter> usePreviousStoredGroupFilters, CardDataNumber.CardField cardField = CardDataNumber.CardField.NONE, bool calculationInvolvedPrivateCards = false) : base(val, calculationInvolvedPrivateCards)
        {
            this.entityGrouping = entityGrouping;
            this.cardField = cardField;
            this.usePreviousStoredGroupFilters = usePreviousStoredGroupFilters;
        }

        public override void ConstructDamageTerm(List<DamageTerm> allTerms, DamageTerm currTerm, int parentsNumberVariableValue)
        {
            // Replaces the term's parameters with a fresh set built from the grouping and the
            // stored filters, then adds the card field to that set.
            ConditionParameters conditionParameters = entityGrouping.GetConditionParameters(usePreviousStoredGroupFilters);
            conditionParameters.parameterCardField.Add(cardField);
            currTerm.damage = parentsNumberVariableValue;
            currTerm.parameters = conditionParameters;
            currTerm.count = value;
            currTerm.influencingType = this.GetType().ToString();
        }
    }

	public class CardCountValue : NumberVariableValue
	{
		EntityGrouping entityGrouping;
        List<CardCountVariable.UniqueCardData> uniqueCardDataFilters = new List<CardCountVariable.UniqueCardData>();
        List<EntityFilter> additionalFilters = new List<EntityFilter>();

		/// <summary>
		/// uniqueCardDataFilters defaults to null, and ConstructDamageTerm checks for null before
		/// copying.
		/// </summary>
		public CardCountValue(int val, EntityGrouping entityGrouping, List<EntityFilter> additionalFilters, List<CardCountVariable.UniqueCardData> uniqueCardDataFilters = null, bool calculationInvolvedPrivateCards = false) : base(val, calculationInvolvedPrivateCards)
        {
            this.entityGrouping = entityGrouping;
            this.uniqueCardDataFilters = uniqueCardDataFilters;
            this.additionalFilters = additionalFilters;
        }

        public override void ConstructDamageTerm(List<DamageTerm> allTerms, DamageTerm currTerm, int parentsNumberVariableValue)
        {
            // As in CardDataNumberValue, the term's parameters are replaced; the unique-card
            // filters are then appended one by one after the grouping's own conditions.
            ConditionParameters conditionParameters = entityGrouping.GetConditionParameters(additionalFilters);
            
            if (uniqueCardDataFilters != null)
            {
                foreach (var uniqueCardDatum in uniqueCardDataFilters)
                {
                    conditionParameters.parameterUniqueCardData.Add(uniqueCardDatum);
                }
            }
            
            currTerm.damage = parentsNumberVariableValue;
            currTerm.parameters = conditionParameters;
            currTerm.count = value;
            currTerm.influencingType = this.GetType().ToString();
        }
    }

	public class UserDataNumberValue : NumberVariableValue
	{
		UserDataNumber.UserField userField;

		public UserDataNumberValue(int val, UserDataNumber.UserField userField = UserDataNumber.UserField.NONE, bool calculationInvolvedPrivateCards = false) : base(val, calculationInvolvedPrivateCards)
        {
            this.userField = userField;
        }

        public override void ConstructDamageTerm(List<DamageTerm> allTerms, DamageTerm currTerm, int parentsNumberVariableValue)
        {
            currTerm.damage = parentsNumberVariableValue;
            // Adds the field to the term's existing parameters instead of replacing them, so it
            // accumulates alongside whatever earlier values set.
            currTerm.parameters.parameterUserFields.Add(userField);
            currTerm.count = value;
            currTerm.influencingType = this.GetType().ToString();
        }
	}
	
	public class ExplicitNumberVariableValue : DefaultVariableValue
	{
		public ExplicitNumberVariableValue(int val, bool calculationInvolvedPrivateCards = false) : base(val, calculationInvolvedPrivateCards)
		{
		}
	}

    public class MetaDataNumberVariableValue : DefaultVariableValue
    {
        public MetaDataNumberVariableValue(int val, bool calculationInvolvedPrivateCards = false) : base(val, calculationInvolvedPrivateCards)
        {
        }
    }
	
	public class OperationNumberVariableValue : DefaultVariableValue
	{
		public OperationNumberVariableValue(int val, bool calculationInvolvedPrivateCards = false) : base(val, calculationInvolvedPrivateCards)
		{
		}
	}

	public class OptionSelectionNumberVariableValue : DefaultVariableValue
	{
		public OptionSelectionNumberVariableValue(int val, bool calculationInvolvedPrivateCards = false) : base(val, calculationInvolvedPrivateCards)
		{
		}
	}

	public class StatusEffectNumberValue : DefaultVariableValue
	{
		public StatusEffectNumberValue(int val, bool calculationInvolvedPrivateCards = false) : base(val, calculationInvolvedPrivateCards)
		{
		}
	}
}
