/*
 * Combines a list of child conditions into one result using OR or AND, and negates that result
 * when the inherited conditionalResult is FALSE. Evaluation stops at the first child that decides
 * the outcome. Children are themselves ConditionalVariable instances, so blocks can nest. Print
 * evaluates every child for a debug listing, and GetLocParams hands the child list to MatchUtils
 * to build localization parameters.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace MatchLogic
{
	public class ConditionalBlock : ConditionalVariable
	{
		/// <summary>
		/// Chooses how the child results combine; children are evaluated in list order.
		/// </summary>
		[JsonProperty][DefaultValue(ConditionalType.OR)] public ConditionalType conditionalType = ConditionalType.OR;
		[JsonProperty]
		public List<ConditionalVariable> conditions = new List<ConditionalVariable>();

		[JsonConstructor]
		public ConditionalBlock() : base()
		{
		}

		public override ConditionalVariableValue EvaluateConditionalVariable(MatchEntity selfEntity, StateInformation stateInformation)
		{
			ConditionalBlock.ConditionalType type = this.conditionalType;
			switch (type)
			{
			case ConditionalBlock.ConditionalType.OR:
			{
				// OR: the first true child ends the loop, so later children are not evaluated; an
				// empty list gives the "none true" result, which is false when conditionalResult
				// is TRUE.
				foreach (ConditionalVariable conditional in this.conditions)
				{
					if (conditional.EvaluateConditionalVariable(selfEntity, stateInformation).isTrue)
					{
						// When conditionalResult is FALSE this yields false, which inverts the
						// block: children false and true make OR true, so the block returns false.
						return new ConditionalVariableValue(conditionalResult == ConditionalResult.TRUE);
					}
				}
				return new ConditionalVariableValue(conditionalResult == ConditionalResult.FALSE );
			}
			case ConditionalBlock.ConditionalType.AND:
			{
				// AND: the first false child ends evaluation, and an empty list counts as all
				// true.
				foreach (ConditionalVariable conditional in this.conditions)
				{
					if (!conditional.EvaluateConditionalVariable(selfEntity, stateInformation).isTrue)
					{
						return new ConditionalVariableValue(conditionalResult == ConditionalResult.FALSE );
					}
				}
				return new ConditionalVariableValue(conditionalResult == ConditionalResult.TRUE );			
			}
			default:
				// Reached only for values outside OR and AND, such as an integer cast to the enum.
				throw new System.ArgumentOutOfRangeException("conditionalType", "Unhandled Conditional of type: " + this.conditionalType.ToString());
			}
		}

		public override List<Tuple<string, string>> GetLocParams(string filteredObjectName)
		{
			List<Tuple<string, string>> locParams = new List<Tuple<string, string>>();

			locParams.AddRange(MatchUtils.GetCardConditionalListLocParams(filteredObjectName, conditions));

			return locParams;
		}

		public override string ToString()
		{
			return "ConditionalBlock conditions:\n\t" + string.Join("\n\t", conditions);
		}

		public override String Print(MatchEntity selfEntity, StateInformation stateInformation)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("ConditionalBlock conditions:");
			// Unlike EvaluateConditionalVariable, this evaluates and prints every child, and it
			// shows the raw child results without the conditionalResult inversion.
			for (var index = 0; index < conditions.Count; index++)
			{
				ConditionalVariable condition = conditions[index];
				var evaluateConditionalVariable =
                    condition.EvaluateConditionalVariable(selfEntity, stateInformation).isTrue;
				sb.Append(string.Format("\t{0}: {1}", evaluateConditionalVariable, condition));
				// The combining keyword goes only between entries, so three children print two OR
				// or AND lines.
				if (index < conditions.Count - 1) sb.Append(string.Format("\n {0}", conditionalType));
			}

			return sb.ToString();
		}
		public enum ConditionalType
		{
			OR,
			AND,
		}
	}
}
