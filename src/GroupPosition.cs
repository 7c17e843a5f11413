/*
 * Three positions within a group, implicitly numbered 0 to 2: front, back and random.
 */
namespace MatchLogic;

public enum GroupPosition
{
    Front,
    Back,
    Random
}
