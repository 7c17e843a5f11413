using System.Collections.Generic;

namespace MatchLogic {
	/// <summary>
	/// Puts energy types that MatchUtils.IsRainbowEnergy matches after the rest. When both match it
	/// returns 1 rather than 0, so ordering between them depends on the sort algorithm.
	/// </summary>
	internal class MoveMultiEnergyToTheEndComparer : IComparer<string>
	{
		/**
		*	If x is a Multi Energy type, it returns 1.
		*	Otherwise, if y is a Multi Energy type, it returns -1.
		*	In all other cases, return 0, don't reorder.
		*/
		
		public int Compare(string x, string y)
		{
			var xIsMultiEnergyType = MatchUtils.IsRainbowEnergy(x);
			if (xIsMultiEnergyType)
			{
				return 1;
			}

			if (MatchUtils.IsRainbowEnergy(y))
			{
				return -1;
			}

			return 0;
		}
	}
}
