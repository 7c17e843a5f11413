/*
 * Exposes a card entity through a read-only property.
 */
namespace MatchLogic;

public interface ICardEntityProvider
{
    CardEntity cardEntity { get; }
}
