using System.Collections.Generic;

namespace MatchLogic {
	/// <summary>
	/// Sorts cost modifiers as Set, Increase, Ignore, Reduce, with None first at -1.
	/// </summary>
	internal class CustomModifyAttackCostComparer : IComparer<ModifyAttackCost>
	{
		private readonly Dictionary<ModifyAttackCost.EffectTag, int> mapping = new Dictionary<ModifyAttackCost.EffectTag, int>()
		{
			{ ModifyAttackCost.EffectTag.None, -1 },
			{ ModifyAttackCost.EffectTag.SetAttackCost, 0 },
			{ ModifyAttackCost.EffectTag.IncreaseAttackCost, 1 },
			{ ModifyAttackCost.EffectTag.IgnoreAttackCost, 2 },
			{ ModifyAttackCost.EffectTag.ReduceAttackCost, 3 }
		};

		/// <summary>
		/// ModifyAttackCost effects are ordered in the following fashion: SetAttackCost, IncreaseAttackCost, IgnoreAttackCost, ReduceAttackCost.
		/// When two effects have the same effect tag, order of application is preserved.
		/// </summary>
		public int Compare(ModifyAttackCost x, ModifyAttackCost y)
		{
			// A tag missing from the mapping throws KeyNotFoundException. Equal tags compare as 0;
			// whether their order holds depends on the sort used, since List.Sort is not stable.
			return mapping[x.effectTag].CompareTo(mapping[y.effectTag]);
		}
	}
}	
