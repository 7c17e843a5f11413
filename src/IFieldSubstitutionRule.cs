/*
 * Maps a base field value to a substitute value, both typed as object.
 */
namespace MatchLogic;

public interface IFieldSubstitutionRule
{
    public object FieldSubstitute(object baseField);
}
