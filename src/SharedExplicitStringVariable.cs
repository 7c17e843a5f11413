/*
 * Adds value equality: two instances are equal when they share the same runtime type and both guid
 * and explicitValue match. The hash comes from guid alone, so equal objects hash alike.
 */
using System;
using Newtonsoft.Json;

namespace MatchLogic
{
	[Serializable]
	public class SharedExplicitStringVariable : ExplicitStringVariable
	{
		[JsonConstructor]
		public SharedExplicitStringVariable()
		{
		}

		protected bool Equals(SharedExplicitStringVariable other)
		{
			return (guid == other.guid && explicitValue == other.explicitValue);
		}
		
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			if (obj.GetType() != this.GetType())
				return false;
			return Equals((SharedExplicitStringVariable)obj);
		}

		public override int GetHashCode()
		{
			return guid == null ? 0 : guid.GetHashCode();
		}

		[JsonProperty]
		public string guid = string.Empty;
	}
}
