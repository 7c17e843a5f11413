/*
 * Checks whether the cards in a group, matched by name against a bracketed, semicolon-separated
 * list, each appear at least a given number of times; CardConditional uses it for
 * AllLocationsAreKnown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
	public class CardConditionalEvaluator
	{
		public bool AllLocationsAreKnown(List<MatchEntity> comparisonEntities, string entityNames, int amountToCheck)
		{
			if (comparisonEntities == null || comparisonEntities.Count < 1)
				return false;

			if (string.IsNullOrEmpty(entityNames) || amountToCheck == 0)
				return false;

			entityNames = entityNames.Replace("[", "");
			entityNames = entityNames.Replace("]", "");
			List<string> groupedComparisonEntityNames = entityNames.Split(';').ToList();
			Dictionary<string, int> entityCounts = new Dictionary<string, int>();
			foreach (MatchEntity comparisonEntity in comparisonEntities)
			{
				if (!(comparisonEntity is CardEntity card))
					continue;

				string comparisonEntityName = card.cardName;
				if (!groupedComparisonEntityNames.Contains(comparisonEntityName))
					continue;

				if (entityCounts.ContainsKey(comparisonEntityName))
					entityCounts[comparisonEntityName]++;
				else
					entityCounts.Add(comparisonEntityName, 1);
			}

			if (entityCounts.Count == 0)
				return false;

			// Only names that were found are tested, so with "[A;B]" and 2, cards A, A pass even
			// with no B, while A, A, B fail because B counts 1.
			foreach (var pair in entityCounts)
			{
				if (pair.Value < amountToCheck)
					return false;
			}

			return true;
		}
	}
}
