/*
 * A card address factor that also supplies the applied status effect influencing it.
 */
namespace MatchLogic;

public interface IStatusEffectFactor : ICardAddressFactor
{
    AppliedStatusEffect GetInfluencingStatusEffect();
}
