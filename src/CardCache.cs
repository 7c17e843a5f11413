/*
 * Keeps one process-wide static catalog of card definitions keyed by card ID, along with evolution
 * entries, a bounded cache of name searches and the HP range of Daldedor cards. It is filled in
 * one of two ways. Add merges cards under a lock and marks the cache client-side. SetCache swaps
 * in whole dictionaries, marks the cache server-side and recomputes the HP range. Get reads under
 * the same lock only on the client path, the Find methods turn lookups into printable text, and
 * Clear resets all state unless ignoreClear is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

namespace MatchLogic
{
    public static class CardCache
    {
        //static version of data for client code
        private static Dictionary<string, CardSource> cachedCards = new Dictionary<string, CardSource>();
        private static Dictionary<string, CardEvolutionEntry> cachedEvolutionData = new Dictionary<string, CardEvolutionEntry>();
        /// <summary>
        /// Maps a search string to its result list in insertion order, so index 0 is always the
        /// oldest entry and GetByName can evict it first.
        /// </summary>
        private static OrderedDictionary cachedLookups = new OrderedDictionary();

        public static string buildDate = "";
        public static bool ignoreClear = false;
        private static bool initialized = false;

        public static IReadOnlyDictionary<string, CardSource> CachedCards => cachedCards;

        public static IReadOnlyDictionary<string, CardEvolutionEntry> CachedEvolutionData => cachedEvolutionData;

        /// <summary>
        /// Set by SetCache and cleared by Add and Clear; it decides whether Get takes the lock.
        /// </summary>
        internal static bool isServer = false;

        /// <summary>
        /// Starts at int.MaxValue so the first Daldedor card's hp always replaces it; the high
        /// bound mirrors this from int.MinValue.
        /// </summary>
        private static int _lowestHPThreshold = int.MaxValue;
        
        internal static int LowestHPThreshold => _lowestHPThreshold;
        
        private static int _highestHPThreshold = int.MinValue;
        
        internal static int HighestHPThreshold => _highestHPThreshold;
        
        
        /// <summary>
        /// TryAdd skips a card whose ID is already present, so the first copy wins. HP bounds are
        /// not recomputed here; only SetCache does that.
        /// </summary>
        public static void Add(IEnumerable<CardSource> cards)
        {
            lock(cachedCards)
            {
                initialized = true;
                isServer = false;
                foreach( CardSource card in cards )
                {
                    cachedCards.TryAdd(card.cardSourceID, card);
                }
            }

        }

        /// <summary>
        /// Stores the caller's dictionaries by reference, so later edits to them, and Clear, act on
        /// the same objects. No lock is taken here.
        /// </summary>
        public static void SetCache(Dictionary<string, CardSource> cardSourceData, Dictionary<string, CardEvolutionEntry> evolutionData)
        {
            initialized = true;
            isServer = true; //cache directly set so only expected to occur on server dlls (may not be true though)
            cachedCards = cardSourceData;
            cachedEvolutionData = evolutionData;
            SetHPThreshold();
        }

        /// <summary>
        /// Only Daldedor cards count. Thresholds only widen, so they stay at MaxValue and MinValue
        /// until such a card is seen, and Clear must run to shrink them.
        /// </summary>
        internal static void SetHPThreshold()
        {
            if ( cachedCards == null )
            {
                return;
            }
            
            foreach ( KeyValuePair<string, CardSource> pair in cachedCards )
            {
                CardSource card = pair.Value;
                // The property pattern also skips null card values. Example: Daldedor cards with
                // hp 60, 120 and 90 leave the bounds at 60 and 120.
                if (card is not { cardFormat: CardFormat.Daldedor }) continue;
                        
                if ( _lowestHPThreshold > pair.Value.hp )
                {
                    _lowestHPThreshold = pair.Value.hp;
                }

                if ( _highestHPThreshold < pair.Value.hp )
                {
                    _highestHPThreshold = pair.Value.hp;
                }
            }
        }

        public static CardSource Get( string cardID )
        {

            // Reads skip the lock only while isServer is true; because Add resets it to false, any
            // merge sends later reads back through the locked path.
            if(isServer)
            {
                return GetCard(cardID);
            }
            else
            {
                lock(cachedCards)
                {
                    return GetCard(cardID);
                }
            }

        }

        /// <summary>
        /// A null or empty ID returns null without logging. An unknown ID is logged at LOG level,
        /// which the default logger's level mask drops, and also returns null.
        /// </summary>
        static CardSource GetCard( string cardID )
        {
            if (string.IsNullOrEmpty(cardID))
            {
                return null;
            }

            if (cachedCards.TryGetValue(cardID, out CardSource card))
            {
                return card;
            }
            else
            {
                PelnetorServiceLogger.Log("CardID " + cardID + " not found", PelnetorServiceLogger.LogLevel.LOG);
                return null;
            }
        }

        public static int GetCacheSize()
        {
            return cachedCards.Count;
        }

        /// <summary>
        /// Every space-separated term must appear in the card name, ignoring case. For example,
        /// "fire dra" matches "Fire Dragon" but not "Ice Dragon". Empty terms from repeated spaces
        /// match any name, and results are "ID: name" strings.
        /// </summary>
        public static List<string> GetByName(string cardName)
        {
            // A hit returns the cached list instance itself. Keys compare case-sensitively, and
            // cached results are not refreshed when cards are added later; only Clear drops them.
            if ( cachedLookups.Contains( cardName ) )
            {
                return (List<string>)cachedLookups[cardName];
            }
            List<string> list = new List<string>();
            if (!string.IsNullOrEmpty(cardName))
            {
                string[] strArrays = cardName.Split(' ');

                foreach (KeyValuePair<string, CardSource> entry in cachedCards)
                {
                    bool hasTerms = true;
                    foreach( string phrase in strArrays )
                    {
                        if( entry.Value.cardName.ToLower().Contains( phrase.ToLower() ) == false )
                        {
                            hasTerms = false;
                            break;
                        }
                    }
                    if( hasTerms == true )
                    {
                        list.Add(entry.Value.cardSourceID + ": " + entry.Value.cardName);
                    }
                }
            }

            // Only non-empty results are cached, so a search with no matches rescans every card
            // each time.
            if( list.Count > 0 )
            {
                if( cachedLookups.Count >= 100 )
                {
                    cachedLookups.RemoveAt( 0 );
                }
                cachedLookups.Add( cardName, list );
            }
            return list;
        }


        /// <summary>
        /// Clears the dictionaries in place rather than replacing them, so dictionaries handed to
        /// SetCache are emptied too. The HP bounds return to their starting sentinels.
        /// </summary>
        public static void Clear()
        {
            if (ignoreClear == true)
            {
                return;
            }

            initialized = false;
            isServer = false;
            cachedCards.Clear();
            cachedLookups.Clear();
            cachedEvolutionData.Clear();
            _lowestHPThreshold = int.MaxValue;
            _highestHPThreshold = int.MinValue;
        }

        public static bool IsInitialized()
        {
            return initialized;
        }

        /// <summary>
        /// Falls back to a name search when the input is not a known ID or the card has an empty
        /// name; non-Daldedor cards print only their name.
        /// </summary>
        public static string FindCardByID(string input)
        {
            CardSource cardSource = CardCache.Get(input);

            if (cardSource == null || cardSource.cardName == "")
            {
                return FindCardByName(input);
            }
            else
            {
                StringBuilder outputBuilder = new StringBuilder();
                outputBuilder.AppendLine("Name: " + cardSource.cardName);

                if (cardSource.cardFormat == CardFormat.Daldedor)
                {
                    outputBuilder.AppendLine("Stage: " + cardSource.cardStage);
                    if (cardSource.evolvesFrom != "")
                    {
                        outputBuilder.AppendLine("Evolves from: " + cardSource.evolvesFrom);
                    }
                    outputBuilder.AppendLine("HP: " + cardSource.hp);
                    foreach (PassiveAction a in cardSource.passiveActions)
                    {
                        outputBuilder.AppendLine("Passive: " + a.EffectName);
                    }
                    foreach (CardAction a in cardSource.useActions)
                    {
                        outputBuilder.AppendLine("Active: " + a.actionName + " " + a.energyCost);
                    }
                    foreach (EnergyType t in cardSource.cardTyping)
                    {
                        outputBuilder.AppendLine("Type: " + t);
                    }
                    foreach (EnergyType w in cardSource.weakness)
                    {
                        // Example: a Fire weakness with weaknessAmt 2 prints "Weakness: Fire x2";
                        // every listed weakness type shows the same single amount.
                        outputBuilder.AppendLine("Weakness: " + w + " x" + cardSource.weaknessAmt);
                    }
                    foreach (EnergyType r in cardSource.resistance)
                    {
                        outputBuilder.AppendLine("Resistance: " + r + " -" + cardSource.resistanceAmt);
                    }
                    outputBuilder.AppendLine("Prize value: " + cardSource.prizeValue);
                    // The final line uses Append, so Daldedor text has no trailing newline, while
                    // a non-Daldedor card's text does end with one.
                    outputBuilder.Append("Retreat cost: " + cardSource.retreatCost);
                }

                return outputBuilder.ToString();
            }
        }

        private static string FindCardByName(string input)
        {
            List<string> result = CardCache.GetByName(input);

            if (result.Count == 0)
            {
                return "Cards with '" + input + "' not found";
            }
            else
            {
                StringBuilder outputBuilder = new StringBuilder();
                // Results are written one per line, with the last one appended bare. Three matches
                // give two AppendLine calls and then result.Last(), leaving no trailing newline.
                for ( int i=0; i < (result.Count-1); i++ )
                {
                    outputBuilder.AppendLine(result[i]);
                }

                outputBuilder.Append(result.Last());
                return outputBuilder.ToString();
            }
        }
        
    }
}
