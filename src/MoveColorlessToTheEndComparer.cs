/*
 * Makes "C" compare after any other string; any two strings other than "C" compare as equal.
 */
using System.Collections.Generic;

namespace MatchLogic {
	internal class MoveColorlessToTheEndComparer : IComparer<string>
	{
		public int Compare(string x, string y)
		{
			var xIsColorless = x == "C";
			var yIsColorless = y == "C";
			if (xIsColorless)
			{
				return 1;
			}

			if (yIsColorless)
			{
				return -1;
			}

			return 0;
		}
	}
}
