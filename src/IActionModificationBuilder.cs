/*
 * Builder whose Build returns a finished modification of TModification, an ActionModification
 * subtype.
 */
namespace MatchLogic;

public interface IActionModificationBuilder<TModification> 
    where TModification : ActionModification
{
    public TModification Build();
}
