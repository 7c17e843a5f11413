/*
 * Checks rules of a given type, either against a match event or against a state.
 */
namespace MatchLogic;

public interface IOperationRulesValidator
{
    bool CheckOperationRules(RuleType ruleType, MatchEvent matchEvent);

    bool ValidateRules(RuleType ruleType, StateInformation stateInformation);
}
