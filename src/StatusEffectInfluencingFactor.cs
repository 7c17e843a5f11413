/*
 * Pairs a status effect with the card address it influenced and exposes both through the
 * status-effect and card-address factor interfaces. It has the same shape as the damage factor but
 * no damage term. New instances come only from GetInstance, and the private parameterless
 * constructor lets Json.NET restore the private fields.
 */
namespace MatchLogic
{
  using Newtonsoft.Json;

public class StatusEffectInfluencingFactor : ActionResolutionInfluencingFactorBase, IStatusEffectFactor, ICardAddressFactor
  {
    [JsonProperty] private AppliedStatusEffect appliedStatusEffect = default(AppliedStatusEffect);
    [JsonProperty] private CardAddress affectedTarget = default(CardAddress);

    public CardAddress GetAffectedTarget()
    {
      return this.affectedTarget;
    }

    public AppliedStatusEffect GetInfluencingStatusEffect()
    {
      return this.appliedStatusEffect;
    }

    public static StatusEffectInfluencingFactor GetInstance(
      AppliedStatusEffect effect,
      CardAddress affectedTarget)
    {
      return new StatusEffectInfluencingFactor(effect, affectedTarget);
    }

    private StatusEffectInfluencingFactor(
      AppliedStatusEffect appliedStatusEffect,
      CardAddress affectedTarget)
    {
      this.appliedStatusEffect = appliedStatusEffect;
      this.affectedTarget = affectedTarget;
    }

    [JsonConstructor]
    private StatusEffectInfluencingFactor()
    {
    }
  }
}
