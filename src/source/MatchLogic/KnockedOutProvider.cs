
/*
 * Reports whether a card has been knocked out by reading three metadata markers on it: knocked out
 * by damage, by effects, or by special conditions. Any one marker is enough, the checks stop at
 * the first hit, and a null card is never reported as knocked out.
 */
namespace MatchLogic.source.MatchLogic {
	public class KnockedOutProvider {
		
		public bool IsKnockedOut(CardEntity comparedCard) {
			return IsKnockedOutByDamage(comparedCard) || 
			       IsKnockedOutByEffects(comparedCard) || 
			       IsKnockedOutBySpecialConditions(comparedCard);
		}

		public bool IsKnockedOutByDamage(CardEntity comparedCard)
		{
			return comparedCard?.HasMetaData(MetaDataKey.PlayerCardKnockedOutByDamage) ?? false;
		}

		public bool IsKnockedOutByEffects(CardEntity comparedCard)
		{
			return comparedCard?.HasMetaData(MetaDataKey.PlayerCardKnockedOutByEffects) ?? false;
		}

		public bool IsKnockedOutBySpecialConditions(CardEntity comparedCard)
		{
			return comparedCard?.HasMetaData(MetaDataKey.PlayerCardKnockedOutBySpecialConditions) ?? false;
		}
	}
}
