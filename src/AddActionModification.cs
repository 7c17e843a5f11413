/*
 * Carries a card action to be added as a serializable modification. The five-argument constructor
 * also fills the base identifiers from the parent action and origin entity, while the
 * single-argument one stores only the action.
 */
namespace MatchLogic
{
  using Newtonsoft.Json;
  using System;

[Serializable]
  public class AddActionModification : ActionModification
  {
    [JsonProperty] public CardAction addedCardAction;

    [JsonConstructor]
    public AddActionModification()
    {
    }

    public AddActionModification(CardAction cardAction)
    {
      this.addedCardAction = cardAction;
    }

    public AddActionModification(
      MatchAction parentAction,
      MatchEntity originEntity,
      string actionProcessID,
      string subActionProcessID,
      CardAction copiedCardAction)
      : base(parentAction.actionGuid, originEntity.entityID, actionProcessID, subActionProcessID, BoardPos.NONE)
    {
      this.addedCardAction = copiedCardAction;
    }
  }
}
