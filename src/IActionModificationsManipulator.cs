/*
 * Adds action modifications from a sequence or from an argument list, and removes one given
 * modification.
 */
using System.Collections.Generic;

namespace MatchLogic;

public interface IActionModificationsManipulator
{
    void AddModifications(IEnumerable<ActionModification> modifications);
    void AddModifications(params ActionModification[] modifications);
    void RemoveModification(ActionModification modification);
}
