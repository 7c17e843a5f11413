/*
 * Holds a status effect that influenced a damage calculation, together with the affected card and
 * the damage term, and exposes them read-only through its three factor interfaces. New instances
 * come only from GetInstance. Json.NET restores the private fields through the private
 * parameterless constructor and the JsonProperty attributes.
 */
namespace MatchLogic
{
  using Newtonsoft.Json;

public class StatusEffectDamageInfluencingFactor : ActionResolutionInfluencingFactorBase, IDamageFactor, ICardAddressFactor, IStatusEffectFactor
  {
    [JsonProperty] private AppliedStatusEffect appliedStatusEffect = default(AppliedStatusEffect);
    [JsonProperty] private CardAddress affectedTarget = default(CardAddress);
    [JsonProperty] private DamageTerm damageTerm;

    public CardAddress GetAffectedTarget()
    {
      return this.affectedTarget;
    }

    public AppliedStatusEffect GetInfluencingStatusEffect()
    {
      return this.appliedStatusEffect;
    }

    public DamageTerm GetDamageTerm()
    {
      return this.damageTerm;
    }

    /// <summary>
    /// Stores the three values exactly as given, with no checks for null.
    /// </summary>
    public static StatusEffectDamageInfluencingFactor GetInstance(
      AppliedStatusEffect effect,
      CardAddress affectedTarget,
      DamageTerm damageTerm)
    {
      return new StatusEffectDamageInfluencingFactor(effect, affectedTarget, damageTerm);
    }

    private StatusEffectDamageInfluencingFactor(
      AppliedStatusEffect appliedStatusEffect,
      CardAddress affectedTarget,
      DamageTerm damageTerm)
    {
      this.appliedStatusEffect = appliedStatusEffect;
      this.affectedTarget = affectedTarget;
      this.damageTerm = damageTerm;
    }

    [JsonConstructor]
    private StatusEffectDamageInfluencingFactor()
    {
    }
  }
}
