/*
 * Identifies a blocked category of effects by card format and status effect application type, with
 * value equality over both fields. The factory holds one preset per blockable card format and maps
 * a card format to its preset, with None for any other format. Every factory property builds a new
 * instance, so types must be compared with Equals and not by reference.
 */
using System;
using Newtonsoft.Json;

namespace MatchLogic
{
	[Serializable]
	public class EffectBlockerType
	{
		[JsonProperty] public CardFormat BlockedFormat { get; }
		[JsonProperty] public StatusEffectApplicationType BlockedApplicationType { get; }

		public EffectBlockerType(CardFormat blockedFormat, StatusEffectApplicationType blockedApplicationType)
		{
			BlockedFormat = blockedFormat;
			BlockedApplicationType = blockedApplicationType;
		}


		public bool Equals(EffectBlockerType other)
		{
			// The non-short-circuit & evaluates both comparisons. The typed overload has no null
			// check, so other must not be null; the object override below guards against null
			// first.
			return BlockedFormat == other.BlockedFormat & BlockedApplicationType == other.BlockedApplicationType;
		}

		public override bool Equals(object obj)
		{
			if (obj is null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// The exact runtime type must match, so an instance of a subclass never equals a base
			// instance.
			if (obj.GetType() != this.GetType())
			{
				return false;
			}

			return Equals((EffectBlockerType) obj);
		}

		public override int GetHashCode()
		{
			// Equal format and application type always give equal hashes, which keeps this in step
			// with Equals for hashed lookups.
			return ((int) BlockedFormat * 397) ^ (int) BlockedApplicationType;
		}
	}

	/// <summary>
	/// Currently, actions with no format (null) or NONE will never be blocked, so a Format of NONE
	/// should never be seen in practice.
	/// </summary>
	public static class EffectBlockerTypeFactory
	{
		public static EffectBlockerType None => new EffectBlockerType(CardFormat.NONE, StatusEffectApplicationType.NONE);
		
		public static EffectBlockerType ToolBlockerType =>
			new EffectBlockerType(CardFormat.TrainerTool, StatusEffectApplicationType.Tool);

		public static EffectBlockerType SpecialEnergyBlockerType =>
			new EffectBlockerType(CardFormat.SpecialEnergy, StatusEffectApplicationType.SpecialEnergy);

		public static EffectBlockerType StadiumBlockerType =>
			new EffectBlockerType(CardFormat.TrainerStadium, StatusEffectApplicationType.Stadium);
		
		public static EffectBlockerType ItemBlockerType =>
			new EffectBlockerType(CardFormat.TrainerItem, StatusEffectApplicationType.Item);
		
		public static EffectBlockerType SupporterBlockerType =>
			new EffectBlockerType(CardFormat.TrainerSupporter, StatusEffectApplicationType.Supporter);

		public static EffectBlockerType GetBlockerTypeFromCardFormat(CardFormat cardFormat)
		{
			switch (cardFormat)
			{
				case CardFormat.SpecialEnergy:
					return SpecialEnergyBlockerType;
				case CardFormat.TrainerTool:
					return ToolBlockerType;
				case CardFormat.TrainerStadium:
					return StadiumBlockerType;
				case CardFormat.TrainerItem:
					return ItemBlockerType;
				case CardFormat.TrainerSupporter:
					return SupporterBlockerType;
			}

			// Formats without a case, NONE included, map to the None type.
			return None;
		}
	}
}
