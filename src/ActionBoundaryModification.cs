/*
 * Records a marker for one stage of an action's processing (None, Start, PausedWaitingForInput,
 * ResumedAfterReceivingInput or End) as a serializable modification with two display flags. The
 * constructors form a chain in which each overload fills in defaults and forwards to the next. All
 * of them end at the seven-argument constructor, which hands the identifiers to the base and
 * stores the type and settings. A null action or entity becomes empty strings and BoardPos.NONE
 * instead of failing. The class never reports that it could cause a knockout.
 */
namespace MatchLogic
{
  using Newtonsoft.Json;
  using System;

[Serializable]
  public partial class ActionBoundaryModification : ActionModification
  {
    [JsonProperty]
    public ActionBoundaryType ActionBoundary { get; private set; }

    [JsonProperty]
    public ActionBoundaryDisplaySettings DisplaySettings { get; private set; }

    /// <summary>
    /// Json.NET calls this with None and default display settings, then overwrites the
    /// private-setter properties that carry JsonProperty.
    /// </summary>
    [JsonConstructor]
    public ActionBoundaryModification()
      : this(ActionBoundaryType.None)
    {
    }

    public ActionBoundaryModification(QueuedAction relevantAction, ActionBoundaryType actionBoundaryType)
      : this(relevantAction, actionBoundaryType, new ActionBoundaryDisplaySettings())
    {
    }

    /// <summary>
    /// Reads the parent action, origin entity, process ID and current sub-action process ID from
    /// the queued action, so relevantAction itself must not be null.
    /// </summary>
    public ActionBoundaryModification(
      QueuedAction relevantAction,
      ActionBoundaryType actionBoundaryType,
      ActionBoundaryDisplaySettings displaySettings)
    : this(relevantAction.parentAction, relevantAction.actionOriginParentEntity, relevantAction.actionProcessID, relevantAction.GetCurrentSubActionProcessID(), actionBoundaryType, displaySettings)
    {
    }

    /// <summary>
    /// Null action or entity is tolerated here: the guid and entity ID fall back to empty strings
    /// and the position to BoardPos.NONE.
    /// </summary>
    public ActionBoundaryModification(
      MatchAction action,
      MatchEntity actionOriginEntity,
      string actionProcessID,
      string subActionProcessID,
      ActionBoundaryType actionBoundaryType,
      ActionBoundaryDisplaySettings displaySettings)
      : this(action?.actionGuid ?? string.Empty, actionOriginEntity?.entityID ?? string.Empty, actionOriginEntity?.currentPos ?? BoardPos.NONE, actionProcessID, subActionProcessID, actionBoundaryType, displaySettings)
    {
    }

    public ActionBoundaryModification(ActionBoundaryType actionBoundaryType)
      : this(actionBoundaryType, new ActionBoundaryDisplaySettings())
    {
    }

    /// <summary>
    /// Builds a boundary that is tied to no action, with every identifier empty and no origin
    /// position.
    /// </summary>
    public ActionBoundaryModification(
      ActionBoundaryType actionBoundaryType,
      ActionBoundaryDisplaySettings displaySettings)
      : this(string.Empty, string.Empty, BoardPos.NONE, string.Empty, string.Empty, actionBoundaryType, displaySettings)
    {
    }

    /// <summary>
    /// Every overload ends here; the base receives the origin position after the sub-action ID and
    /// a trailing null, which differs from this constructor's parameter order.
    /// </summary>
    public ActionBoundaryModification(
      string actionGuid,
      string actionOriginEntityId,
      BoardPos actionOriginEntityPosition,
      string actionProcessID,
      string subActionProcessID,
      ActionBoundaryType actionBoundaryType,
      ActionBoundaryDisplaySettings displaySettings)
      : base(actionGuid, actionOriginEntityId, actionProcessID, subActionProcessID, actionOriginEntityPosition, null)
    {
      this.ActionBoundary = actionBoundaryType;
      this.DisplaySettings = displaySettings;
    }

    /// <summary>
    /// A boundary marker changes no card state, so it is never flagged as a possible knockout.
    /// </summary>
    public override bool PossibleToCauseKnockoutWithModification()
    {
      return false;
    }
    [Serializable]
    public class ActionBoundaryDisplaySettings
    {
      [JsonProperty] public bool ShowUiBanner { get; private set; }

      [JsonProperty] public bool MoveCardToPending { get; private set; }

      /// <summary>
      /// Both flags default to true; this(true, true) binds by position to moveCardToPending and
      /// then showUiBanner.
      /// </summary>
      [JsonConstructor]
      public ActionBoundaryDisplaySettings()
        : this(true, true)
      {
      }

      /// <summary>
      /// The parameter order is moveCardToPending then showUiBanner, the reverse of the property
      /// order, so positional calls with differing values must follow it.
      /// </summary>
      public ActionBoundaryDisplaySettings(bool moveCardToPending = true, bool showUiBanner = true)
      {
        this.MoveCardToPending = moveCardToPending;
        this.ShowUiBanner = showUiBanner;
      }
    }

    public enum ActionBoundaryType
    {
      None,
      Start,
      PausedWaitingForInput,
      ResumedAfterReceivingInput,
      End,
    }
  }
}
