/*
 * Checks an operation's state against the board's game rules of one type, logging each rule's
 * outcome, and marks the operation as errored when the check fails.
 */
using System.Collections.Generic;

namespace MatchLogic
{
	public class OperationRulesValidator : IOperationRulesValidator
	{
		private readonly MatchOperation _matchOperation;

		public OperationRulesValidator(MatchOperation matchOperation)
		{
			_matchOperation = matchOperation;
		}

		public bool CheckOperationRules(RuleType ruleType, MatchEvent matchEvent)
		{
			StateInformation ruleStateInfo = new StateInformation(_matchOperation, matchEvent);

			PelnetorServiceLogger.Log("Check Rule Type "+ruleType.ToString(), PelnetorServiceLogger.LogLevel.LOG);

			// A failure sets the status to Error as a side effect; a pass leaves the status
			// unchanged.
			if (!ValidateRules(ruleType, ruleStateInfo))
			{
				_matchOperation.status = OperationStatus.Error;
				PelnetorServiceLogger.Log("Failed Rule Check: "+ruleType.ToString(), PelnetorServiceLogger.LogLevel.LOG);
				return false;
			}

			return true;
		}

		// false if this ruleType breaks to the stateInformation, true if it passes
		public bool ValidateRules(RuleType ruleType, StateInformation stateInformation)
		{
			// The result is true only when at least one rule passes and no mustPass rule has
			// failed. A failing mustPass rule returns false at once, even after earlier passes.
			// For example, [passes, fails] gives true, but [passes, fails mustPass] gives false.
			bool hasPassedARule = false;
			List<GameRule> activeRules = _matchOperation.workingBoard.boardEntity.GetRules(ruleType, stateInformation);

			foreach (var rule in activeRules) {
				PelnetorServiceLogger.Log("\tCheck Rule:"+rule.ruleName, PelnetorServiceLogger.LogLevel.LOG);

				// If the rule is valid for this context, set handled to true
				if (rule.IsValid(ruleType, stateInformation)) {
					PelnetorServiceLogger.Log("\tPassed", PelnetorServiceLogger.LogLevel.LOG);
					hasPassedARule = true;
				} else if (rule.mustPass) {
					PelnetorServiceLogger.Log("\tFailed Must Pass", PelnetorServiceLogger.LogLevel.LOG);
					return false;
				} else {
					PelnetorServiceLogger.Log("\tFailed", PelnetorServiceLogger.LogLevel.LOG);
				}
			}

			// An empty rule list is only logged as a warning. The method still returns false, so a
			// rule type with no rules blocks the operation.
			if (activeRules.Count == 0) {
				PelnetorServiceLogger.Log("\tNo " + ruleType.ToString() + " Rules found: Failed " + "\n", PelnetorServiceLogger.LogLevel.WARNING);
			}

			// If any rule allows the flow through, it Passes
			return hasPassedARule;
		}
	}
}
