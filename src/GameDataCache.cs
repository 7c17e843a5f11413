/*
 * Holds static, per-game-mode lists of rules and actions. A server sets whole dictionaries through
 * SetRules and SetActions. A client merges GameDataCacheMessage contents through AddCachedObjects,
 * which skips entries whose guid is already stored for that mode. Readers get fresh list copies
 * from GetRules and GetActions, and Clear empties both stores unless ignoreClear is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MatchLogic
{
    public static class GameDataCache
    {
        /// <summary>
        /// A mode counts as ready only when both a rule list and an action list exist for it, even
        /// if one of them is empty.
        /// </summary>
        public static bool HasRulesAndActionsForGameMode( GameMode gameMode )
        {
            return HasRulesForGameMode(gameMode) && HasActionsForGameMode(gameMode);
        }

        public static bool HasRulesForGameMode( GameMode gameMode )
        {
            return gameRuleCache.ContainsKey(gameMode);
        }
        
        public static bool HasActionsForGameMode( GameMode gameMode )
        {
            return gameActionCache.ContainsKey(gameMode);
        }
        
        /// <summary>
        /// Copies into a new list so callers cannot alter the cached list, though the GameRule
        /// objects are shared; an unknown mode gives an empty list.
        /// </summary>
        public static List<GameRule> GetRules(GameMode gameType)
        {
            List<GameRule> rules = new();
            
            if (gameRuleCache.TryGetValue(gameType, out var rule))
            {
                rules.AddRange(rule);
            }

            return rules;
        }

        public static List<MatchAction> GetActions(GameMode gameType)
        {
            List<MatchAction> actions = new();
            
            if (gameActionCache.TryGetValue(gameType, out var action))
            {
                actions.AddRange(action);
            }

            return actions;
        }
        
        [JsonProperty]
        public static string buildDate = "";
        
        [JsonProperty]
        public static bool ignoreClear = false;
        
        [JsonProperty]
        private static bool isInitialized;
        
        [JsonProperty]
        private static bool isServer;

        [JsonProperty]
        private static Dictionary<GameMode, List<GameRule>> gameRuleCache = new();
        
        [JsonProperty]
        private static Dictionary<GameMode, List<GameAction>> gameActionCache = new(); 
        
        /// <summary>
        /// Stores the caller's dictionary by reference and marks the cache initialized on the
        /// server path.
        /// </summary>
        public static void SetRules(Dictionary<GameMode, List<GameRule>> gameRuleSource)
        {
            isInitialized = true;
            isServer = true;
            gameRuleCache = gameRuleSource;
        }
        
        /// <summary>
        /// Unlike SetRules, this leaves isInitialized and isServer unchanged.
        /// </summary>
        public static void SetActions(Dictionary<GameMode,List<GameAction>> gameActionSource)
        {
            gameActionCache = gameActionSource;
        }

        public static void AddCachedObjects( GameDataCacheMessage obj )
        {
            isInitialized = true;
            isServer = false;

            // Rules are merged before actions; a null list in the message makes its foreach throw.
            AddRules( obj.gameRules );
            AddAction( obj.gameActions );
        }

        private static void AddRules( List<GameRule> gameRuleEntries )
        {
            lock (gameRuleCache)
            {
                foreach (GameRule ruleEntry in gameRuleEntries)
                {
                    if (!gameRuleCache.ContainsKey(ruleEntry.gameMode))
                    {
                        gameRuleCache.Add(ruleEntry.gameMode, new List<GameRule>());
                    }

                    // Deduplication is per mode by ruleGuid and also catches repeats within the
                    // same message; each check scans the whole list for that mode.
                    if ( gameRuleCache[ruleEntry.gameMode].All( x =>ruleEntry.ruleGuid != x.ruleGuid ))
                    {
                        gameRuleCache[ruleEntry.gameMode].Add(ruleEntry);
                    }
                }
            }
        }

        private static void AddAction( List<MatchAction> gameActionEntries )
        {
            lock (gameActionCache)
            {
                foreach (var actionEntry in gameActionEntries)
                {
                    // Each entry must be a GameAction at runtime, or the cast throws
                    // InvalidCastException after earlier entries have already been added.
                    var gameActionEntry = (GameAction)actionEntry;

                    if (!gameActionCache.ContainsKey(gameActionEntry.gameMode))
                    {
                        gameActionCache.Add(gameActionEntry.gameMode, new List<GameAction>());
                    }

                    if ( gameActionCache[gameActionEntry.gameMode].All( x =>gameActionEntry.actionGuid != x.actionGuid ))
                    {
                        gameActionCache[gameActionEntry.gameMode].Add(gameActionEntry);
                    }
                }

            }
        }

        /// <summary>
        /// Empties the dictionaries in place, so dictionaries given to SetRules or SetActions are
        /// emptied as well.
        /// </summary>
        public static void Clear()
        {
            if (ignoreClear == true)
            {
                return;
            }

            isInitialized = false;
            isServer = false;
            gameActionCache.Clear();
            gameRuleCache.Clear();
        }
        
        public static bool IsInitialized()
        {
            return isInitialized;
        }
        
    }

    [System.Serializable]
    public class GameDataCacheMessage
    {
        /// <summary>
        /// Starts as an empty list, so a message built without rules adds nothing.
        /// </summary>
        [JsonProperty]
        public List<GameRule> gameRules = new List<GameRule>();
        
        [JsonProperty]
        public List<MatchAction> gameActions = new List<MatchAction>();
    }
}
