/*
 * Gathers, in input order, the events each modification reports it triggers on the given board,
 * and joins them into one new list.
 */
using System.Collections.Generic;
using MatchLogic;
namespace MatchLogic
{
	public class MatchEventTriggerGetter
	{
		public List<MatchEvent> GetEventsTriggeredByModifications(MatchBoard matchBoard, IEnumerable<ActionModification> modifications)
		{
			List<MatchEvent> newEvents = new List<MatchEvent>();
			foreach (var modification in modifications)
			{
				newEvents.AddRange(modification.GetEventsTriggeredByModification(matchBoard));
			}
			return newEvents;
		}
	}
}
