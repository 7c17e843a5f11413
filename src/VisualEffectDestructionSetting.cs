namespace MatchLogic;

/// <summary>
/// When the visual should be removed from the model.
/// </summary>
public enum VisualEffectDestructionSetting
{
    /// <summary>
    /// Sets when a visual is removed from the model, independent of continuation.
    /// </summary>
    TimeAfterVisualEffectFinishedPlaying,
    AfterDuration, 
    Never
}
