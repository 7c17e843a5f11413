/*
 * Records which action option a player picked as a serializable selection result. The player and
 * identifier fields go to the SelectionResultModification base, and only the chosen option is
 * stored here.
 */
namespace MatchLogic
{
  using Newtonsoft.Json;
  using System;

[Serializable]
  public class ActionSelectionResultModification : SelectionResultModification
  {
#pragma warning disable IDE1006 // Naming Styles
    [JsonProperty]
    public ActionOption SelectedActionOption { get; private set; }
#pragma warning restore IDE1006 // Naming Styles

    /// <summary>
    /// Json.NET uses this and then fills SelectedActionOption through its private setter.
    /// </summary>
    [JsonConstructor]
    public ActionSelectionResultModification()
    {
    }

    public ActionSelectionResultModification(
      ActionOption selectedActionOption,
      PlayerNumber selectingPlayer,
      string actionGuid,
      string actionOriginEntityId,
      string actionProcessId,
      string subActionProcessId)
      : base(selectingPlayer, actionGuid, actionOriginEntityId, actionProcessId, subActionProcessId)
    {
      this.SelectedActionOption = selectedActionOption;
    }
  }
}
