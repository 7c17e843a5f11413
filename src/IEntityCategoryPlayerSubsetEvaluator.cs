/*
 * Resolves a player subset against a parent entity and state. It gives the result as a Player1
 * flag, a player number or a player entity, and tests whether another entity matches the category.
 */
namespace MatchLogic;

public interface IEntityCategoryPlayerSubsetEvaluator
{
    public bool CorrespondsToPlayer1(MatchEntity parentEntity, StateInformation stateInformation);

    public int GetCorrespondingPlayerNumber(MatchEntity parentEntity,
        StateInformation stateInformation);

    public PlayerEntity GetCorrespondingPlayerEntity(MatchEntity parentEntity,
        StateInformation stateInformation);

    public bool EntityMatchesCategory(MatchEntity entityToCheck, MatchEntity parentEntity, StateInformation stateInformation);
}
