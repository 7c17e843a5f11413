/*
 * A card address factor that also supplies a damage term.
 */
namespace MatchLogic;

public interface IDamageFactor : ICardAddressFactor
{
    public DamageTerm GetDamageTerm();
}
