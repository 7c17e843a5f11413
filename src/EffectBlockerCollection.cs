/*
 * Groups effect blockers by blocker type in a list of type–list pairs rather than a dictionary.
 * Lookup is a linear scan that compares keys with EffectBlockerType.Equals, so equal types made as
 * separate instances share one list. Adding to a type that is not yet present creates its list, so
 * each type holds at most one entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MatchLogic
{
	[Serializable]
	public class EffectBlockerCollection
	{
		[JsonProperty]
		private List<KeyValuePair<EffectBlockerType, List<EffectBlocker>>> _effectBlockerLists =
			new List<KeyValuePair<EffectBlockerType, List<EffectBlocker>>>();

		public bool TryGetBlockerListForType(EffectBlockerType blockerType,
			out IReadOnlyCollection<EffectBlocker> blockerList)
		{
			blockerList = null;
			if (TryGetBlockerListForType(blockerType, out List<EffectBlocker> blockerListInternal))
			{
				// Callers get a read-only view of the list, but the view still reflects later
				// adds.
				blockerList = blockerListInternal.AsReadOnly();
				return true;
			}

			return false;
		}

		private bool TryGetBlockerListForType(EffectBlockerType blockerType, out List<EffectBlocker> blockerList)
		{
			// When no key matches, FirstOrDefault returns a default pair whose Value is null,
			// which means not found.
			blockerList = _effectBlockerLists.FirstOrDefault(list => list.Key.Equals(blockerType)).Value;
			return blockerList != null;
		}

		public void AddBlockerToList(EffectBlockerType blockerListTypeToAddTo, EffectBlocker effectBlocker)
		{
			if (!TryGetBlockerListForType(blockerListTypeToAddTo, out List<EffectBlocker> blockerList))
			{
				blockerList = new List<EffectBlocker>();
				_effectBlockerLists.Add(
					new KeyValuePair<EffectBlockerType, List<EffectBlocker>>(blockerListTypeToAddTo, blockerList));
			}

			blockerList.Add(effectBlocker);
		}

		public IReadOnlyCollection<KeyValuePair<EffectBlockerType, List<EffectBlocker>>> EffectBlockerLists()
		{
			// The returned pairs expose the inner lists as mutable List instances.
			return _effectBlockerLists;
		}
	}
}
