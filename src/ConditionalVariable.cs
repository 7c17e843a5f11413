using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    /// <summary>
    /// A ConditionalVariable is a basic unit of conditional evaluation logic in a game.
    /// The result of the evaluation would be either true or false.
    ///
    /// Examples of various types ARE AS FOLLOWS:
    /// CardConditional - A group of entities with specific attributes exists
    /// UserConditional - A specific user in a specific state (or not)
    /// BoardConditional - The game is in a specific state
    /// StringConditional - -A string evaluates to a specific value
    /// NumberConditional - numbers evaluate AGAINST OR FOR each other.
    /// BoolConditional - Basic Boolean value (true/false) - this is generally not necessary as this can be fudged with self reference.
    /// SubActionFailedConditional - Only valid for actions - A sub conditional had a FAILED evaluation result and was not successful.
    ///
    /// Below you will see a few things that are required for all foundational conditionals.
    /// As a Modder, you can make effective use of a ConditionalVariable simply by going down the set of given conditional logic variables
    /// </summary>
    [Serializable]
    public abstract class ConditionalVariable
    {
        /// <summary>
        /// A set of types of ConditionalVariables that have been implemented for use in the Pelnetor Codebase.
        /// This should be updated whenever a new ConditionalVariable gets added.
        /// These also should not be changed after they are placed into use.
        ///
        /// So TO ADD SOME PRECISION HERE:
        /// NEVER INSERT ANYTHING INTO THIS UNLESS ITS ADDED TO THE END OF THE LIST WITH THE NEXT HIGHEST VALUE
        /// </summary>
        public enum ConditionalVariableType
        {
            /// <summary>
            /// Numbers have gaps, and each stays fixed once in use; new types only go at the end
            /// with the next highest value.
            /// </summary>
            NONE = 0,

            /// <summary>
            /// Existence is used to evaluate: 
            /// "EntityGrouping group1 contains X number of entities of type XXX with attribute(s) YYY and ZZZ."
            /// </summary>
            Existence = 3,

            /// <summary>
            /// A CardContainsCardConditional compares a set of card attributes between two EntityGroups.
            /// It checks if a target card matches a sourceEntity, or if the sourceEntity exists in the group of the target card.
            /// </summary>
            GroupingContainsCard = 4,

            /// <summary>
            /// NumberVariable's are used to evaluate: "NumberVariable neededValue (=, <, >, <=, =>) to a result of EntityGrouping group1"
            /// </summary>
            Number = 8,

            /// <summary>
            /// StringVariable's are used to evaluate: "StringVariable neededValue (=, <, >, <=, =>) to a result of EntityGrouping group1"
            /// </summary>
            String = 10,

            /// <summary>
            /// At a basic level, there are key value pairs that can be assigned to any type of entity.  
            /// Statuses are know types of these key value pairs.
            /// A StatusVariable checks for the existence of a specific key value pair.
            /// If that key value pair does NOT exist, then the default value will be returned. 
            /// If that key value pair DOES exist, then the value will be utilized in the appropriate comparison operation. 
            /// </summary>
            HasStatusEffect = 12,

            /// <summary>
            /// A ConditionalBlock contains other logic gates and evaluates the results of it collective works
            /// </summary>
            ConditionalBlock = 15,

            /// <summary>
            /// Delegate that can target ConditionalTypes for Card Conditionals
            /// </summary>
            CardConditional = 16,

            /// <summary>
            /// Delegate that can target ConditionalTypes for User Conditionals
            /// </summary>
            UserConditional = 17,

            /// <summary>
            /// Delegate that can target ConditionalTypes for Action Conditionals
            /// </summary>
            ActionConditional = 18,

            /// <summary>
            /// Delegate that can target ConditionalTypes for Game Conditionals
            /// </summary>
            GameConditional = 19,

            /// <summary>
            /// Delegate that can target ConditionalTypes for Operation Conditionals
            /// </summary>
            OperationConditional = 20
        }

        /// <summary>
        /// A list of the valid ways that a Conditional Check Result can be interpreted
        /// </summary>
        public enum ConditionalResult
        {
            /// <summary>
            /// TRUE is 0, so a conditional with no stored result keeps the plain, uninverted check.
            /// </summary>
            TRUE = 0,
            FALSE = 1
        }


        /// <summary>
        /// A string that represents variables and their values, both numbers and strings values are supported.
        ///
        /// This is placed here to aid tooling for management of projects, but they are generally not used during the resolver of the mechanics themselves.
        /// </summary>
        [JsonProperty]
        public string notes = "";

        /// <summary>
        /// Random Notes
        /// </summary>
        [JsonProperty]
        public string editorSettings = "";

        /// <summary>
        /// A ConditionalResult means that the effect inside of this ConditionalVariable, when Evaluated, will be TRUE or FALSE
        /// TRUE is the default (0) state.
        /// FALSE is a Not state that means to evaluate for the opposite, so instead of .Contains, be "DoesNotContain"
        /// </summary>
        [JsonProperty]
        [DefaultValue(ConditionalResult.TRUE)]
        public ConditionalResult conditionalResult;


        /// <summary>
        /// THE FOUNDATIONAL METHOD: this is where your evaluation logic should live.
        /// Each ConditionalVariable MUST have this method and it must return a ConditionalVariableValue result
        /// </summary>
        public abstract ConditionalVariableValue EvaluateConditionalVariable(MatchEntity selfEntity, StateInformation stateInformation);
        /// <summary>
        /// Every conditional must supply its localization parameters, even if the list is empty.
        /// </summary>
        public abstract List<Tuple<string, string>> GetLocParams(string filteredObjectName);

        public override string ToString()
        {
            return $"\'{notes}\'";
        }

        public virtual string Print(MatchEntity selfEntity, StateInformation stateInformation)
        {
            // Print runs a full evaluation, so it costs the same as evaluating and reads the same
            // state.
            return $"\'{notes}\': {EvaluateConditionalVariable(selfEntity, stateInformation).isTrue}";
        }

        public virtual void PopulateConditionalsForParameters(ConditionParameters result)
        {

        }
    }

    /// <summary>
    /// Base result of an evaluation; subclasses carry the matched entities so a damage amount can
    /// be broken down into terms.
    /// </summary>
    public class ConditionalVariableValue
    {
        /// <summary>
        /// All implementations of ConditionalVariables must return a ConditionalVariableValue object when completed
        /// The most basic result of the ConditionalVariable Resolution is whether or not itResolvedToTrue
        /// </summary>
        public bool isTrue { get; }

        /// <summary>
        /// Leaves isTrue false; it exists for deserialization.
        /// </summary>
        [JsonConstructor]
        public ConditionalVariableValue()
        {
        }

        public ConditionalVariableValue(bool isTrue)
        {
            this.isTrue = isTrue;

        }

        /// <summary>
        /// The base result contributes no damage terms.
        /// </summary>
        public virtual List<DamageTerm> ConstructDamageTerm(int rootNumberVariableValue)
        {
            return new List<DamageTerm>();
        }

    }

    public class ExistenceConditionalValue : ConditionalVariableValue
    {
        public EntityGrouping entityGrouping;
        public List<MatchEntity> entities;

        [JsonConstructor]
        public ExistenceConditionalValue()
        {

        }

        public ExistenceConditionalValue(bool isTrue, List<MatchEntity> entities, EntityGrouping entityGrouping) : base(isTrue)
        {
            this.entityGrouping = entityGrouping;
            this.entities = entities;
        }

        public override List<DamageTerm> ConstructDamageTerm(int rootNumberVariableValue)
        {
            var result = new List<DamageTerm>();

            // Existence results take no stored group filters, so null is passed here.
            var parameters = entityGrouping.GetConditionParameters(null);

            DamageTerm term = new DamageTerm
            {
                damage = rootNumberVariableValue,
                count = entities.Count,
                parameters = parameters,
                influencingType = GetType().ToString()
            };

            result.Add(term);

            return result;
        }
    }

    public class CardConditionalValue : ConditionalVariableValue
    {

        public EntityGrouping entityGrouping;
        public List<MatchEntity> entities;
        public List<EntityFilter> entityFilters;
        public List<EntityFilter> usePreviousStoredGroupFilters = new List<EntityFilter>();

        [JsonConstructor]
        public CardConditionalValue()
        {

        }

        public CardConditionalValue(bool isTrue, List<MatchEntity> entities, EntityGrouping entityGrouping, List<EntityFilter> entityFilters, List<EntityFilter> usePreviousStoredGroupFilters) : base(isTrue)
        {
            this.entityGrouping = entityGrouping;
            this.entities = entities;
            this.entityFilters = entityFilters;
            this.usePreviousStoredGroupFilters = usePreviousStoredGroupFilters;
        }

        public override List<DamageTerm> ConstructDamageTerm(int rootNumberVariableValue)
        {
            var result = new List<DamageTerm>();

            // Unlike the other results, the stored group filters are passed on so they reach the
            // parameters.
            var parameters = entityGrouping.GetConditionParameters(usePreviousStoredGroupFilters);
            
            foreach(EntityFilter filter in entityFilters)
            {
                // Each filter adds its own criteria into the same parameters object.
                filter.GetEntityFiltersForConditionalParameters(parameters);
            }

            DamageTerm term = new DamageTerm
            {
                damage = rootNumberVariableValue,
                count = entities.Count,
                parameters = parameters,
                influencingType = GetType().ToString()
            };

            result.Add(term);

            return result;
        }
    }

    public class HasStatusEffectConditionalValue : ConditionalVariableValue
    {
        public EntityGrouping entityGrouping;
        public List<MatchEntity> entities;

        /// <summary>
        /// Private, so only deserialization and the full constructor create this type.
        /// </summary>
        [JsonConstructor]
        HasStatusEffectConditionalValue()
        { }

        public HasStatusEffectConditionalValue(bool isTrue, List<MatchEntity> entities, EntityGrouping entityGrouping) : base(isTrue)
        {
            this.entityGrouping = entityGrouping;
            this.entities = entities;
        }

        public override List<DamageTerm> ConstructDamageTerm(int rootNumberVariableValue)
        {
            var result = new List<DamageTerm>();

            var parameters = entityGrouping.GetConditionParameters(null);

            DamageTerm term = new DamageTerm
            {
                damage = rootNumberVariableValue,
                count = entities.Count,
                parameters = parameters,
                influencingType = GetType().ToString()
            };

            result.Add(term);

            return result;
        }
    }

    public class NumberConditionalValue : ConditionalVariableValue
    {
        public List<NumberVariableValue> variables;

        [JsonConstructor]
        public NumberConditionalValue()
        {
        }
        public NumberConditionalValue(bool isTrue, List<NumberVariableValue> variables) : base(isTrue)
        {
            this.variables = variables;
        }

        public override List<DamageTerm> ConstructDamageTerm(int rootNumberVariableValue)
        {
            var result = new List<DamageTerm>();

            foreach (var variable in variables)
            {
                // Null variables are skipped, so the result can have fewer terms than variables.
                if (variable != null)
                {
                    DamageTerm term = new DamageTerm();
                    // The variable can add more terms to this list besides the seeded one, so all
                    // of them are kept.
                    var listToAddTo = new List<DamageTerm>{term};

                    variable.ConstructDamageTerm(listToAddTo, term, rootNumberVariableValue);

                    result.AddRange(listToAddTo);
                }
            }

            return result;
        }
    }
}
