/*
 * Serializable container that groups game rules and game actions by their gameMode, with one list
 * per mode, so callers fetch them per mode through GetRules and GetActions. The list constructor
 * does the grouping, while Json.NET uses the empty constructor and fills the private dictionaries
 * directly.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class GameData
    {
        [JsonProperty]
        public string buildDate = "";

        [JsonProperty]
        private Dictionary<GameMode, List<GameRule>> gameRuleSource = new Dictionary<GameMode, List<GameRule>>();

        [JsonProperty]
        private Dictionary<GameMode, List<GameAction>> gameActionSource = new Dictionary<GameMode, List<GameAction>>();

        [JsonConstructor]
        public GameData()
        {
        }

        /// <summary>
        /// Empties both maps in place, so dictionaries already handed out by GetRules or GetActions
        /// see the change, because they are the same objects.
        /// </summary>
        public void Clear()
        {
            gameRuleSource.Clear();
            gameActionSource.Clear();
        }

        public GameData(List<GameRule> gameRules, List<GameAction> gameActions)
        {
            gameRuleSource.Clear();
            gameActionSource.Clear();
            
            foreach (GameRule gameRule in gameRules)
            {
                // A mode gets its list when its first rule appears, and each list keeps input
                // order; for example, rules A (mode X), B (mode Y) and C (mode X) give X: [A, C]
                // and Y: [B].
                if (!gameRuleSource.ContainsKey(gameRule.gameMode))
                {
                    gameRuleSource.Add(gameRule.gameMode, new List<GameRule>());
                }
                
                gameRuleSource[gameRule.gameMode].Add(gameRule);
            }
            
            foreach (GameAction gameAction in gameActions)
            {
                // Actions are grouped the same way as rules, in their own map.
                if (!gameActionSource.ContainsKey(gameAction.gameMode))
                {
                    gameActionSource.Add(gameAction.gameMode, new List<GameAction>());
                }
                
                gameActionSource[gameAction.gameMode].Add(gameAction);
            }
        }

        /// <summary>
        /// Returns the stored dictionary itself, so changes made by callers alter this GameData.
        /// </summary>
        public Dictionary<GameMode, List<GameRule>> GetRules()
        {
            return gameRuleSource;
        }

        public Dictionary<GameMode, List<GameAction>> GetActions()
        {
            return gameActionSource;
        }
        
    }
}
