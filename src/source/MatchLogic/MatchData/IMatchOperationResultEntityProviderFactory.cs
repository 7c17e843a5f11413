/*
 * One parameterless method returns an IMatchOperationResultEntityProvider, so creating one takes
 * no input.
 */
using MatchLogic.source.MatchLogic.MatchOperation.DataObjects;

namespace MatchLogic.source.MatchLogic.MatchData;

public interface IMatchOperationResultEntityProviderFactory
{
    public IMatchOperationResultEntityProvider CreateMatchOperationResultEntityProvider();
}
