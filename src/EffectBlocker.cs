/*
 * Wraps the applied status effect that does the blocking, for JSON serialization.
 */
using System;
using Newtonsoft.Json;

namespace MatchLogic
{
	[Serializable]
	public class EffectBlocker
	{
		[JsonProperty] public AppliedStatusEffect BlockerEffect { get; }

		public EffectBlocker(AppliedStatusEffect blockerEffect)
		{
			BlockerEffect = blockerEffect;
		}
	}
}
