/*
 * Reports the card address of the target this factor affects.
 */
namespace MatchLogic;

public interface ICardAddressFactor
{
    CardAddress GetAffectedTarget();
}
