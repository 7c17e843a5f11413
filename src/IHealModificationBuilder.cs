/*
 * Builds a heal modification from a healed card, its heal amount, total healed and final damage
 * counters.
 */
namespace MatchLogic;

public interface IHealModificationBuilder : IActionModificationBuilder<HealModification>
{
    IHealModificationBuilder WithHealedCard(CardEntity cardEntity, int healAmount, int totalHealed, int finalDamageCounters);
}
