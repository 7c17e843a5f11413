/*
 * Three continuation modes with no explicit values, so they are numbered 0, 1 and 2.
 */
namespace MatchLogic;

public enum VisualEffectContinuationSetting
{
    Immediately,
    TimeAfterVisualEffectFinishedPlaying,

    AfterDuration
}
