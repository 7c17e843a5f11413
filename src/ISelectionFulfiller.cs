/*
 * Applies a selection. TSelection is contravariant, so a fulfiller for a base selection type can
 * stand in for a subtype.
 */
namespace MatchLogic;

public interface ISelectionFulfiller<in TSelection> 
    where TSelection : VariableSelection
{
    public void MakeSelection(TSelection selection);
}
