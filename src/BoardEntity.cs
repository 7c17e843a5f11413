/*
 * Holds the board's game mode and debug flag and builds its rules and actions on first use from
 * GameDataCache. Entries are added in a fixed order: Base first, then the current mode, then Debug
 * when the flag is set. Neither list is serialized, so a deserialized board rebuilds both on its
 * next call. GetRules(RuleType, StateInformation) filters the cached rules by type and by whether
 * the rule's target includes the trigger entity.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;

namespace MatchLogic
{
	[System.Serializable]
	public class BoardEntity : MatchEntity
	{
		[System.NonSerialized] private List<GameRule> gameRules;
		[System.NonSerialized] private List<MatchAction> gameActions;

		[JsonProperty]
		[DefaultValueAttribute(GameMode.Standard)]
		public GameMode gameMode { get; private set; }

		/// <summary>
		/// If this is true, use the debug game actions
		/// Use this to test actions that will never be used in the normal game
		/// </summary>
		[JsonProperty]
		public bool debug { get; private set; }

		[JsonProperty] public List<string> debugGameActionIds { get; private set; } = new List<string>();

		[JsonConstructor]
		public BoardEntity() : base("board", false, BoardPos.Board)
		{
		}

		public BoardEntity(GameMode gameMode, bool debug) : this()
		{
			this.gameMode = gameMode;
			this.debug = debug;
		}

		public List<GameRule> GetRules()
		{
			// Any non-null list is returned as is, even an empty one, so a rebuild happens only
			// while the field is null.
			if (gameRules != null && gameRules.Count >= 0)
			{
				return gameRules;
			}

			gameRules = new List<GameRule>();

			gameRules.AddRange(GameDataCache.GetRules(GameMode.Base));
			gameRules.AddRange(GameDataCache.GetRules(gameMode));

			// In Debug mode the Debug rules were already added above, so the check keeps them from
			// being added twice.
			if (debug && gameMode != GameMode.Debug)
			{
				gameRules.AddRange(GameDataCache.GetRules(GameMode.Debug));
			}

			return gameRules;
		}

		public void AddGameActions(List<MatchAction> actionsToAdd)
		{
			if (actionsToAdd is null)
			{
				return;
			}

			// Once this creates the list, GetAllActions returns it as is and does not load from
			// GameDataCache.
			if (gameActions is null)
			{
				gameActions = new List<MatchAction>();
			}

			gameActions.AddRange(actionsToAdd);
		}

		public override List<MatchAction> GetAllActions()
		{
			if (gameActions != null && gameActions.Count >= 0)
			{
				return gameActions;
			}

			// The debug id list is replaced on every load, so it only holds ids from the latest
			// build.
			debugGameActionIds = new List<string>();

			gameActions = new List<MatchAction>();
			gameActions.AddRange(GameDataCache.GetActions(GameMode.Base));
			gameActions.AddRange(GameDataCache.GetActions(gameMode));

			if (debug)
			{
				List<MatchAction> debugActions = GameDataCache.GetActions(GameMode.Debug);
				// Debug action GUIDs are recorded even in Debug mode, where the actions themselves
				// already came in through the mode load above.
				debugActions.ForEach(x => debugGameActionIds.Add(x.actionGuid));
				if (gameMode != GameMode.Debug)
				{
					gameActions.AddRange(debugActions);
				}
			}

			return gameActions;
		}

		public override IEnumerable<MatchEntity> GetEntitiesThatOwnAction(string actionSourceId)
		{
			// The board is the only possible owner, so the result is either empty or just this
			// board.
			if (GetAllActions().Any(action => action.actionSourceID == actionSourceId) == false)
			{
				return new MatchEntity[] { };
			}

			return new MatchEntity[] {this};
		}

		public List<GameRule> GetRules(RuleType ruleType, StateInformation stateInformation)
		{
			List<GameRule> queuedRules = new List<GameRule>();

			foreach (GameRule rule in GetRules())
			{
				if (rule.ruleType != ruleType)
				{
					continue;
				}

				// A rule whose target lists no entity locations applies whatever the trigger
				// entity is.
				if (rule.ruleTarget.entityLocations.Count > 0
				    && rule.ruleTarget.Includes(stateInformation.triggerEvent.triggerEntity, this,
					    stateInformation) == false)
				{
					continue;
				}

				queuedRules.Add(rule);
			}

			return queuedRules;
		}
	}
}
