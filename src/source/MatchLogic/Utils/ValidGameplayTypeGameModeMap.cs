/*
 * Holds which game modes each gameplay type allows, and uses that table to validate a pair or to
 * replace an invalid value. Debug is allowed for every listed type. Beyond that, Ranked allows
 * only Standard, BuildAndBattle allows only BuildAndBattle, and the other types allow Standard,
 * Expanded and TrainerTrials.
 */
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic.source.MatchLogic.Utils
{
    public static class ValidGameplayTypeGameModeMap
    {
        private static readonly Dictionary<GameplayType, List<GameMode>> gameplayTypeGameModeMap = new Dictionary<GameplayType, List<GameMode>>()
        {
            {GameplayType.Ranked, new List<GameMode>(){ GameMode.Standard, GameMode.Debug } },
            {GameplayType.Friend, new List<GameMode>()
                { GameMode.Standard, GameMode.Expanded, GameMode.TrainerTrials, GameMode.Debug } },
            {GameplayType.Casual, new List<GameMode>()
                { GameMode.Standard, GameMode.Expanded, GameMode.TrainerTrials, GameMode.Debug } },
            {GameplayType.Lobby, new List<GameMode>()
                { GameMode.Standard, GameMode.Expanded, GameMode.TrainerTrials, GameMode.Debug } },
            {GameplayType.Offline, new List<GameMode>()
                { GameMode.Standard, GameMode.Expanded, GameMode.TrainerTrials, GameMode.Debug } },
            {GameplayType.BuildAndBattle, new List<GameMode>(){ GameMode.BuildAndBattle, GameMode.Debug } }
        };
        
        public static bool IsValid(GameplayType gameplayType, GameMode gameMode)
        {
            // A gameplay type missing from the table is never valid with any mode.
            if (gameplayTypeGameModeMap.TryGetValue(gameplayType, out var validGameModes) &&
                validGameModes != null && 
                validGameModes.Contains(gameMode))
            {
                return true;
            }
            return false;
        }

        public static GameplayType CorrectGameplayTypeIfInvalid(GameplayType gameplayTypeToValidate)
        {
            if (gameplayTypeGameModeMap.ContainsKey(gameplayTypeToValidate)){ return gameplayTypeToValidate; }
            // Any gameplay type not in the table is replaced with Casual.
            return GameplayType.Casual;
        }

        public static GameMode CorrectGameModeIfInvalid(GameplayType gameplayType, GameMode gameModeToValidate)
        {
            // None of the listed entries is null or empty, so the null and count checks only
            // matter if the table is edited.
            if(gameplayTypeGameModeMap.TryGetValue(gameplayType, out var validGameModes) && 
               validGameModes != null && 
               validGameModes.Count > 0)
            {
                if (validGameModes.Contains(gameModeToValidate))
                {
                    return gameModeToValidate;
                }
                // Falls back to the first listed mode: Ranked with Expanded becomes Standard, and
                // BuildAndBattle with Standard becomes BuildAndBattle.
                return validGameModes[0];
            }
            // An unlisted gameplay type gives Standard. This is the same result as correcting the
            // type to Casual first and then taking Casual's first mode.
            return GameMode.Standard;
        }
    }
}
