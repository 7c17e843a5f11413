/*
 * Creates a translator that maps an entity location to a board position for a given parent entity
 * and state.
 */
namespace MatchLogic;

public interface IEntityLocationToBoardPositionTranslatorFactory
{
    public IEntityLocationToBoardPositionTranslator GetEntityLocationToBoardPositionTranslator(
        MatchEntity parentEntity, StateInformation stateInformation, EntityLocation entityLocation);
}
