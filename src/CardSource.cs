using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace MatchLogic
{
    /// <summary>
    /// Standard card object
    /// </summary>
    [System.Serializable]

    public class CardSource
    {
        /// <summary>
        /// Parses releaseDate lazily and caches the result; MaxValue means "not parsed yet".
        /// </summary>
        public DateTime GetReleaseDateTime()
        {
            // A missing or unparsable date is retried on every call and MaxValue is returned.
            if (this.releaseDateTime == DateTime.MaxValue)
            {
                if (!string.IsNullOrEmpty(this.releaseDate))
                {
                    // Parsed with the invariant culture and turned to UTC, so the result does not
                    // depend on the machine's locale or time zone.
                    if (DateTime.TryParse(this.releaseDate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var result))
                    {
                        this.releaseDateTime = result;
                    }
                }
            }

            return this.releaseDateTime;
        }

        
        [JsonConstructor]
        public CardSource()
        {
        }
        
        /// <summary>
        /// The unique id for this card (could be GUID)
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public string cardSourceID = "";
                
        /// <summary>
        /// The logic id for this card that identifies an archetype
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public string cardArchetypeID = "";

        /// <summary>
        /// The logic id for this card that identifies the resource pack of logic data
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public string logicSourceID = "";

        /// <summary>
        /// The name of the card
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public string cardName = "";

        /// <summary>
        /// The type of card this is (Daldedor, Energy, Trainer)
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [DefaultValue(CardFormat.Daldedor)]
        public CardFormat cardFormat = CardFormat.Daldedor;

        /// <summary>
        /// Read-only access to the raw date string; ignored by Json.NET so it is not written twice.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string ReleaseDate
        {
            get
            {
                return releaseDate;
            }
        }

        [Newtonsoft.Json.JsonProperty]
        public string releaseDate = "";

        [Newtonsoft.Json.JsonProperty]
        public bool hideRetreat = false;

        [Newtonsoft.Json.JsonProperty]
        public bool canUseSupporterOnMatchFirstTurn = false;

        [Newtonsoft.Json.JsonProperty]
        public string cardGroupId = "";

        [Newtonsoft.Json.JsonProperty]
        public bool isCardFragment = false;

        [Newtonsoft.Json.JsonProperty]
        public string evolvesFrom = "";

        /// <summary>
        /// The cards in the evolution chain for a card
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public List<string> evolvesFromBase = new List<string>();

        /// <summary>
        /// The cards this daldedor can evolve info
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public List<string> evolvesInto = new List<string>();

        /// <summary>
        /// Daldedor's element 
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public List<EnergyType> cardTyping = new List<EnergyType>();

        [Newtonsoft.Json.JsonProperty]
        [DefaultValue(CardStage.Basic)]
        public CardStage cardStage = CardStage.Basic;

        /// <summary>
        /// Daldedor's weaknesses
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public List<EnergyType> weakness = new List<EnergyType>();

        [Newtonsoft.Json.JsonProperty]
        public int weaknessAmt = 0;

        /// <summary>
        /// Daldedor's resistances
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public List<EnergyType> resistance = new List<EnergyType>();

        [Newtonsoft.Json.JsonProperty]
        public int resistanceAmt = 0;

        [Newtonsoft.Json.JsonProperty]
        public int hp = 0;

        /// <summary>
        /// Cost of retreating
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public int retreatCost = 0;

        [Newtonsoft.Json.JsonProperty]
        public int prizeValue = 0;

        /// <summary>
        /// Energy value of this card (meant for energy cards) 
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public string energyVal = "";

        /// <summary>
        /// Energy sprite value of the card
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public string energySprite = "";

        /// <summary>
        /// The card properties this card has defined in the JSON data
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public List<CardProperty> cardProperties = new List<CardProperty>();

        /// <summary>
        /// The passive actions that this card can do once at the start of the match
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public List<PassiveAction> passiveActions = new List<PassiveAction>();

        /// <summary>
        /// The actions that are run when a card effect is run by a player
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public List<CardAction> useActions = new List<CardAction>();

        /// <summary>
        /// The actions that trigger based on certain conditions
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public List<TriggeredAction> triggeredActions = new List<TriggeredAction>();
        

        /// <summary>
        /// The attach targets of this card
        /// When the player drags a trainer card onto a target
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public List<CardAttachTarget> attachTargets = new List<CardAttachTarget>();

        /// <summary>
        /// The energy value defined in json of the card
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public List<EnergyValue> energyValues = new List<EnergyValue>();

        /// <summary>
        /// The parsed date cache is not serialized, so a clone starts with MaxValue and parses
        /// again on first use.
        /// </summary>
        [NonSerialized]
        DateTime releaseDateTime = DateTime.MaxValue;

        /// <summary>
        /// Clones a card and deserializes all fields
        /// </summary>
        /// <returns>A new, deep copy of the card source</returns>
        public CardSource Clone()
        {
            // The serialize and deserialize settings must agree on types and members, or the copy
            // loses data.
            var json = JsonConvert.SerializeObject(this, SerializeResolver.settings);
            return JsonConvert.DeserializeObject<CardSource>(json, DeserializeResolver.settings);
        }
    }
}
