/*
 * Creates TBuilder builders, each of which builds a TModification action modification.
 */
namespace MatchLogic;

public interface IActionModificationBuilderFactory<TBuilder, TModification> 
    where TBuilder : IActionModificationBuilder<TModification>
    where TModification : ActionModification
{
    public TBuilder Create();
}
