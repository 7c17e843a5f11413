/*
 * Models one card's state in a match and works out its effective game values from its static card
 * data plus the status effects the working board reports as active on it. Card data is loaded
 * lazily through cardSource. Attached energy, tools, Daldedor stages and stadiums are child
 * CardEntity lists, and the attach, detach, evolve, devolve and swap methods keep their parent IDs
 * and positions in step. Moves go through SetPosition, which records previous positions, moves
 * attachments along, sets turn metadata and appends movement history. Cost, HP, type, weakness,
 * resistance, retreat, prize and tool-limit getters start from card data and fold in effects by
 * tag, and cloning round-trips the entity through Newtonsoft JSON.
 */
using System;
using System.Collections.Generic;
using MatchLogic.source.MatchLogic.MatchData;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Linq;
using MatchLogic.StatusEffectTypes;

namespace MatchLogic
{
	/// <summary>
	/// An entity that represents a card in a given match, containing additional metadata and information
	/// on a card such as its current Damage Counters, Prize Values, and such from the <see cref="source.MatchLogic.MatchData.CardSource"/>
	/// </summary>
	[Serializable()]
	public class CardEntity : MatchEntity, ICardEntityProvider
	{
		// arbitrary number. 1 means two full turns ago.
		private const int Movement_History_Threshold = 2;
		
		/// <summary>
		/// Key into the card cache that cardSource resolves lazily. It is also printed in log
		/// strings, and when it is empty ToFullLogString returns an empty string.
		/// </summary>
		[JsonProperty]
		public string cardSourceID;
        /// <summary>
        /// Ability names added by BlockAbility. Duplicates are kept, so each block needs its own
        /// UnblockAbility call before the ability reads as unblocked.
        /// </summary>
        [JsonProperty]
        private List<string> blockedAbilities = new List<string>();
        /// <summary>
        /// Effect IDs added through BlockEffect and BlockEffects. Duplicates are kept, and only
        /// ClearBlockedEffects empties the list.
        /// </summary>
        [JsonProperty] 
        private List<string> blockedEffectIDs = new List<string>();
        /// <summary>
        /// Match start version. MatchStartTime reads its date, falling back to the default
        /// version's date when it is null, and the server-side sanitizer in cardSource uses that
        /// date.
        /// </summary>
        [JsonProperty]
		public DateBasedVersion cacheVersion;
		
		/// <summary>
		/// Earlier evolution stages and fragment cards held under this card, newest first.
		/// EvolveDaldedor adds the evolved-from card before that card's own stack, and inherit
		/// effects read index 0 as the most recent stage.
		/// </summary>
		[JsonProperty] 
		public List<CardEntity> attachedDaldedor = new List<CardEntity>();

		/// <summary>
		/// Energy cards attached to this card. GetTotalEnergy concatenates their energy values in
		/// this order, and GetCardFormat reports any card found here as SpecialEnergy.
		/// </summary>
		[JsonProperty] 
		public List<CardEntity> attachedEnergy = new List<CardEntity>();

		/// <summary>
		/// Tool cards attached to this card. Their use actions are offered through this card unless
		/// a BlockCardActions effect on the tool blocks TrainerTool actions, and GetCardFormat
		/// reports any card found here as TrainerTool.
		/// </summary>
		[JsonProperty] 
		public List<CardEntity> attachedTools = new List<CardEntity>();

		/// <summary>
		/// Stadium cards attached here. They follow SetAttachedPositions and appear in
		/// AllAttachedCards, but OverridePosition and GetEntitiesThatOwnAction do not visit them.
		/// </summary>
		[JsonProperty]
		public List<CardEntity> attachedStadiums = new List<CardEntity>();
		
		/// <summary>
		/// One entry per change of game position. AddMovementHistory appends entries and
		/// ClearOldMovementHistory prunes them.
		/// </summary>
		[JsonProperty]
		public List<CardMovementHistory> cardMovementHistory = new List<CardMovementHistory>();
		
		/// <summary>
		/// Damage counters. ModifyDamageCounters and SetDamageCounters keep this at zero or above,
		/// while SwapProperties exchanges the raw values directly. GetTotalDamage converts them to
		/// damage.
		/// </summary>
		[JsonProperty] 
		public int damageCounters;
		
		/// <summary>
		/// Set on the fragment card that carries the combined card. When true, the use, triggered
		/// and passive action getters also collect actions from attached Daldedor whose
		/// attachedFragmentCard flag is set.
		/// </summary>
		[JsonProperty] 
		public bool mainFragmentCard;
		
		/// <summary>
		/// Marks a fragment card whose actions are pulled into the main fragment card it is
		/// attached to.
		/// </summary>
		[JsonProperty] 
		public bool attachedFragmentCard;

		/// <summary>
		/// Position before the current one. SetPrevPosition updates it except when the incoming
		/// previous position is a hidden pending zone.
		/// </summary>
		[JsonProperty][DefaultValue(BoardPos.Player1Hand)] 
		public BoardPos previousPos;

		/// <summary>
		/// Parent the card was attached to before its last DetachCard. DevolveDaldedor clears it on
		/// the card it devolves to.
		/// </summary>
		[JsonProperty] 
		public string previousParentEntityID;
		
		/// <summary>
		/// ID of the card this one is attached to, or empty when it is not attached. It feeds
		/// GetCardFormat and the parent term of the IsStateChanged hash.
		/// </summary>
		[JsonProperty] 
		public string currentParentEntityID;
		
		/// <summary>
		/// Current position with hidden pending zones skipped, so it keeps the last real zone while
		/// the card sits in one. IsPrivate and the movement history read this instead of
		/// currentPos.
		/// </summary>
		[JsonProperty][DefaultValue(BoardPos.Player1Hand)] 
		public BoardPos currentGamePos { get; private set; }
			
		/// <summary>
		/// Previous position with both hidden and visible pending zones skipped. AddMovementHistory
		/// compares it against currentGamePos.
		/// </summary>
		[JsonProperty][DefaultValue(BoardPos.Player1Hand)] 
		public BoardPos previousGamePos { get; private set; }

		/// <summary>
		/// Per-flag counters raised by IncrementMatchData. A flag that was never incremented reads
		/// as zero through GetMatchBattleFlagData.
		/// </summary>
		[JsonProperty]
		public Dictionary<MatchBattleFlag, uint> battleFlagCounts = new Dictionary<MatchBattleFlag, uint>();

		/// <summary>
		/// Strategy that answers the status-effect queries. Every wrapper in the status-effect
		/// region first calls SetICardEntityGetStatusEffects, so the strategy always matches the
		/// board's UsePassiveEffectsStoredOnCardEntity setting before use.
		/// </summary>
		[JsonProperty]
		public ICardEntityGetStatusEffects cardEntityGetStatusEffects { get; private set; } = new CardEntityGetStatusEffects_PassiveStatusEffectsRetainedOnCardEntity();

		/// <summary>
		/// When this is not NONE, GetCardFormat returns it before any other rule. It is not
		/// serialized, so copies made by CopyCard or DuplicateCard start without it.
		/// </summary>
		[JsonIgnore]
		private CardFormat cardFormatOverride = CardFormat.NONE;

		/// <summary>
		/// Action name that GetAdditionalUseActionsFromPriorEvolutionOfBreakCard requires on a
		/// ModifyUsableActions effect before it grants that effect's actions.
		/// </summary>
		[JsonIgnore]
		private const string breakEvolutionGameAction = "BreakEvolution";

		/// <summary>
		/// Parameterless constructor used by JSON deserialization. Field initializers supply empty
		/// lists and the stored-passive strategy, and JSON values then overwrite them.
		/// </summary>
		[JsonConstructor]
		public CardEntity() : base(){}

		/// <summary>
		/// Wraps card data that is already loaded, so cardSource returns it without a cache lookup.
		/// A null source gives an empty cardSourceID.
		/// </summary>
		public CardEntity(CardSource cardSource)
		{
			this.cardSourceID = cardSource?.cardSourceID ?? string.Empty;
			_cardSource = cardSource;
		}

		/// <summary>
		/// Builds a card at targetPos for a player. currentGamePos takes the base-assigned
		/// currentPos only when that is not a hidden pending zone, and SetPrevPosition applies its
		/// pending-zone filters to targetPos. A card created into a pending zone therefore leaves
		/// those game positions at their default value.
		/// </summary>
		public CardEntity(string cardSourceID, string ownerUserID, bool isPlayer1, BoardPos targetPos, DateBasedVersion matchStartTimeVersion, MatchBoard matchBoard = null) : base(ownerUserID, isPlayer1, targetPos)
		{
			if (matchBoard != null)
			{
				SetICardEntityGetStatusEffects(matchBoard);
			}
			this.cardSourceID = cardSourceID;
			this.cacheVersion = matchStartTimeVersion;
			if (currentPos != BoardPos.Player1HiddenPending && currentPos != BoardPos.Player2HiddenPending)
			{
				currentGamePos = currentPos;
			}
			SetPrevPosition(targetPos);
		}
		
		/// <summary>
		/// Builds a card with an empty card source ID and an empty owner. Its player side comes
		/// from prevPos, and curGamePos is stored as given, without the pending-zone filter that
		/// SetCurrentPosition applies.
		/// </summary>
		public CardEntity(string entityID, BoardPos prevPos, BoardPos curPos, BoardPos curGamePos, MatchBoard matchBoard = null) : base(entityID, "", MatchUtils.IsPlayer1Pos(prevPos), curPos)
		{
			if (matchBoard != null)
			{
				SetICardEntityGetStatusEffects(matchBoard);
			}
			cardSourceID = "";
			attachedDaldedor = new List<CardEntity>();
			attachedEnergy = new List<CardEntity>();
			attachedTools = new List<CardEntity>();
			currentGamePos = curGamePos;
			SetPrevPosition(prevPos);
		}

		[JsonIgnore]
		public CardEntity cardEntity => this;
		
		[JsonIgnore]
		private CardSource _cardSource;

		public DateTime MatchStartTime => cacheVersion?.VersionDate ?? DateBasedVersion.DefaultVersion.VersionDate;

		/// <summary>
		/// Loads card data on first read and keeps it until ClearCachedCardSource is called. On the
		/// server, the cached entry passes through an evolution-data sanitizer built for
		/// MatchStartTime, so cacheVersion must be set before the first read. Many getters below
		/// fall back to defaults when this is null.
		/// </summary>
		[JsonIgnore]
		public CardSource cardSource 
		{ 
			get
			{
				if (_cardSource == null)
				{
					var cache = GetCardCache();
					_cardSource = cache.Get(cardSourceID);
					if (cache.IsServer)
					{
						IEvolutionDataSanitizerFactory factory = new EvolutionDataSanitizerFactory(cache.CachedEvolutionEntries);
						IEvolutionDataSanitizer cardDataSanitizer = factory.CreateEvolutionDataSanitizer(MatchStartTime);
						_cardSource = cardDataSanitizer.RetrieveSanitizeData(_cardSource);
					}
				}

				return _cardSource;
			}
		}

		/// <summary>
		/// Drops the loaded card data, so the next cardSource read fetches it again and, on the
		/// server, sanitizes it again. This is needed after cardSourceID or cacheVersion changes.
		/// </summary>
		public void ClearCachedCardSource()
		{
			_cardSource = null;
		}

		/// <summary>
		/// Chooses the stored-passive strategy when the board's UsePassiveEffectsStoredOnCardEntity
		/// flag is true and the original strategy otherwise. A null strategy, as after
		/// deserializing a null value, is first replaced with the original one and then switched if
		/// the flag asks for it. A strategy that is already the right kind is kept, so any state it
		/// holds survives repeated calls.
		/// </summary>
		public void SetICardEntityGetStatusEffects(MatchBoard matchBoard)
		{
			if (cardEntityGetStatusEffects == null)
			{
				cardEntityGetStatusEffects = new CardEntityGetStatusEffects_Original();
			}
			var isOriginalClass = cardEntityGetStatusEffects is CardEntityGetStatusEffects_Original;
			if (!matchBoard.UsePassiveEffectsStoredOnCardEntity && !isOriginalClass)
			{
				cardEntityGetStatusEffects = new CardEntityGetStatusEffects_Original();
			}
			else if(matchBoard.UsePassiveEffectsStoredOnCardEntity && isOriginalClass)
			{
				cardEntityGetStatusEffects = new CardEntityGetStatusEffects_PassiveStatusEffectsRetainedOnCardEntity();
			}
		}

		/// <summary>
		/// These pass-through properties read card data and fall back to empty values when none is
		/// loaded. logicSourceID falls back to cardSourceID instead.
		/// </summary>
		[JsonIgnore]
		public string cardArchetypeID => cardSource?.cardArchetypeID ?? "";
		[JsonIgnore]
		public string logicSourceID => cardSource?.logicSourceID ?? cardSourceID;
		[JsonIgnore]
		public string evolvesFrom => cardSource?.evolvesFrom ?? "";

		[JsonIgnore]
		public List<string> evolvesFromBase => cardSource?.evolvesFromBase ?? new List<string>();

		/// <summary>
		/// Joins the non-empty base names as bracketed items, each followed by a semicolon. Base
		/// names A and B give "[A];[B];", and an empty list gives an empty string.
		/// </summary>
		[JsonIgnore]
		public string evolvesFromBaseString
		{
			get
			{
				var evolvesFromBaseList = evolvesFromBase;
				var evolvesFromBaseStr = "";
				foreach (var evolvesFromValue in evolvesFromBaseList)
				{
					if (!string.IsNullOrEmpty(evolvesFromValue))
					{
						evolvesFromBaseStr += "[" + evolvesFromValue + "];";
					}
				}

				return evolvesFromBaseStr;
			}
		}

		[JsonIgnore]
		public List<string> evolvesInto => cardSource?.evolvesInto ?? new List<string>();

		/// <summary>
		/// Same bracketed, semicolon-terminated format as evolvesFromBaseString, built from
		/// evolvesInto.
		/// </summary>
		[JsonIgnore]
		public string evolvesIntoString
		{
			get
			{
				var evolvesIntoList = evolvesInto;
				var evolvesIntoStr = "";
				foreach (var evolvesIntoValue in evolvesIntoList)
				{
					if (!string.IsNullOrEmpty(evolvesIntoValue))
					{
						evolvesIntoStr += "[" + evolvesIntoValue + "];";
					}
				}

				return evolvesIntoStr;
			}
		}

		[JsonIgnore]
		public string cardName => cardSource?.cardName ?? "";
		[JsonIgnore]
		public CardFormat baseCardFormat => cardSource?.cardFormat ?? CardFormat.NONE;
		[JsonIgnore]
		public List<EnergyType> baseCardType => cardSource?.cardTyping ?? new List<EnergyType>();

		[JsonIgnore]
		public string cardEnergyIcon => cardSource?.energySprite ?? "";

		[JsonIgnore]
		public List<CardProperty> cardProperties => cardSource?.cardProperties ?? new List<CardProperty>();

		/// <summary>
		/// Adds a non-negative delta to the flag's count and creates the entry on first use.
		/// Negative deltas are ignored, so counts never decrease through this method. For example,
		/// increments of 2 and then 3 leave the count at 5.
		/// </summary>
		public void IncrementMatchData(MatchBattleFlag battleFlag, int delta)
		{
			if (delta < 0)
			{
				return;
			}

			if (battleFlagCounts.ContainsKey(battleFlag))
			{
				battleFlagCounts[battleFlag] += (uint) delta;
			}
			else
			{
				battleFlagCounts.Add(battleFlag, (uint)delta);
			}
		}

		/// <summary>
		/// Returns the stored count, or zero for a flag that was never incremented.
		/// </summary>
		public uint GetMatchBattleFlagData(MatchBattleFlag battleFlag)
		{
			return battleFlagCounts.GetValueOrDefault(battleFlag);
		}

		/// <summary>
		/// Zeroes the stored hash, so the next IsStateChanged call records a fresh baseline and
		/// reports no change.
		/// </summary>
		public void ResetState()
		{
			lastCheckedState = 0;
		}
		
		/// <summary>
		/// Hashes format, retreat cost, type, weakness, resistance and parent, then compares the
		/// result with the last stored hash. A stored value of zero means there is no baseline: the
		/// call stores the hash and returns false. With saveState false the baseline is left in
		/// place, so repeated checks keep reporting the same change until a call saves it.
		/// </summary>
		public bool IsStateChanged(bool saveState, StateInformation stateInformation)
		{
			int code = 23;
			code += GenerateSimpleHashCode((int)GetCardFormat(stateInformation.matchOperation.workingBoard), code);
			code += GenerateSimpleHashCode(GetRetreatCost(stateInformation), code);

			var cardType = GetCardType(stateInformation);
			foreach (var energyType in cardType)
			{
				code += GenerateSimpleHashCode((int)energyType, code);
			}
			
			var cardWeakness = GetCardWeakness(stateInformation);
			foreach (var energyType in cardWeakness)
			{
				code += GenerateSimpleHashCode((int)energyType, code);
			}
			
			var cardResistance = GetCardResistance(stateInformation);
			foreach (var energyType in cardResistance)
			{
				code += GenerateSimpleHashCode((int)energyType, code);
			}

			// An unattached card adds nothing for its parent, while an attached card adds a hash
			// of its parent's GUID-form ID.
			code += string.IsNullOrEmpty(currentParentEntityID) ? 0 : GenerateHashFromGuid(currentParentEntityID);

			if (lastCheckedState == 0)
			{
				lastCheckedState = code;
				return false;
			}

			var isDifferent = code != lastCheckedState;
			
			if (saveState)
			{
				lastCheckedState = code;
			}

			return isDifferent;
		}

		#region Attach and Detachment
		/// <summary>
		/// Points the attached card at this parent and, unless evolving, moves it to this card's
		/// position. The hand check reads the card's position before that move. Cards coming from
		/// either hand are appended to this card's per-turn metadata list, so attaching x and then
		/// y from hand leaves "[x];[y]". No attachment list is changed here; the typed Attach
		/// methods add the card afterward.
		/// </summary>
		internal void AttachCard(CardEntity cardEntity, StateInformation stateInformation, bool evolving = false)
		{
			cardEntity.currentParentEntityID = entityID;
			BoardPos newPos = cardEntity.currentPos;
			// This is to track if a card(s) was attached to a daldedor from hand
			if (newPos == BoardPos.Player1Hand || newPos == BoardPos.Player2Hand)
			{
				var cardTagsMetadata = this.GetMetaData<string>(MetaDataKey.CardsAttachedFromHandToSelfThisTurn);
				if (string.IsNullOrEmpty(cardTagsMetadata))
				{
					cardTagsMetadata = "[" + cardEntity.entityID + "]";
				}
				else
				{
					cardTagsMetadata = cardTagsMetadata + ";" + "[" + cardEntity.entityID + "]";
				}

				this.SetMetaData(MetaDataKey.CardsAttachedFromHandToSelfThisTurn, cardTagsMetadata, isPlayer1, stateInformation, PlayerDuration.UntilEndOfThisTurn);
			}
			// During evolution the attached cards keep their current position, and only their
			// parent changes.
			if (!evolving)
			{
				cardEntity.SetPosition(currentPos, stateInformation);
			}
		}
		
		/// <summary>
		/// Records the old parent as previous, clears the current parent and removes the card from
		/// all four attachment lists. The card's position is left unchanged.
		/// </summary>
		internal void DetachCard(CardEntity cardEntity)
		{
			cardEntity.previousParentEntityID = cardEntity.currentParentEntityID;
			cardEntity.currentParentEntityID = "";
			RemoveAttachment(cardEntity);
		}

		/// <summary>
		/// Removes the card from every attachment list. List.Remove ignores cards that are absent,
		/// so this can be called without knowing which list holds the card.
		/// </summary>
		internal void RemoveAttachment(CardEntity attachment)
		{
			attachedEnergy.Remove(attachment);
			attachedTools.Remove(attachment);
			attachedDaldedor.Remove(attachment);
			attachedStadiums.Remove(attachment);
		}
		
		/// <summary>
		/// AttachCard runs before the list add, so the card's parent ID and position are already
		/// updated when it appears in attachedEnergy.
		/// </summary>
		internal void AttachEnergy(CardEntity fromEntity, StateInformation stateInformation, bool evolving = false)
		{
			AttachCard(fromEntity, stateInformation, evolving);
			attachedEnergy.Add(fromEntity);
		}

		/// <summary>
		/// Attaches each entity as energy in list order. Every element must be a CardEntity or the
		/// cast throws, and this overload always moves the cards to this card's position.
		/// </summary>
		internal void AttachEnergy(List<MatchEntity> fromEntities, StateInformation stateInformation)
		{
			for (var i = 0; i < fromEntities.Count; i++)
			{
				AttachCard((CardEntity)fromEntities[i], stateInformation);
				attachedEnergy.Add((CardEntity)fromEntities[i]);
			}
		}
		
		internal void AttachTool(CardEntity fromEntity, StateInformation stateInformation, bool evolving = false)
		{
			AttachCard(fromEntity, stateInformation, evolving);
			attachedTools.Add(fromEntity);
		}
		
		/// <summary>
		/// Appends to attachedDaldedor. EvolveDaldedor attaches the evolved-from card first and
		/// then that card's earlier stages, so when the list starts empty, index 0 ends up as the
		/// newest stage.
		/// </summary>
		internal void AttachDaldedor(CardEntity fromEntity, StateInformation stateInformation, bool evolving = false)
		{
			AttachCard(fromEntity, stateInformation, evolving);
			attachedDaldedor.Add(fromEntity);
		}

		internal void AttachTool(List<MatchEntity> fromEntities, StateInformation stateInformation)
		{
			for (var i = 0; i < fromEntities.Count; i++)
			{
				AttachCard((CardEntity)fromEntities[i], stateInformation);
				attachedTools.Add((CardEntity)fromEntities[i]);
			}
		}

		/// <summary>
		/// There is no evolving flag here, so the stadium is always moved to this card's position.
		/// </summary>
		internal void AttachStadium(CardEntity fromEntity, StateInformation stateInformation)
		{
			AttachCard(fromEntity, stateInformation);
			attachedStadiums.Add(fromEntity);
		}
		
		/// <summary>
		/// Detaches the tool and records its previous parent. The tool's position is left
		/// unchanged.
		/// </summary>
		internal void RemoveTool(CardEntity cardEntity)
		{
			DetachCard(cardEntity);
			attachedTools.Remove(cardEntity);
		}
		#endregion
		
		/// <summary>
		/// Adds a signed amount and floors the result at zero. For example, 3 counters minus 5
		/// gives 0, not -2.
		/// </summary>
		internal void ModifyDamageCounters(int amount)
		{
			damageCounters += amount;
			damageCounters = Math.Max(0, damageCounters);
		}
		
		/// <summary>
		/// Negative amounts are stored as zero.
		/// </summary>
		internal void SetDamageCounters(int amount)
		{
			damageCounters = amount;
			damageCounters = Math.Max(0, damageCounters);
		}

		#region Serialization Operations
		/// <summary>
		/// Returns an empty string for null. Otherwise it writes JSON with the shared settings, and
		/// attached cards are included because their lists are JsonProperty fields.
		/// </summary>
		public static string SerializeCard(CardEntity cardEntity)
		{
			if (cardEntity == null)
			{
				return "";
			}
			return JsonConvert.SerializeObject(cardEntity, SerializeResolver.settings);
		}

		/// <summary>
		/// Null or empty input yields null rather than an exception.
		/// </summary>
		public static CardEntity DeserializeCard(string serializedCard)
		{
            return !string.IsNullOrEmpty(serializedCard) ? JsonConvert.DeserializeObject<CardEntity>(serializedCard, DeserializeResolver.settings) : null;
        }

		/// <summary>
		/// Returns this same instance, not a copy, when both positions already match, so callers
		/// must not assume they hold an independent object. Otherwise it clones through JSON and
		/// moves the clone, with its Daldedor, tool and energy attachments, to the given positions.
		/// The clone keeps the same entityID.
		/// </summary>
		public CardEntity CopyCard(BoardPos prevPos, BoardPos curPos)
		{
			if (previousPos == prevPos && currentPos == curPos)
			{
				return this;
			}
			
			var copiedCard = DeserializeCard(SerializeCard(this));
			copiedCard.OverridePosition(prevPos, curPos);

			return copiedCard;
		}

		/// <summary>
		/// Clones through JSON and gives only the top card a new GUID. Attached cards inside the
		/// clone keep their original entity IDs, and their currentParentEntityID still names the
		/// old ID.
		/// </summary>
		public CardEntity DuplicateCard()
		{
			CardEntity copiedCard = DeserializeCard(SerializeCard(this));
			
			copiedCard.entityID = Guid.NewGuid().ToString();
			return copiedCard;
		}

		/// <summary>
		/// Sets both positions directly instead of going through SetPosition, so no metadata or
		/// movement history is written. It recurses through Daldedor, tool and energy attachments.
		/// </summary>
		internal void OverridePosition(BoardPos prevPos, BoardPos curPos)
		{
			SetPrevPosition(prevPos);
			SetCurrentPosition(curPos);
			
			foreach (var attachedCard in attachedDaldedor)
			{
				attachedCard.OverridePosition(prevPos, curPos);
			}
			foreach (var attachedCard in attachedTools)
			{
				attachedCard.OverridePosition(prevPos, curPos);
			}
			foreach (var attachedCard in attachedEnergy)
			{
				attachedCard.OverridePosition(prevPos, curPos);
			}
		}
		
		/// <summary>
		/// previousPos ignores hidden pending zones, and previousGamePos also ignores visible
		/// pending zones. A move out of a pending zone therefore leaves the earlier real zone as
		/// the previous game position.
		/// </summary>
		internal void SetPrevPosition(BoardPos prevPos)
		{
			if (prevPos != BoardPos.Player1HiddenPending && prevPos != BoardPos.Player2HiddenPending)
			{
				previousPos = prevPos;
			}	
			if (prevPos != BoardPos.Player1HiddenPending && prevPos != BoardPos.Player2HiddenPending && prevPos != BoardPos.Player1VisiblePending && prevPos != BoardPos.Player2VisiblePending)
			{
				previousGamePos = prevPos;
			}
		}

		/// <summary>
		/// Only hidden pending zones are filtered here, so a visible pending zone does become
		/// currentGamePos. currentPos always takes the new value.
		/// </summary>
		internal void SetCurrentPosition(BoardPos curPos)
		{
			if (curPos != BoardPos.Player1HiddenPending && curPos != BoardPos.Player2HiddenPending)
			{
				currentGamePos = curPos;
			}

			currentPos = curPos;
		}

		/// <summary>
		/// Moves every attachment, stadiums included, through its own SetPosition. Each one
		/// therefore records its own history and metadata and moves its own attachments in turn.
		/// </summary>
		internal void SetAttachedPositions(BoardPos toPos, StateInformation stateInformation)
		{
			//Need to also set the attached cards
			foreach (var attachedCard in attachedDaldedor)
			{
				attachedCard.SetPosition(toPos, stateInformation);
			}
			foreach (var attachedCard in attachedTools)
			{
				attachedCard.SetPosition(toPos, stateInformation);
			}
			foreach (var attachedCard in attachedEnergy)
			{
				attachedCard.SetPosition(toPos, stateInformation);
			}
			foreach (var attachedCard in attachedStadiums)
			{
				attachedCard.SetPosition(toPos, stateInformation);
			}
		}
		
		/// <summary>
		/// The old currentPos must be saved as previous before the base call overwrites it, and
		/// attachments are moved after the base move. Turn metadata and movement history are
		/// written only when the board's GameCurrentPlayer metadata is non-zero, so moves made
		/// before that is set leave no history.
		/// </summary>
		internal override void SetPosition(BoardPos toPos, StateInformation stateInformation, bool swapAttachmentsDamageEffectsMetadataAndMovementHistory = false)
		{
			if (toPos != BoardPos.Player1HiddenPending && toPos != BoardPos.Player2HiddenPending)
			{
				currentGamePos = toPos;
			}
			SetPrevPosition(currentPos); //note that currentPos is not yet updated as it happens in parent base.SetPosition(toPos, stateInformation) call
			
			//Call the base member
			base.SetPosition(toPos, stateInformation, swapAttachmentsDamageEffectsMetadataAndMovementHistory);
			
			SetAttachedPositions(toPos, stateInformation);

			var currentPlayer = stateInformation.matchOperation.workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.GameCurrentPlayer);
			// if more things try using information about the previous position they will need to know which information is invalid when the board is
			// hidden. In the current logic, we can't retroactively hide board entities that we AI has moved from hand to discard, for example, so we
			// record when the last processed turn was and can compare that to the turn for when the game has "near" information about where cards came from
			if (currentPlayer != 0)
			{
				// Player the metadata is scoped to. It is the current player when there is no
				// trigger event or the board entity triggered it, and otherwise the triggering
				// event's player.
				bool triggeringPlayerIsPlayer1 = (stateInformation.triggerEvent == null || stateInformation.triggerEvent.triggerEntity is BoardEntity) ? currentPlayer == (int)PlayerNumber.Player1 : stateInformation.triggerEvent.triggerPlayerIsP1;
				// A move made with the swap flag skips writing the previous-position metadata.
				if (!swapAttachmentsDamageEffectsMetadataAndMovementHistory)
				{
					this.SetMetaData(MetaDataKey.CardPrevBoardPosTurn, previousGamePos.ToString(), triggeringPlayerIsPlayer1, stateInformation, PlayerDuration.UntilBeforeEndOfMyTurn);
				}
				// Any previous position other than an active or bench slot counts as coming into
				// play. Because previousPos is not updated for hidden pending zones, a card
				// passing through one is judged by the zone it was in before that.
				if (previousPos != BoardPos.Player1Active && previousPos != BoardPos.Player1Bench && previousPos != BoardPos.Player2Active && previousPos != BoardPos.Player2Bench)
				{
					this.SetMetaData(MetaDataKey.CardCameIntoPlayThisTurn, 1, triggeringPlayerIsPlayer1, stateInformation, PlayerDuration.UntilBeforeEndOfMyTurn);
				}
				// The turn number comes from the board's TotalTurnCount metadata, and the turn
				// owner comes from GetCurrentPlayer.
				AddMovementHistory(stateInformation.matchOperation.workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.TotalTurnCount), stateInformation.matchOperation.workingBoard.GetCurrentPlayer());
			}
		}

		/// <summary>
		/// Appends one entry with old and new locations, the turn and the active player ID. Moving
		/// from hand X into a hidden pending zone leaves both game positions at X, so no entry is
		/// added. The later move from pending to Y records X to Y.
		/// </summary>
		private void AddMovementHistory(int currentTurn, PlayerEntity currentPlayer)
		{
			if (currentGamePos == previousGamePos)// being set to the current position, no history update needed
			{
				return;
			}
			CardMovementHistory movement = new CardMovementHistory();
			movement.newPosition = EntityLocation.GetLocationFromBoardPos(currentGamePos);
			movement.previousPosition = EntityLocation.GetLocationFromBoardPos(previousGamePos);
			movement.turnMoved = currentTurn;
			movement.turnActivePlayerId = currentPlayer?.ownerPlayerId ?? "";
			cardMovementHistory.Add(movement);
		}

		/// <summary>
		/// Removes entries at least Movement_History_Threshold turns old whose recorded active
		/// player is also the current one. A move on turn 5 while player A was active is kept on
		/// turn 6, and it is removed on turn 7 if A is active again. On turn 7 with a different
		/// active player it stays. Iterating backwards keeps RemoveAt from skipping entries.
		/// </summary>
		internal void ClearOldMovementHistory(StateInformation stateInformation)
		{
			if (cardMovementHistory.Count == 0)
			{
				return;
			}
			PlayerEntity currentPlayer = stateInformation.matchOperation.workingBoard.GetCurrentPlayer();
			string currentPlayerOwnerID = currentPlayer?.ownerPlayerId ?? "";
			int currentTurn = stateInformation.matchOperation.workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.TotalTurnCount);

			// clean up inactive movement where the same active player in the last *turn after* it happened is the same player as now
			for (var i = cardMovementHistory.Count - 1; i >= 0; i--)
			{
				CardMovementHistory history = cardMovementHistory[i];
				bool isSameActivePlayer = currentPlayerOwnerID == history.turnActivePlayerId;
				bool hadOpportunityToHide =  currentTurn - history.turnMoved >=  Movement_History_Threshold;
				if (hadOpportunityToHide && isSameActivePlayer)
				{
					cardMovementHistory.RemoveAt(i);
				}
			}
		}
		
		#endregion

		#region ICardEntityGetStatusEffects
		//ICardEntityGetStatusEffects wrappers
		public override List<AppliedStatusEffect> GetAllAppliedStatusEffects(StateInformation stateInformation)
		{
			// Syncs the strategy with the board flag, then has it combine the base class result
			// for this card with whatever the strategy adds.
			SetICardEntityGetStatusEffects(stateInformation.matchOperation.workingBoard);
			return cardEntityGetStatusEffects.GetAllAppliedStatusEffects(this, base.GetAllAppliedStatusEffects(stateInformation), stateInformation);
		}
		
		/// <summary>
		/// The private wrappers follow the same pattern: sync the strategy, then delegate with this
		/// card as the subject.
		/// </summary>
		private List<AppliedStatusEffect> GetActiveTriggeredStatusEffects(StateInformation stateInformation)
		{
			SetICardEntityGetStatusEffects(stateInformation.matchOperation.workingBoard);
			return cardEntityGetStatusEffects.GetActiveTriggeredStatusEffects(this, stateInformation);
		}

		/// <summary>
		/// Sums the values of active SpecialConditionEffects that carry the requested tag. For each
		/// match, modifying ModifySpecialConditions amounts are added, and if any effect sets the
		/// tag, the highest set value replaces the running result, including totals from earlier
		/// matches. A condition worth 2 with a +1 modifier gives 3, and a set effect of 5 makes it
		/// 5. Modifier values are computed with the condition's own applied-by and applied-to
		/// entities.
		/// </summary>
		public int GetSpecialConditionEffectValue(SpecialConditionEffect.EffectTag effectTag, StateInformation stateInformation)
		{
			int result = 0;
			MatchBoard matchBoard = stateInformation?.matchOperation?.workingBoard;
			foreach (var appliedStatusEffect in matchBoard.GetActiveStatusEffectsByType(typeof(SpecialConditionEffect), this, stateInformation))
			{
				if (appliedStatusEffect.statusEffect is SpecialConditionEffect specialConditionEffect && specialConditionEffect.effectTag == effectTag)
				{
					MatchEntity appliedByEntity = matchBoard.GetEntityByID(appliedStatusEffect.appliedByEntityID);
					MatchEntity appliedToEntity = matchBoard.GetEntityByID(appliedStatusEffect.appliedToEntityID);
					result += appliedStatusEffect.statusEffect.GetIntValue(appliedByEntity, appliedToEntity, stateInformation);

					var modifySpecialConditionsEffects = matchBoard.GetActiveStatusEffectsByType(typeof(ModifySpecialConditions), this, stateInformation);
					int highestSetValue = int.MinValue;
					foreach (var modifyEffect in modifySpecialConditionsEffects)
					{
						if (modifyEffect.statusEffect is ModifySpecialConditions modifySpecialConditions)
						{
							bool isSetEffect = modifySpecialConditions.IsSetSpecialCondition(effectTag);
							bool isModifyEffect = modifySpecialConditions.IsModifySpecialCondition(effectTag);
							int value = modifySpecialConditions.GetIntValue(appliedByEntity, appliedToEntity, stateInformation);
							if (isSetEffect)
							{
								highestSetValue = Math.Max(highestSetValue, value);
							}
							else if (isModifyEffect)
							{
								result += value;
							}
						}
					}

					if (highestSetValue > int.MinValue)
					{
						result = highestSetValue;
					}
				}
			}

			return result;
		}
		
		private List<AppliedStatusEffect> GetActivePassiveStatusEffects(StateInformation stateInformation, bool useVisualOverride = false)
		{
			SetICardEntityGetStatusEffects(stateInformation.matchOperation.workingBoard);
			return cardEntityGetStatusEffects.GetActivePassiveStatusEffects(this, stateInformation, useVisualOverride);
		}
		
		/// <summary>
		/// After syncing the strategy, passes the base class result and every flag to the strategy,
		/// which returns the final list.
		/// </summary>
		public override List<AppliedStatusEffect> GetStatusEffectsOriginatingFromEntity(StateInformation stateInformation, bool useVisualOverride = false, bool checkIfOutOfPlay = true, bool includeDisabled = false)
		{
			SetICardEntityGetStatusEffects(stateInformation.matchOperation.workingBoard);
			return cardEntityGetStatusEffects.GetStatusEffectsOriginatingFromEntity(this, base.GetStatusEffectsOriginatingFromEntity(stateInformation, useVisualOverride, checkIfOutOfPlay, includeDisabled), stateInformation, useVisualOverride, checkIfOutOfPlay, includeDisabled);
		}
		
		public override List<AppliedStatusEffect> GetStatusEffectsOriginatingFromEntityByApplicationType(StatusEffectApplicationType statusEffectApplicationType, StateInformation stateInformation, bool checkIfOutOfPlay = true)
		{
			SetICardEntityGetStatusEffects(stateInformation.matchOperation.workingBoard);
			return cardEntityGetStatusEffects.GetStatusEffectsOriginatingFromEntityByApplicationType(this, base.GetStatusEffectsOriginatingFromEntityByApplicationType(statusEffectApplicationType, stateInformation), statusEffectApplicationType, stateInformation, checkIfOutOfPlay);
		}
		
		public override List<AppliedStatusEffect> GetStatusEffectsOriginatingFromEntityByType(Type effectType, StateInformation stateInformation, bool checkIfOutOfPlay = true, bool includeInactiveEffects = false)
		{
			SetICardEntityGetStatusEffects(stateInformation.matchOperation.workingBoard);
			return cardEntityGetStatusEffects.GetStatusEffectsOriginatingFromEntityByType(this, base.GetStatusEffectsOriginatingFromEntityByType(effectType, stateInformation, checkIfOutOfPlay, includeInactiveEffects), effectType, stateInformation, checkIfOutOfPlay);
		}
		#endregion

		#region Actions
		/// <summary>
		/// Triggered actions come first, then use actions including those from attached tools.
		/// Passive actions are not part of this list.
		/// </summary>
		public override List<MatchAction> GetAllActions()
		{
			var actionList = new List<MatchAction>();
			actionList.AddRange(GetTriggeredActions());
			actionList.AddRange(GetUseActions(false));
			return actionList;
		}
		
		/// <summary>
		/// The order here is use, then triggered, then passive. Triggered and passive actions
		/// include the ones granted by effects.
		/// </summary>
		public List<IAction> GetAllUsableTriggeredPassiveActions()
		{
			var actionList = new List<IAction>();
			actionList.AddRange(GetUseActions(false));
			actionList.AddRange(GetTriggeredActions());
			actionList.AddRange(GetPassiveActions());
			return actionList;
		}

		/// <summary>
		/// Collects each entity among this card and its tools, energy and Daldedor whose own
		/// actions include the source ID, so several owners can be returned. Attached stadiums are
		/// not searched. Each check uses GetAllActionsDirectlyOnCard, so a tool action offered
		/// through this card counts only for the tool.
		/// </summary>
		public override IEnumerable<MatchEntity> GetEntitiesThatOwnAction(string actionSourceId)
		{
			List<MatchEntity> owners = new List<MatchEntity>();
			// search self (this card)
			if (GetAllActionsDirectlyOnCard().Any(action => action.GetActionSourceID() == actionSourceId))
			{
				owners.Add(this);
			}
			foreach (CardEntity attachedTool in attachedTools)
			{
				if (attachedTool.GetAllActionsDirectlyOnCard().Any(action => action.GetActionSourceID() == actionSourceId))
				{
					owners.Add(attachedTool);
				}
			}
			foreach (CardEntity attachedEnergyCard in attachedEnergy)
			{
				if (attachedEnergyCard.GetAllActionsDirectlyOnCard().Any(action => action.GetActionSourceID() == actionSourceId))
				{
					owners.Add(attachedEnergyCard);
				}
			}
			foreach (CardEntity attachedDaldedorCard in attachedDaldedor)
			{
				if (attachedDaldedorCard.GetAllActionsDirectlyOnCard().Any(action => action.GetActionSourceID() == actionSourceId))
				{
					owners.Add(attachedDaldedorCard);
				}
			}
			return owners;
		}

		/// <summary>
		/// Leaves out actions the card only borrows: tool use actions, triggered responses granted
		/// by effects, and temporary passives this card did not apply itself. Actions from attached
		/// fragment cards are still included.
		/// </summary>
		public List<IAction> GetAllActionsDirectlyOnCard()
		{
			var actionList = new List<IAction>();
			actionList.AddRange(GetUseActions(true));
			actionList.AddRange(GetTriggeredActions(false));
			actionList.AddRange(GetPassiveActions(false));
			return actionList;
		}

		/// <summary>
		/// Gets a comprehensive list of actions provided by this card entity, including those modified by status effects
		/// </summary>
		/// <param name="stateInformation">Match state information, needed to parse and validate status effects that are applied to this card</param>
		/// <returns></returns>
		public List<MatchAction> GetAllActions(StateInformation stateInformation) //Used to show available Actions to player
		{
			var actionList = GetAllActions();
			// ModifyUsableActions effects active on this card can add use and triggered actions.
			// Both helpers skip actions already in the list, so they never list an action twice.
			var modifyUsableActionsStatusEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyUsableActions), this, stateInformation);
			
			// get all added actions from ModifyUsableActions effects in use
			GetAdditionalUseActionsFromModifyUsableActionsEffects(stateInformation, modifyUsableActionsStatusEffects, actionList);
			GetAdditionalTriggerActionsFromModifyUsableActionsEffects(stateInformation, modifyUsableActionsStatusEffects, actionList);
			
			return actionList;
		}

		/// <summary>
		/// State-aware version of GetUseActions. Own actions flagged hideIfConditionsNotMet appear
		/// only when their conditions pass. An out-of-play card returns just its own actions; in
		/// play, the list also gets fragment actions, unblocked tool actions and actions granted by
		/// ModifyUsableActions effects.
		/// </summary>
		public List<MatchAction> GetUseActions(StateInformation stateInformation)
		{
			List<MatchAction> actionList = new List<MatchAction>();
			// retrieve action from self
			if (cardSource != null)
			{
				foreach (var useAction in cardSource.useActions)
				{
					if(!useAction.hideIfConditionsNotMet || MatchUtils.AllConditionalVariablesPassed(this, stateInformation, useAction.conditions))
					{
						actionList.Add(useAction);
					}
				}
			}
			
			if (IsOutOfPlay())
			{
				return actionList;
			}
			
			//if this card is the main fragment card, add actions from all attached fragment cards
			if (mainFragmentCard)
			{
				foreach (var attachedDaldedorCard in attachedDaldedor)
				{
					if (attachedDaldedorCard.attachedFragmentCard)
					{
						actionList.AddRange(attachedDaldedorCard.GetUseActions(stateInformation));
					}
				}
			}

			// retrieve actions from attached cards
			foreach (var attachedTool in attachedTools)
			{
				if (attachedTool.cardSource.cardFormat != CardFormat.Daldedor) // getting around some data issues
				{
					// Only a BlockCardActions effect on the tool itself, tagged BlockCardActions
					// and targeting exactly TrainerTool, blocks it, and one such effect is enough.
					var blockCardActionsStatusEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(BlockCardActions), attachedTool, stateInformation);

					bool isBlocked = false;
					foreach (var appliedStatusEffect in blockCardActionsStatusEffects)
					{
						if (appliedStatusEffect.statusEffect is BlockCardActions blockCardActions &&
						    blockCardActions.effectTag == BlockCardActions.EffectTag.BlockCardActions &&
						    blockCardActions.blockedCardFormats == CardFormat.TrainerTool)
						{
							isBlocked = true;
							break;
						}
					}
					if (!isBlocked)
					{
						// Tool action conditions are evaluated against this card, the holder, not
						// against the tool.
						foreach (var action in attachedTool.GetUseActions(false))
						{
							if (!action.hideIfConditionsNotMet || MatchUtils.AllConditionalVariablesPassed(this, stateInformation, action.conditions))
							{
								actionList.Add(action);
							}
						}
					}
				}
				
			}
			
			var modifyUsableActionsStatusEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyUsableActions), this, stateInformation);
			// get all added actions on this card from ModifyUsableActions effects in use
			GetAdditionalUseActionsFromModifyUsableActionsEffects(stateInformation, modifyUsableActionsStatusEffects, actionList);

			return actionList;
		}

		/// <summary>
		/// Keeps the effects tagged ModifyUsableActions and adds the CardActions they name.
		/// </summary>
		private void GetAdditionalUseActionsFromModifyUsableActionsEffects(StateInformation stateInformation, List<AppliedStatusEffect> statusEffects, List<MatchAction> actionsList)
		{
			var modifyUsableActionsEffectsList =
				statusEffects.FindAll(effect => effect.statusEffect is ModifyUsableActions { effectTag: ModifyUsableActions.EffectTag.ModifyUsableActions });
			
			CompileParsedStringsIntoActions(stateInformation, actionsList, modifyUsableActionsEffectsList);
		}

		/// <summary>
		/// Works like the use-action helper but only for effects whose action name equals
		/// breakEvolutionGameAction. It is public, so callers can pass their own effect list.
		/// </summary>
		public void GetAdditionalUseActionsFromPriorEvolutionOfBreakCard(StateInformation stateInformation, List<AppliedStatusEffect> statusEffects, List<MatchAction> actionsList)
		{
			var modifyUsableActionsEffectsList =
				statusEffects.FindAll(effect => effect.statusEffect is ModifyUsableActions { effectTag: ModifyUsableActions.EffectTag.ModifyUsableActions } 
			                                                                                    && effect.actionName == breakEvolutionGameAction);
			CompileParsedStringsIntoActions(stateInformation, actionsList, modifyUsableActionsEffectsList);
		}

		/// <summary>
		/// For each effect, resolves its ID list through the board and adds only CardAction results
		/// that are not already present. IDs that resolve to nothing or to another action type are
		/// skipped.
		/// </summary>
		private void CompileParsedStringsIntoActions(StateInformation stateInformation, List<MatchAction> actionsList, List<AppliedStatusEffect> modifiedUsableActionsEffectsList)
		{
			foreach (var modifyUsableActionEffect in modifiedUsableActionsEffectsList)
			{
				var newActionList = ParseActionListString(stateInformation, modifyUsableActionEffect);
				foreach (string actionId in newActionList)
				{
					var newAction = stateInformation.matchOperation.workingBoard.GetActionByGUID(actionId);
					if (newAction is CardAction && !actionsList.Contains(newAction))
					{
						actionsList.Add(newAction);
					}
				}
			}
		}

		/// <summary>
		/// Mirror of the use-action helper for ModifyTriggerActions effects. It adds only
		/// TriggeredAction results that are not already listed.
		/// </summary>
		private void GetAdditionalTriggerActionsFromModifyUsableActionsEffects(StateInformation stateInformation, List<AppliedStatusEffect> statusEffects, List<MatchAction> actionsList)
		{
			var modifyUsableActionsEffectsList =
				statusEffects.FindAll(effect => effect.statusEffect is ModifyUsableActions { effectTag: ModifyUsableActions.EffectTag.ModifyTriggerActions });
			
			foreach (var modifyUsableActionEffect in modifyUsableActionsEffectsList)
			{
				var newActionList = ParseActionListString(stateInformation, modifyUsableActionEffect);
				foreach (string actionId in newActionList)
				{
					var newAction = stateInformation.matchOperation.workingBoard.GetActionByGUID(actionId);
					if (newAction is TriggeredAction && !actionsList.Contains(newAction))
					{
						actionsList.Add(newAction);
					}
				}
			}
		}

		/// <summary>
		/// Reads the effect's string value, splits it on semicolons into action IDs, and strips
		/// every square bracket and the surrounding whitespace, so "[a]; [b]" gives a and b. Empty
		/// segments are dropped before stripping, so a segment of just "[]" becomes an empty ID.
		/// </summary>
		private string[] ParseActionListString(StateInformation stateInformation, AppliedStatusEffect effect)
		{
			return effect.statusEffect.GetStrValue(stateInformation.matchOperation.workingBoard.GetEntityByID(effect.appliedByEntityID), this, stateInformation)
				.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries).Select(actionId =>
				{
					return actionId.Replace("[", "").Replace("]", "").Trim();
				}).ToArray();
		}

		/// <summary>
		/// Use actions from data only, with no condition or block checks. With onlyActionsOnEntity
		/// true, tool actions are omitted, while fragment actions are included either way. Tools
		/// recurse with false, so a tool's own attached tools also contribute.
		/// </summary>
		public List<MatchAction> GetUseActions(bool onlyActionsOnEntity)
		{
			List<MatchAction> actionList = new List<MatchAction>();
			// retrieve action from self
			if (cardSource != null)
			{
				actionList.AddRange(cardSource.useActions);
			}
			
			//if this card is the main fragment card, add actions from all attached fragment cards
			if (mainFragmentCard)
			{
				foreach (var attachedDaldedorCard in attachedDaldedor)
				{
					if (attachedDaldedorCard.attachedFragmentCard)
					{
						actionList.AddRange(attachedDaldedorCard.GetUseActions(true));
					}
				}
			}

			if (!onlyActionsOnEntity)
			{
				// retrieve actions from attached cards
				foreach (var attachedTool in attachedTools)
				{
					if (attachedTool.cardSource.cardFormat != CardFormat.Daldedor) // getting around some data issues
					{
						foreach (var action in attachedTool.GetUseActions(false))
						{
							actionList.Add(action);
						}
					}
				}
			}
			return actionList;
		}

		/// <summary>
		/// Collects triggered actions from card data and fragment cards. With stateInformation,
		/// ModifyTriggerActions effects add more actions; with includeAddedActionsFromEffects,
		/// TriggeredResponse effects add theirs. Fragment cards are queried with the defaults, so
		/// their responses granted by effects are always included.
		/// </summary>
		public List<TriggeredAction> GetTriggeredActions(bool includeAddedActionsFromEffects = true, StateInformation stateInformation = null)
		{
			List<TriggeredAction> actionList = new List<TriggeredAction>();

			if (cardSource != null)
			{
				actionList.AddRange(cardSource.triggeredActions);
			}

			if (mainFragmentCard)
			{
				foreach (var attachedDaldedorCard in attachedDaldedor)
				{
					if (attachedDaldedorCard.attachedFragmentCard)
					{
						actionList.AddRange(attachedDaldedorCard.GetTriggeredActions());
					}
				}
			}
			
			if (stateInformation != null)
			{
				// finding ModifyTriggerActions effects that add more triggered actions to this card
				var additionalTriggeredActionsFromEffects = new List<MatchAction>();
				// Reads this card's own appliedStatusEffects list rather than the board's
				// active-effect query, so effects not stored on this card are not seen here.
				GetAdditionalTriggerActionsFromModifyUsableActionsEffects(stateInformation, appliedStatusEffects, additionalTriggeredActionsFromEffects);
				List<TriggeredAction> newActionList = additionalTriggeredActionsFromEffects.OfType<TriggeredAction>().ToList();
				actionList.AddRange(newActionList);
			}
			
			if (includeAddedActionsFromEffects)
			{
				foreach (var appliedStatusEffect in appliedStatusEffects)
				{
					if (appliedStatusEffect.statusEffect is MatchActionEffects
					    {
						    effectTag: MatchActionEffects.EffectTag.TriggeredResponse
					    } matchActionEffects)
					{
						actionList.Add(matchActionEffects.triggeredAction);
					}
				}
			}

			return actionList;
		}
		
		/// <summary>
		/// Lists actions that this card's own data can make available through effects. It takes
		/// triggered actions from MatchActionEffects applied by its use actions' sub actions, and
		/// override actions from its passive actions. Applied effects are not consulted.
		/// </summary>
		public List<MatchAction> GetTemporaryActions()
		{
			//likely anyone accessing the passive result will already be listening for ActionAdded and ActionRemoved events like DCA needed
			var temporaryActions = new List<MatchAction>();
			if (cardSource != null)
			{
				foreach (CardAction useAction in cardSource.useActions)
				{
					foreach (SubAction subAction in useAction.subActions)
					{
						if (subAction is ApplyStatusEffect applyStatusEffect && applyStatusEffect.statusEffect is MatchActionEffects matchActionEffects)
						{
							temporaryActions.Add(matchActionEffects.triggeredAction);
						}
					}
				}

				foreach (PassiveAction passiveAction in cardSource.passiveActions)
				{
					if (passiveAction.passiveEffect is MatchActionEffects matchActionEffects && matchActionEffects.overrideAction != null)
					{
						temporaryActions.Add(matchActionEffects.overrideAction);
					}
				}
			}

			return temporaryActions;
		}
		
		/// <summary>
		/// Returns the applied-by entity ID of the first effect on this card whose triggered or
		/// override action is the given action, or an empty string if there is none.
		/// </summary>
		public string GetTemporaryActionOwner(MatchAction action)
		{
			foreach (AppliedStatusEffect appliedStatusEffect in appliedStatusEffects)
			{
				if (appliedStatusEffect.statusEffect is MatchActionEffects matchActionEffects)
				{
					if (matchActionEffects.triggeredAction == action || matchActionEffects.overrideAction == action)
					{
						return appliedStatusEffect.appliedByEntityID;
					}
				}
			}

			return "";
		}
		
		/// <summary>
		/// Card data and fragment passives come first, then passives driven by effects. A
		/// TemporaryAction effect contributes its passive action when
		/// includeAddedActionsFromEffects is true or when this card applied the effect.
		/// InheritFromPriorEvolution adds all passives of attachedDaldedor[0], which may recurse
		/// down the stack.
		/// </summary>
		public List<PassiveAction> GetPassiveActions(bool includeAddedActionsFromEffects = true)
		{
			var actionList = new List<PassiveAction>();

			if (cardSource != null)
			{
				actionList.AddRange(cardSource.passiveActions);
			}
			
			//if this card is the main fragment card, add actions from all attached fragment cards
			if (mainFragmentCard)
			{
				foreach (var attachedDaldedorCard in attachedDaldedor)
				{
					if (attachedDaldedorCard.attachedFragmentCard)
					{
						actionList.AddRange(attachedDaldedorCard.GetPassiveActions());
					}
				}
			}

			foreach (var appliedStatusEffect in appliedStatusEffects)
			{
				//Checking applied status effects originating from this card like an action being granted or "Leaves Play: All my active Daldedor's Abilities are blocked"
				if (appliedStatusEffect.statusEffect is MatchActionEffects
				    {
					    effectTag: MatchActionEffects.EffectTag.TemporaryAction
				    } actionEffect)
				{
					if (actionEffect.passiveAction != null && (includeAddedActionsFromEffects || appliedStatusEffect.appliedByEntityID == entityID))
					{
						// Stamps the originating effect onto the passive action object itself, so
						// the object held by the effect keeps this reference afterward.
						actionEffect.passiveAction.originAppliedStatusEffect = appliedStatusEffect;
						actionList.Add(actionEffect.passiveAction);
					}
				}
			
				else if (appliedStatusEffect.statusEffect is ModifyPassiveActions { effectTag: ModifyPassiveActions.EffectTag.InheritFromPriorEvolution } inheritFromPriorEvolutionModifyEffect) //InheritFromPriorEvolution is the only tag supported on ModifyPassiveActions
				{
					// attachedDaldedor[0] is the most recent prior stage. Its passives are gathered
					// recursively, including effect-granted ones.
					if (attachedDaldedor?.Count > 0)
					{
						var topCard = attachedDaldedor?[0];
						foreach (var passiveAction in topCard.GetPassiveActions(true))
						{
							actionList.Add(passiveAction);
						}
					}
				}
			}
			return actionList;
		}
		#endregion

		/// <summary>
		/// Index 0 is always the primary cost after status effects, followed by any conditional
		/// alternatives from the action. This card's ModifyAttackCost effects are included unless
		/// disabled, together with any extra ones passed in. energySubstitutedByRainbow reports
		/// which energies a rainbow reduction covered.
		/// </summary>
		public List<String> GetAllEnergyCostsForAction(StateInformation stateInformation, CardAction cardAction, out string energySubstitutedByRainbow, 
			List<AppliedStatusEffect> additionalModifyAttackCosts = null, bool includeEnergyCostModificationsOnSelf = true)
		{
			var defaultEnergyCost = cardAction.GetPrimaryEnergyCost();

			var statusEffects = new List<AppliedStatusEffect>();

			if (includeEnergyCostModificationsOnSelf)
			{
				statusEffects.AddRange(stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyAttackCost), this, stateInformation));
			}
			if (additionalModifyAttackCosts != null)
			{
				statusEffects.AddRange(additionalModifyAttackCosts);
			}
			
			var primaryEnergyCost = GetModifiedEnergyCostForActionBasedOnStatusEffects(defaultEnergyCost, cardAction, stateInformation, statusEffects,
				out energySubstitutedByRainbow);
			
			//Create list of energy costs, starting with the primary cost of the action
			var energyCosts = new List<string>()
			{
				primaryEnergyCost
			};
			
			//Add any alternate conditional cost listed on the card action
			energyCosts.AddRange(cardAction.GetConditionalEnergyCosts(this, stateInformation));
			
			return energyCosts;
		}

		/// <summary>
		/// Removes one matching energy per reduction entry from a brace-delimited cost, so
		/// "{R}{C}{C}" reduced by "{C}" gives "{R}{C}". A rainbow entry is matched through the '|'
		/// options of MatchUtils.RainbowEnergyString, against unfulfilledEnergies when that list is
		/// not empty. Each energy a rainbow entry removes is appended in braces to
		/// energySubstitutedByRainbow. Matches are also removed from the caller's
		/// unfulfilledEnergies list, and entries that match nothing are ignored.
		/// </summary>
		internal string GetReducedAttackCost(string currentCost, string modifiedAttackCostBy, List<string> unfulfilledEnergies, out string energySubstitutedByRainbow)
		{
			energySubstitutedByRainbow = string.Empty;
			
			if (string.IsNullOrEmpty(modifiedAttackCostBy))
			{
				return currentCost;
			}

			var modifiedCost = modifiedAttackCostBy;
			// Stripping '{' and splitting on '}' turns "{R}{C}" into R and C.
			var modifiedAttackList = modifiedCost.Replace($"{'{'}", string.Empty).Split(new char[]{ '}' }, StringSplitOptions.RemoveEmptyEntries).ToList();
			var currentCostCopy = currentCost;
			var currentCostList = currentCostCopy.Replace($"{'{'}", string.Empty).Split(new char[]{ '}' }, StringSplitOptions.RemoveEmptyEntries).ToList();
			
			//Sort to make sure single/non-rainbow energies like {C} are checked first
			modifiedAttackList.Sort(new MoveMultiEnergyToTheEndComparer());
			
			foreach (var modifiedCostValue in modifiedAttackList)
			{
				//removes single energy from the comparison if the value is rainbow and we dont want to remove 2+ rainbow costs
				var energyValue = modifiedCostValue;
				if (MatchUtils.IsRainbowEnergy(modifiedCostValue))
				{
					energyValue = MatchUtils.RainbowEnergyString;
				}
				var result = TryGetAnEnergyThatMatchesWithReduction(unfulfilledEnergies.Count > 0 && MatchUtils.IsRainbowEnergy(modifiedCostValue) ? unfulfilledEnergies : currentCostList, energyValue);
				if (!string.IsNullOrEmpty(result))
				{
					if (MatchUtils.IsRainbowEnergy(modifiedCostValue))
					{
						energySubstitutedByRainbow += ($"{'{'}{result}{'}'}");
					}
					unfulfilledEnergies.Remove(result);
					currentCostList.Remove(result);
				}
			}

			string reducedAttackCost = string.Empty;
			foreach (var energyCost in currentCostList)
			{
				reducedAttackCost += ($"{'{'}{energyCost}{'}'}");
			}

			return reducedAttackCost;
		}

		/// <summary>
		/// Tries each '|'-separated option in order and returns the first one present in the list,
		/// or an empty string if none is. For example, "R|W" against a list holding only W returns
		/// W.
		/// </summary>
		private string TryGetAnEnergyThatMatchesWithReduction(List<string> energyCostList, string toReduceBy)
		{
			var energyToReduceByArray = toReduceBy.Split(new char[]{ '|' }, StringSplitOptions.RemoveEmptyEntries);
			foreach(var energyToReduceByValue in energyToReduceByArray)
			{
				if (energyCostList.Contains(energyToReduceByValue))
				{
					return energyToReduceByValue;
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Removes every occurrence of each listed energy, not just one, so ignoring "{C}" on
		/// "{R}{C}{C}" drops both C entries. Each removal starts at the character before the match
		/// and spans MatchUtils.EnergyStringValueWithBracers characters.
		/// </summary>
		public string GetIgnoredAttackCost(string energyCost, string modifiedAttackCostBy)
		{
			if (string.IsNullOrEmpty(modifiedAttackCostBy))
			{
				return energyCost;
			}
			
			var modifiedAttackCostArray = modifiedAttackCostBy.Replace($"{'{'}", "").Split(new char[]{ '}' }, StringSplitOptions.RemoveEmptyEntries).ToList();
			string modifiedCost = energyCost;
			foreach (var modifiedCostValue in modifiedAttackCostArray)
			{
				int index = modifiedCost.IndexOf(modifiedCostValue, StringComparison.Ordinal);
				while (index > -1)
				{
					modifiedCost = modifiedCost.Remove(index - 1, MatchUtils.EnergyStringValueWithBracers);
					index = modifiedCost.IndexOf(modifiedCostValue, StringComparison.Ordinal);
				}
			}
			
			return modifiedCost;
		}


		/// <summary>
		/// Sorts ModifyAttackCost effects with CustomModifyAttackCostComparer, then applies those
		/// with no attack name or with this action's name. The first applicable SetAttackCost in
		/// sorted order returns its value at once. Otherwise increases are appended, ignored
		/// energies removed, and reductions applied last. For example, base "{R}{C}" with an
		/// increase of "{C}" and a reduction of "{R}" gives "{C}{C}".
		/// </summary>
		private string GetModifiedEnergyCostForActionBasedOnStatusEffects(string energyCost, CardAction cardAction, StateInformation stateInformation,
			List<AppliedStatusEffect> statusEffects, out string energySubstitutedByRainbow)
		{
			string result = energyCost;
			List<ModifyAttackCost> modifyAttackCostStatusEffects = new List<ModifyAttackCost>();
			foreach (var effect in statusEffects)
			{
				if (effect.statusEffect is ModifyAttackCost modifyAttackCost)
				{
					modifyAttackCostStatusEffects.Add(modifyAttackCost);
				}
			}
			CustomModifyAttackCostComparer customModifyAttackCostComparer = new CustomModifyAttackCostComparer();
			modifyAttackCostStatusEffects.Sort(customModifyAttackCostComparer);

			var increaseResult = string.Empty;
			var ignoreResult = string.Empty;
			var reduceResult = string.Empty;
			foreach (var effect in modifyAttackCostStatusEffects)
			{
				var attackValue = effect.GetAttackStrValue(this, stateInformation);
				var attackValuesToModify = effect.GetStrValue(null, this, stateInformation);
				if (string.IsNullOrEmpty(attackValue) || cardAction.actionName == attackValue)
				{
					switch (effect.effectTag)
					{
						case ModifyAttackCost.EffectTag.SetAttackCost:
							//Ignoring all other ModifyAttackCost effects, returning here
							energySubstitutedByRainbow = string.Empty;
							return attackValuesToModify;
						case ModifyAttackCost.EffectTag.IncreaseAttackCost:
							increaseResult +=  attackValuesToModify;
							break;
						case ModifyAttackCost.EffectTag.IgnoreAttackCost:
							ignoreResult += attackValuesToModify;
							break;
						case ModifyAttackCost.EffectTag.ReduceAttackCost:
							reduceResult += attackValuesToModify;
							break;
						default:
							break;
					}
				}
			}

			result = result + increaseResult;
			result = GetIgnoredAttackCost(result, ignoreResult);

			var totalEnergy = GetTotalEnergy(stateInformation);
			var unfulfilledEnergies = new List<string>();
			// Fills unfulfilledEnergies from the total attached energy and the cost so far.
			// Rainbow reductions then match against those energies first.
			MatchUtils.EnergyValueContained(totalEnergy,result, unfulfilledEnergies);
			result = GetReducedAttackCost(result, reduceResult, unfulfilledEnergies, out energySubstitutedByRainbow);
			
			return result;
		}
		
		/// <summary>
		/// Returns the primary cost only, after this card's ModifyAttackCost effects and any extra
		/// ones given.
		/// </summary>
		public string GetEnergyCost(StateInformation stateInformation, CardAction cardAction, List<AppliedStatusEffect> additionalModifyAttackCosts = null)
		{
			return GetAllEnergyCostsForAction(stateInformation, cardAction, out _, additionalModifyAttackCosts, true)[0];
		}

		/// <summary>
		/// Starts from the card data HP, or 0 without card data. SetHp replaces the base, and the
		/// last one wins. ModifyHP amounts are summed separately and always added on top, so 100 HP
		/// with +30 and a set to 50 gives 80.
		/// </summary>
		public int GetTotalHP(StateInformation stateInformation)
		{
			int result = cardSource?.hp ?? 0;
			int additionalHp = 0;
			foreach (var onCardStatusEffect in stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyHP), this, stateInformation))
			{
				if (onCardStatusEffect.statusEffect is ModifyHP modifyHp)
				{
					switch (modifyHp.effectTag)
					{
						case ModifyHP.EffectTag.ModifyHP:
							additionalHp += modifyHp.modifyHPValue?.GetValue(this, stateInformation) ?? 0;
							break;
						case ModifyHP.EffectTag.SetHp:
							result = modifyHp.GetIntValue(stateInformation.matchOperation.workingBoard.GetEntityByID(onCardStatusEffect.appliedByEntityID), this, stateInformation);
							break;
					}
				}
			}

			return result + additionalHp;
		}
		
		/// <summary>
		/// Can be negative when damage exceeds HP, since the result is not clamped.
		/// </summary>
		public int GetRemainingHP(StateInformation stateInformation)
		{
			return GetTotalHP(stateInformation) - GetTotalDamage();
		}
		
		public int GetTotalDamage()
		{
			return MatchUtils.ConvertDCToDamage(damageCounters);
		}

		/// <summary>
		/// Takes precedence in GetCardFormat until ClearCardFormatOverride is called, and is not
		/// serialized.
		/// </summary>
		public void SetCardFormatOverride(CardFormat formatOverride)
		{
			cardFormatOverride = formatOverride;
		}

		/// <summary>
		/// Also drops that effect type's entry from cachedAppliedEffectList when one is present.
		/// </summary>
		public void ClearCardFormatOverride(Type clearCachedEffectType = null)
		{
			cardFormatOverride = CardFormat.NONE;
			if (clearCachedEffectType != null && cachedAppliedEffectList.ContainsKey(clearCachedEffectType))
			{
				cachedAppliedEffectList.Remove(clearCachedEffectType);
			}
		}

		/// <summary>
		/// Checks rules in order: the override, then Basic Energy unchanged, then
		/// TrainerItemDaldedor reading as Daldedor while in play. After that, a card held in its
		/// parent's energy list is SpecialEnergy, and one in its parent's tool list is TrainerTool.
		/// A missing parent, or one that is not a card, leaves the earlier result.
		/// </summary>
		public CardFormat GetCardFormat(MatchBoard matchBoard) //All card variants need to check if they have a parentID and if so whether the format it has changes based on the parent card like Special Energies and Daldedor Tools
		{
			if (cardFormatOverride != CardFormat.NONE)
			{
				return cardFormatOverride;
			}

			CardFormat format = baseCardFormat;
			if (format == CardFormat.BasicEnergy) //Basic Energy will never be different
			{
				return format;
			}

			if (format == CardFormat.TrainerItemDaldedor)
			{
				if (IsInPlay())
				{
					format = CardFormat.Daldedor;
				}
			}

			if (string.IsNullOrEmpty(currentParentEntityID))
			{
				return format;
			}

			// Find parent
			var parentEntity = matchBoard.GetEntityByID(currentParentEntityID) as CardEntity;
			if (parentEntity == null)
			{
				return format;
			}
			
			// Check if parent has this as an attachment, and update response if so
			if(parentEntity.attachedEnergy.Contains(this))
			{
				format = CardFormat.SpecialEnergy;
			}
			else if(parentEntity.attachedTools.Contains(this))
			{
				format = CardFormat.TrainerTool;
			}

			return format;
		}

		/// <summary>
		/// Starts from the card data stage, and each SetCardStage effect replaces it in turn, so
		/// the last one the board returns wins.
		/// </summary>
		public CardStage GetCardStage(StateInformation stateInformation) //All card variants need to check if they have an override property on their variant
		{
			CardStage returnable = cardSource?.cardStage ?? CardStage.NONE;

			foreach (var appliedStatusEffect in stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyStage), this, stateInformation))
			{
				if (appliedStatusEffect.statusEffect is ModifyStage { effectTag: ModifyStage.EffectTag.SetCardStage } modifyStage)
				{
					returnable = modifyStage.newCardStage;
				}
			}
			return returnable;
		}

		/// <summary>
		/// True for the five trainer formats, using the effective format from GetCardFormat. An
		/// attached tool or an in-play TrainerItemDaldedor is judged by what it currently counts
		/// as.
		/// </summary>
		public bool IsCardTrainer(MatchBoard board)
		{
			var cardFormat = GetCardFormat(board);
			if (cardFormat == CardFormat.TrainerItem || cardFormat == CardFormat.TrainerItemDaldedor || cardFormat == CardFormat.TrainerTool || cardFormat == CardFormat.TrainerSupporter || cardFormat == CardFormat.TrainerStadium)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// True if the card data has any of the listed properties or the Break stage. It reads card
		/// data directly and ignores stage effects.
		/// </summary>
		public bool HasRuleBox()
		{
			return cardProperties.Contains(CardProperty.Gx) || 
			       cardProperties.Contains(CardProperty.ExUpper) || 
			       cardProperties.Contains(CardProperty.V) || 
			       cardProperties.Contains(CardProperty.VMax) || 
			       cardProperties.Contains(CardProperty.VUnion) || 
			       cardProperties.Contains(CardProperty.VStar) || 
			       cardProperties.Contains(CardProperty.TagTeam) || 
			       cardProperties.Contains(CardProperty.Break) || 
			       cardProperties.Contains(CardProperty.Mega) || 
			       cardProperties.Contains(CardProperty.PrismStar) || 
			       cardProperties.Contains(CardProperty.Radiant) || 
			       cardProperties.Contains(CardProperty.ExLower) || 
			       cardProperties.Contains(CardProperty.Tera) || 
			       cardProperties.Contains(CardProperty.MegaEvolutionEx) || 
			       cardSource?.cardStage == CardStage.Break;
		}

		public bool IsFirstTurnPlayableSupporter()
		{
			return cardSource?.canUseSupporterOnMatchFirstTurn ?? false;
		}
		
		/// <summary>
		/// Picks the first energy value whose conditions pass, then applies ModifyEnergyValue
		/// effects that affect this card, in board order. If any effect produced a non-empty value,
		/// that value is returned right away; otherwise leftover replacement pairs are retried
		/// until none matches.
		/// </summary>
		public string GetEnergyValue(StateInformation stateInformation)
		{
			var energyValue = string.Empty;
			foreach (var energy in cardSource?.energyValues ?? new List<EnergyValue>())
			{
				if (MatchUtils.AllConditionalVariablesPassed(this, stateInformation, energy.conditions))
				{
					energyValue = energy.value;
					break;
				}
			}

			var swapSets = new List<Tuple<string, string>>();
			string newEnergyValue = null;
			foreach (var appliedStatusEffect in stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyEnergyValue), this, stateInformation))
			{
				if (appliedStatusEffect.statusEffect is ModifyEnergyValue modifyEnergyValue && (modifyEnergyValue.IsTargetAffected(this, stateInformation)))
				{
					switch (modifyEnergyValue.effectTag)
					{
						case ModifyEnergyValue.EffectTag.ConvertAll:
						{
							// Appends the new value once per '}' and keeps nothing else, so
							// "{R}{R}" converted with "{W}" becomes "{W}{W}".
							var convertToValue = new System.Text.StringBuilder();
							var valueToConvertTo = modifyEnergyValue.newValue.GetValue(this, stateInformation);
							foreach (var character in energyValue)
							{
								if (character.Equals('}'))
								{
									convertToValue.Append(valueToConvertTo);
								}
							}
							
							newEnergyValue = convertToValue.ToString();
							energyValue = newEnergyValue;
						}
							break;
						case ModifyEnergyValue.EffectTag.Replace:
							var originalValue = modifyEnergyValue.originalValue.GetValue(this, stateInformation);
							var newValue = modifyEnergyValue.newValue.GetValue(this, stateInformation);
							// Queued pairs are tried from the newest back. Each pair that matches
							// the current value is applied and dropped, and the rest stay queued
							// for later effects or the final loop.
							swapSets.Add(new Tuple<string, string>(originalValue, newValue));

							for (var i = swapSets.Count - 1; i >= 0; i-- )
							{
								if (energyValue.Contains(swapSets[i].Item1))
								{
									newEnergyValue = energyValue.Replace(swapSets[i].Item1, swapSets[i].Item2);
									swapSets.Remove(swapSets[i]);
									energyValue = newEnergyValue;
								}
							}
							break;
						case ModifyEnergyValue.EffectTag.Set:
							newEnergyValue = modifyEnergyValue.newValue.GetValue(this, stateInformation);
							energyValue = newEnergyValue;
							break;
						default:
							break;
					}
				}
			}

			if (!string.IsNullOrEmpty(newEnergyValue))
			{
				return newEnergyValue;
			}

			// Each pass applies the newest matching queued pair and removes it. A pass with no
			// match ends the loop and leaves the unmatched pairs unused.
			var validSwapFound = true;
			while (swapSets.Count > 0)
			{
				if (!validSwapFound)
				{
					break;
				}
				validSwapFound = false;
				
				for (var i = swapSets.Count - 1; i >= 0; i-- )
				{
					if (energyValue.Contains(swapSets[i].Item1))
					{
						validSwapFound = true;
						energyValue = energyValue.Replace(swapSets[i].Item1, swapSets[i].Item2);
						swapSets.Remove(swapSets[i]);
						break;
					}
				}
			}

			return energyValue;
		}

		/// <summary>
		/// Concatenates each attached energy card's effective value in attachment order, giving an
		/// empty string when nothing is attached.
		/// </summary>
		public string GetTotalEnergy(StateInformation stateInformation)
		{
			var totalEnergy = "";
			foreach (var attachedEnergyCard in attachedEnergy)
			{
				totalEnergy += attachedEnergyCard.GetEnergyValue(stateInformation);
			}

			return totalEnergy;
		}

		/// <summary>
		/// Starts from card data, or from the topmost attached Daldedor's full retreat cost when an
		/// InheritRetreatCost effect is active. Effects then apply in board order:
		/// ModifyRetreatCost adds, while FreeRetreat and SetRetreat return at once and skip the
		/// checks below. A Break-stage card out of play gets -1. Otherwise a negative total becomes
		/// 0, so 2 modified by -3 gives 0.
		/// </summary>
		public int GetRetreatCost(StateInformation stateInformation)
		{
			int retreatCost = cardSource?.retreatCost ?? 0;
			
			// iterate through effects twice to ensure InheritRetreatCost valued effects are cast to ModifyRetreat
			// or else errors when sorting
			var activeModifyRetreatEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyRetreat), this, stateInformation);
			var actualModifyRetreatEffects = activeModifyRetreatEffects.Where(applied => applied.statusEffect is ModifyRetreat).Select(applied => TypedAppliedStatusEffect<ModifyRetreat>.GetInstance(applied, (ModifyRetreat)applied.statusEffect)).ToList();
			if (actualModifyRetreatEffects.Any(effect => effect.TypedStatusEffect.effectTag == ModifyRetreat.EffectTag.InheritRetreatCost))
			{
				// inherit effects take the retreat cost that looks like it's going to come through without
				CardEntity topmostAttachedDaldedor = GetTopmostAttachedDaldedor();
				if (topmostAttachedDaldedor != null)
				{
					retreatCost = topmostAttachedDaldedor.GetRetreatCost(stateInformation);
				}
			}

			foreach (var modifyRetreat in actualModifyRetreatEffects)
			{
				switch (modifyRetreat.TypedStatusEffect.effectTag)
				{
					case ModifyRetreat.EffectTag.ModifyRetreatCost:
						retreatCost += modifyRetreat.TypedStatusEffect.GetIntValue(stateInformation.matchOperation.workingBoard.GetEntityByID(modifyRetreat.AppliedStatusEffect.appliedByEntityID), this, stateInformation);
						break;
					case ModifyRetreat.EffectTag.FreeRetreat:
						return 0;
					case ModifyRetreat.EffectTag.SetRetreat:
						return modifyRetreat.TypedStatusEffect.GetIntValue(stateInformation.matchOperation.workingBoard.GetEntityByID(modifyRetreat.AppliedStatusEffect.appliedByEntityID), this, stateInformation);
				}
			}
			
			if (cardEntity.GetCardStage(stateInformation) == CardStage.Break && cardEntity.IsOutOfPlay())
			{
				retreatCost = -1;
			}
			else if(retreatCost < 0) //Only a card effect can cause a negative result. Clamping to 0 if none found.
			{
				retreatCost = 0;
			}

			return retreatCost;
		}

		/// <summary>
		/// Returns null when no Daldedor is attached.
		/// </summary>
		private CardEntity GetTopmostAttachedDaldedor()
		{
			if (cardEntity?.attachedDaldedor == null || cardEntity.attachedDaldedor.Count <= 0)
			{
				return null;
			}
			// attachedDaldedorCards are ordered from most recent to oldest
			return cardEntity?.attachedDaldedor?[0];
		}
		
		/// <summary>
		/// Converts energy value string into a set of EnergyType
		/// </summary>
		/// <param name="energyValues"></param>
		/// <returns></returns>
		private HashSet<EnergyType> GetEnergyTypesFromValues(string energyValues)
		{
			// Brace and '|' characters are skipped, so "{R|W}{C}" gives Fire, Water and Colorless.
			// Any other character not listed, spaces included, throws ArgumentOutOfRangeException
			// quoting the whole string.
			var results = new HashSet<EnergyType>();
			for (var i = 0; i < energyValues.Length; i++)
			{
				switch (energyValues[i])
				{
					case '}':
					case '|':
					case '{':
						break;
					case 'C':
						results.Add(EnergyType.Colorless);
						break;
					case 'R':
						results.Add(EnergyType.Fire);
						break;
					case 'G':
						results.Add(EnergyType.Grass);
						break;
					case 'W':
						results.Add(EnergyType.Water);
						break;
					case 'F':
						results.Add(EnergyType.Fighting);
						break;
					case 'Y':
						results.Add(EnergyType.Fairy);
						break;
					case 'D':
						results.Add(EnergyType.Darkness);
						break;
					case 'L':
						results.Add(EnergyType.Lightning);
						break;
					case 'N':
						results.Add(EnergyType.Dragon);
						break;
					case 'M':
						results.Add(EnergyType.Metal);
						break;
					case 'P':
						results.Add(EnergyType.Psychic);
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(energyValues), "Unrecognized Energy Type: " + energyValues);
				}
			}

			return results;
		}

		/// <summary>
		/// A non-empty effective energy value decides the base types; otherwise the card data
		/// typing is used. ModifyType effects then add or remove types, and SetType returns its
		/// types at once, ignoring all later effects.
		/// </summary>
		public HashSet<EnergyType> GetCardType(StateInformation stateInformation)
		{
			var results = new HashSet<EnergyType>();
			var energyValue = GetEnergyValue(stateInformation);
			if (string.IsNullOrEmpty(energyValue))
			{
				foreach (var energyType in cardSource?.cardTyping ?? new List<EnergyType>())
				{
					results.Add(energyType);
				}
			}
			else
			{
				results = GetEnergyTypesFromValues(energyValue);
			}
			
			var activeModifyTypeEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyType), this, stateInformation);
			foreach (var appliedStatusEffect in activeModifyTypeEffects)
			{
				StatusEffect statusEffect = appliedStatusEffect.statusEffect;
				if (statusEffect is ModifyType modifyType)
				{
					switch (modifyType.effectTag)
					{
						case ModifyType.EffectTag.ModifyType:
							foreach (var energyType in modifyType.cardTyping)
							{
								results.Add(energyType);
							}
							break;
						case ModifyType.EffectTag.SetType:
							return new HashSet<EnergyType>(modifyType.cardTyping);
						case ModifyType.EffectTag.RemoveType:
							results.RemoveWhere(x => modifyType.cardTyping.Contains(x));
							break;
						default:
							break;
					}
				}
			}
			return results;
		}

		/// <summary>
		/// Returns the card data weakness types as a new set that the caller may change.
		/// </summary>
		public HashSet<EnergyType> GetCardDefaultWeaknessTypes()
		{
			var results = new HashSet<EnergyType>();
			foreach (var energyType in cardSource?.weakness ?? new List<EnergyType>())
			{
				results.Add(energyType);
			}
			return results;
		}
		
		public HashSet<EnergyType> GetCardWeakness(StateInformation stateInformation)
		{
			return CalculateCardWeakness(stateInformation).finalTypes;
		}
		
		/// <summary>
		/// Walks ModifyWeaknessResistance effects in board order and records each add or remove as
		/// a TypeModifier holding only the types it actually changed. SetWeaknessType clears
		/// earlier modifiers, lets the last later SetWeaknessType win, and returns at once, so
		/// later adds and removes are not applied. An empty set in any of them removes all default
		/// weakness. Inherit effects replace the types with the topmost Daldedor's defaults without
		/// recording a modifier.
		/// </summary>
		public CardTypeCalculationResult CalculateCardWeakness(StateInformation stateInformation)
		{
			var result = new CardTypeCalculationResult();
			result.finalTypes = GetCardDefaultWeaknessTypes();
			var modifyWeaknessEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyWeaknessResistance), this, stateInformation);

			// parse all the modifiers
			for (var i = 0; i < modifyWeaknessEffects.Count; ++i)
			{
				var appliedStatusEffect = modifyWeaknessEffects[i];
				var statusEffect = appliedStatusEffect.statusEffect;
				var modifyWeakness = statusEffect as ModifyWeaknessResistance;
				if (modifyWeakness != null)
				{
					switch (modifyWeakness.effectTag)
					{
						case ModifyWeaknessResistance.EffectTag.AddWeaknessType:
							var addWeaknessModifier = new CardTypeCalculationResult.TypeModifier();
							result.typeModifiers.Add(addWeaknessModifier);
							foreach (var energyType in modifyWeakness.energyTypes)
							{
								if (result.finalTypes.Add(energyType))
								{
									addWeaknessModifier.addedTypes.Add(energyType);
								}
							}

							addWeaknessModifier.modifierEffect = appliedStatusEffect;
							break;
						case ModifyWeaknessResistance.EffectTag.RemoveWeaknessType:
							var removeWeaknessModifier = new CardTypeCalculationResult.TypeModifier();
							result.typeModifiers.Add(removeWeaknessModifier);
							// need a separate list to iterate so we can modify our actual set without blowing up
							List<EnergyType> removeEnergyTypes = new List<EnergyType>(result.finalTypes.Where(x => modifyWeakness.energyTypes.Contains(x)));
							foreach (var energyType in removeEnergyTypes)
							{
								if (result.finalTypes.Remove(energyType))
								{
									removeWeaknessModifier.removedTypes.Add(energyType);
								}
							}

							removeWeaknessModifier.modifierEffect = appliedStatusEffect;
							break;
						case ModifyWeaknessResistance.EffectTag.SetWeaknessType:
							// set wipes out all previous modifiers
							result.typeModifiers.Clear();
							var setTypeModifier = new CardTypeCalculationResult.TypeModifier();
							result.typeModifiers.Add(setTypeModifier);
							var originalCardDefaultWeaknessTypes = GetCardDefaultWeaknessTypes();
							if (modifyWeakness.energyTypes.Count == 0)
							{
								// if applying no types of weakness, short circuit the whole thing and return early
								setTypeModifier.modifierEffect = appliedStatusEffect;
								setTypeModifier.removedTypes = originalCardDefaultWeaknessTypes;
								result.finalTypes = new HashSet<EnergyType>();
								return result;
							}
							// For example, a set to Fire followed by a set to Water gives Water,
							// with removed and added types measured against the card's defaults
							// rather than the earlier set.
							for (int j = i + 1; j < modifyWeaknessEffects.Count; j++)
							{
								// first, check to see if there are any other set to modifiers applied after this
								var checkNextAppliedStatusEffect = modifyWeaknessEffects[j];
								var checkNextStatusEffect = checkNextAppliedStatusEffect.statusEffect as ModifyWeaknessResistance;
								if (checkNextStatusEffect != null && checkNextStatusEffect.effectTag == ModifyWeaknessResistance.EffectTag.SetWeaknessType)
								{
									if (checkNextStatusEffect.energyTypes.Count == 0)
									{
										// if applying no types of weakness, short circuit the whole thing and return early
										setTypeModifier.modifierEffect = checkNextAppliedStatusEffect;
										setTypeModifier.removedTypes = originalCardDefaultWeaknessTypes;
										result.finalTypes = new HashSet<EnergyType>();
										return result;
									}
									// later statuses take priority and will clobber earlier ones entirely, so skip all the other logic
									modifyWeakness = checkNextStatusEffect;
									appliedStatusEffect = checkNextAppliedStatusEffect;
								}
							}
							var typesRemoved = originalCardDefaultWeaknessTypes.Except(modifyWeakness.energyTypes);
							var typesAdded = modifyWeakness.energyTypes.Except(originalCardDefaultWeaknessTypes);
							setTypeModifier.removedTypes = new HashSet<EnergyType>(typesRemoved);
							setTypeModifier.addedTypes = new HashSet<EnergyType>(typesAdded);
							setTypeModifier.modifierEffect = appliedStatusEffect;
							result.finalTypes = new HashSet<EnergyType>(modifyWeakness.energyTypes);
							// when a set to modifier is applied, the effect ends the setup to get the modified set match attributes
							return result;
						case ModifyWeaknessResistance.EffectTag.InheritWeaknessValue:
						case ModifyWeaknessResistance.EffectTag.InheritWeaknessResistanceValues:
							// enforce inherits only affect the body of a card and do not have modifiers applied to the inherited value
							CardEntity topmostAttachedDaldedor = GetTopmostAttachedDaldedor();
							if (topmostAttachedDaldedor != null)
							{
								result.finalTypes = topmostAttachedDaldedor.GetCardDefaultWeaknessTypes();
							}
							break;
					}
				}
			}
			
			return result;
		}

		public HashSet<EnergyType> GetCardDefaultResistanceTypes()
		{
			var results = new HashSet<EnergyType>();
			foreach (var energyType in cardSource?.resistance ?? new List<EnergyType>())
			{
				results.Add(energyType);
			}
			return results;
		}
		
		public HashSet<EnergyType> GetCardResistance(StateInformation stateInformation)
		{
			return CalculateCardResistance(stateInformation).finalTypes;
		}
		
		/// <summary>
		/// Uses the same bookkeeping as CalculateCardWeakness for resistance, except that the first
		/// SetResistanceType reached returns at once without looking for later ones. Both inherit
		/// tags, InheritWeaknessValue included, replace the types with the topmost attached
		/// Daldedor's default resistance.
		/// </summary>
		public CardTypeCalculationResult CalculateCardResistance(StateInformation stateInformation)
		{
			var result = new CardTypeCalculationResult();
			result.finalTypes = GetCardDefaultResistanceTypes();
			var modifyResistanceEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyWeaknessResistance), this, stateInformation);
			
			foreach (var appliedStatusEffect in modifyResistanceEffects)
			{
				var statusEffect = appliedStatusEffect.statusEffect;
				var modifyResistance = statusEffect as ModifyWeaknessResistance;
				if (modifyResistance != null)
				{
					switch (modifyResistance.effectTag)
					{
						case ModifyWeaknessResistance.EffectTag.AddResistanceType:
							var addResistanceModifier = new CardTypeCalculationResult.TypeModifier();
							result.typeModifiers.Add(addResistanceModifier);
							foreach (var energyType in modifyResistance.energyTypes)
							{
								if (result.finalTypes.Add(energyType))
								{
									addResistanceModifier.addedTypes.Add(energyType);
								}
							}

							addResistanceModifier.modifierEffect = appliedStatusEffect;
							break;
						case ModifyWeaknessResistance.EffectTag.RemoveResistanceType:
							var removeResistanceModifier = new CardTypeCalculationResult.TypeModifier();
							result.typeModifiers.Add(removeResistanceModifier);
							// need a separate list to iterate so we can modify our actual set without blowing up
							List<EnergyType> removeEnergyTypes = new List<EnergyType>(result.finalTypes.Where(x => modifyResistance.energyTypes.Contains(x)));
							foreach (var energyType in removeEnergyTypes)
							{
								if (result.finalTypes.Remove(energyType))
								{
									removeResistanceModifier.removedTypes.Add(energyType);
								}
							}

							removeResistanceModifier.modifierEffect = appliedStatusEffect;
							break;
						case ModifyWeaknessResistance.EffectTag.SetResistanceType:
							//set wipes out all previous modifiers
							result.typeModifiers.Clear();
							var setTypeModifier = new CardTypeCalculationResult.TypeModifier();
							result.typeModifiers.Add(setTypeModifier);
							var typesRemoved = GetCardDefaultResistanceTypes().Except(modifyResistance.energyTypes);
							var typesAdded = modifyResistance.energyTypes.Except(GetCardDefaultResistanceTypes());
							setTypeModifier.removedTypes = new HashSet<EnergyType>(typesRemoved);
							setTypeModifier.addedTypes = new HashSet<EnergyType>(typesAdded);
							setTypeModifier.modifierEffect = appliedStatusEffect;
							result.finalTypes = new HashSet<EnergyType>(modifyResistance.energyTypes);
							//when a set to modifier is applied, the effect ends the setup to get the modified set match attributes
							return result;
						case ModifyWeaknessResistance.EffectTag.InheritWeaknessValue:
						case ModifyWeaknessResistance.EffectTag.InheritWeaknessResistanceValues:
							// enforce inherits only affect the body of a card and do not have modifiers applied to the inherited value
							CardEntity topmostAttachedDaldedor = GetTopmostAttachedDaldedor();
							if (topmostAttachedDaldedor != null)
							{
								result.finalTypes = topmostAttachedDaldedor.GetCardDefaultResistanceTypes();
							}
							break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Starts from the card data weakness amount, which inherit effects replace with the
		/// topmost attached Daldedor's amount. ModifyWeaknessValue effects, plus SetWeaknessType
		/// when the amount so far is 0, are sorted with CustomWeaknessResistanceModifiersComparer,
		/// and only the first one decides. Its computed value is returned and added to modifiers. A
		/// set effect on a card with no amount returns 2 instead and adds nothing to modifiers.
		/// </summary>
		public int GetWeaknessValue(StateInformation stateInformation, List<AppliedStatusEffect> modifiers = null)
		{
			var result = cardSource?.weaknessAmt ?? 0;
			var newResult = result;
			var weaknessResistanceList = new List<AppliedStatusEffect>();
			foreach (var appliedStatusEffect in stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyWeaknessResistance), this, stateInformation))
			{
				if (appliedStatusEffect.statusEffect is ModifyWeaknessResistance modifyWeakness)
				{
					switch (modifyWeakness.effectTag)
					{
						case ModifyWeaknessResistance.EffectTag.InheritWeaknessValue:
						case ModifyWeaknessResistance.EffectTag.InheritWeaknessResistanceValues:
							newResult = result = GetTopmostAttachedDaldedor()?.cardSource?.weaknessAmt ?? 0;
							break;
						case ModifyWeaknessResistance.EffectTag.SetWeaknessType:
							// set effects are only considered when the card has no weakness value of its own
							if (result == 0)
							{
								weaknessResistanceList.Add(appliedStatusEffect);
							}
							break;
						case ModifyWeaknessResistance.EffectTag.ModifyWeaknessValue:
							weaknessResistanceList.Add(appliedStatusEffect);
							break;
					}
				}
			}
			if (weaknessResistanceList.Count > 0)
			{
				// get the most recently applied effect
				CustomWeaknessResistanceModifiersComparer customModifyWeaknessComparer = new CustomWeaknessResistanceModifiersComparer(this, stateInformation, result);
				weaknessResistanceList.Sort(customModifyWeaknessComparer);
				var weaknessResistanceStatus = weaknessResistanceList.First();
				if (((ModifyWeaknessResistance)weaknessResistanceStatus.statusEffect).effectTag == ModifyWeaknessResistance.EffectTag.SetWeaknessType && result == 0)
				{
					newResult = 2; // no default weakness value is available, so the standard multiplier is used
				}
				else
				{
					// use that effect to modify the body value
					newResult = weaknessResistanceStatus.CalculateAndCacheStatusEffectIntValue(stateInformation.matchOperation.workingBoard.GetEntityByID(weaknessResistanceStatus.appliedByEntityID), this, stateInformation);
					modifiers?.Add(weaknessResistanceStatus);
				}
			}
			return newResult;
		}
		
		/// <summary>
		/// Starts from the card data resistance amount, which inherit effects replace.
		/// ModifyResistanceValue effects are sorted with the same comparer, and the first one's
		/// computed value is returned and added to modifiers. With no such effect, the amount,
		/// possibly inherited, is returned.
		/// </summary>
		public int GetResistanceValue(StateInformation stateInformation, List<AppliedStatusEffect> modifiers = null)
		{
			var result = cardSource?.resistanceAmt ?? 0;
			var newResult = result;
			var weaknessResistanceList = new List<AppliedStatusEffect>();
			foreach (var appliedStatusEffect in stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyWeaknessResistance), this, stateInformation))
			{
				if (appliedStatusEffect.statusEffect is ModifyWeaknessResistance modifyResistance)
				{
					switch (modifyResistance.effectTag)
					{
						case ModifyWeaknessResistance.EffectTag.ModifyResistanceValue:
							if (modifyResistance.effectTag == ModifyWeaknessResistance.EffectTag.ModifyResistanceValue)
							{
								weaknessResistanceList.Add(appliedStatusEffect);
							}
							break;
						case ModifyWeaknessResistance.EffectTag.InheritWeaknessValue:
						case ModifyWeaknessResistance.EffectTag.InheritWeaknessResistanceValues:
							newResult = result = GetTopmostAttachedDaldedor()?.cardSource?.resistanceAmt ?? 0;
							break;
					}
				}
			}
			if (weaknessResistanceList.Count > 0)
			{
				CustomWeaknessResistanceModifiersComparer customModifyResistanceComparer = new CustomWeaknessResistanceModifiersComparer(this, stateInformation, result);
				weaknessResistanceList.Sort(customModifyResistanceComparer);
				var weaknessResistanceStatus = weaknessResistanceList.First();
				newResult = weaknessResistanceStatus.CalculateAndCacheStatusEffectIntValue(stateInformation.matchOperation.workingBoard.GetEntityByID(weaknessResistanceStatus.appliedByEntityID), this, stateInformation);
				modifiers?.Add(weaknessResistanceStatus);
			}
			return newResult;
		}

		/// <summary>
		/// Result of a weakness or resistance calculation: the final types plus the modifiers that
		/// produced them.
		/// </summary>
		public class CardTypeCalculationResult
		{
			public HashSet<EnergyType> finalTypes;
			public List<TypeModifier> typeModifiers = new List<TypeModifier>();
			
			/// <summary>
			/// One effect's change: the types it added and removed relative to the set before it,
			/// or relative to the card defaults for a set effect.
			/// </summary>
			public class TypeModifier
			{
				public AppliedStatusEffect modifierEffect;
				public HashSet<EnergyType> addedTypes = new HashSet<EnergyType>();
				public HashSet<EnergyType> removedTypes = new HashSet<EnergyType>();
			}
		}

		/// <summary>
		/// Serializable record of one passive effect's status flags and the applied effect it
		/// wraps. id reads the wrapped effect's ID, so appliedPassiveEffect must be set before id
		/// is read.
		/// </summary>
		[Serializable()]
		public class PassiveEffect
		{
			[JsonProperty]
			public bool worksInSetup;
			[JsonProperty]
			public bool worksOutOfPlay;
			[JsonProperty]
			public bool affectConditionsValid;
			[JsonProperty]
			public bool visualConditionsValid;
			[JsonProperty]
			public bool isBlocked;
			[JsonProperty]
			public AppliedStatusEffect appliedPassiveEffect;
			
			[JsonIgnore]
			public string id => appliedPassiveEffect.effectID;

			[JsonConstructor]
			public PassiveEffect(){}

		}

		/// <summary>
		/// Returns the length of the ID up to the first '-', or the whole length when there is
		/// none. Log strings use it to shorten IDs, so "ab12-cd34" prints as ab12.
		/// </summary>
		private int GetEntityIDEnd()
		{
			var endIndex = entityID.IndexOf("-");
			if (endIndex < 0)
			{
				endIndex = entityID.Length;
			}

			return endIndex;
		}
		
		/// <summary>
		/// Converts this card to a readable string for the console or log file (smaller version of it than ToFullLogString
		/// </summary>
		/// <returns></returns>
		public override string ToLogString()
		{
			// A card whose entity ID is the literal PRIVATE is logged as that word only, without
			// name or damage.
			if (entityID == "PRIVATE")
			{
				return "PRIVATE";
			}
			return string.Format("CardName:{0} ({1}) DC:{2} entityID:{3}", cardName, cardSourceID, damageCounters, entityID.Substring(0, GetEntityIDEnd()));
		}

		/// <summary>
		/// Converts this card to a readable string for the console or log file
		/// </summary>
		/// <returns></returns>
		public string ToFullLogString(bool withAttachments = false, string indent = "", Dictionary<string, int> specialConditionValueTracker = null)
		{
			// Cards without a card source ID produce an empty string. Each attachment and special
			// condition line is prepended, so they print in reverse list order: energy first, then
			// tools, then Daldedor.
			if (string.IsNullOrEmpty(cardSourceID))
			{
				return "";
			}

			string logString = string.Format("Card Name:{0} ({1}) Damage:{2} entityID:{3}", cardName, cardSourceID, MatchUtils.ConvertDCToDamage(damageCounters), entityID.Substring(0, GetEntityIDEnd()));
			string attachments = "";
			foreach (var attachedCard in attachedDaldedor)
			{
				attachments = "\n\t\t" + indent + attachedCard.ToLogString() + attachments;
			}

			foreach (var attachedCard in attachedTools)
			{
				attachments = "\n\t\t" + indent + attachedCard.ToLogString() + attachments;
			}

			foreach (var attachedCard in attachedEnergy)
			{
				attachments = "\n\t\t" + indent + attachedCard.ToLogString() + attachments;
			}

			string effects = "";
			foreach (var appliedStatus in appliedStatusEffects)
			{
				if (appliedStatus.statusEffect is SpecialConditionEffect specialConditionEffect)
				{
					var specialConditionEffectValue = "";
					// With a tracker, each condition shows the value looked up by its effect ID,
					// or a failure note when the ID is absent. Without a tracker, only the tag is
					// shown.
					if (specialConditionValueTracker != null)
					{
						if (specialConditionValueTracker.TryGetValue(appliedStatus.effectID, out int conditionValue))
						{
							specialConditionEffectValue = $", Modifier Value: {conditionValue}";
						}
						else
						{
							specialConditionEffectValue = $", Failed to get modifier value";
						}
					}
					effects = "\n\t\t" + indent + "Tag: " + specialConditionEffect.effectTag.ToString() + specialConditionEffectValue + effects;
				}
			}
			
			if (!string.IsNullOrEmpty(attachments))
			{
				logString += "\n\t" + indent + "Attachments: " + attachments;
			}

			if (!string.IsNullOrEmpty(effects))
			{
				logString += "\n\t" + indent + "Applied Special Effects: " + effects;
			}

			return logString;
		}

		/// <summary>
		/// Will check if any Modifier effects that affect the prize value
		/// This will check the ModifyPrize effect which is called when asked for the card prize value
		/// Order of the parsing:
		/// 
		///  The default will be the prize value specified in the cardSource; a card worth no prizes stays at 0
		///  Next if a ModifyPrize effect sets the prize value, the first such value found is used as is
		///  Otherwise it will loop over all ModifyPrize effects that modify the value and add them up, never going below 0
		/// </summary>
		public int GetPrizeValue(StateInformation stateInformation)
		{
			// For example, a card worth 2 with a -3 modification gives 0, while a set effect
			// bypasses the floor and is returned as is.
			var result = GetPrizeValueFromCardSource();
			if (result == 0)
			{
				return 0;
			}

			var valueSetByStatusEffect = GetPrizeValueSetByStatusEffects(stateInformation);
			if (valueSetByStatusEffect != -1)
			{
				return valueSetByStatusEffect;
			}
			
			result += GetPrizeValueModificationsByStatusEffects(stateInformation);
			
			return Math.Max(result, 0);
		}

		/// <summary>
		/// Gets the Prize Value from the CardSource data
		/// </summary>
		public int GetPrizeValueFromCardSource()
		{
			return cardSource?.prizeValue ?? 0;
			
		}

		/// <summary>
		/// Searches through the active ModifyPrize effects and returns the value of the first one that sets the prize value, or -1 if none does
		/// If a value is set in this scenario there will be no following adjustments to the prize value
		/// </summary>
		public int GetPrizeValueSetByStatusEffects(StateInformation stateInformation)
		{
			foreach (var appliedStatusEffect in stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyPrize), this, stateInformation))
			{
				if (appliedStatusEffect.statusEffect is ModifyPrize modifyPrize && modifyPrize.IsTargetAffected(this, stateInformation))
				{
					if (modifyPrize.effectTag == ModifyPrize.EffectTag.SetPrizeValue)
					{
						return modifyPrize.GetIntValue(stateInformation.matchOperation.workingBoard.GetEntityByID(appliedStatusEffect.appliedByEntityID), this, stateInformation);
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// Loops over all ModifyPrize effects with the Modify flag and calculates the modifications to the prize value
		/// </summary>
		public int GetPrizeValueModificationsByStatusEffects(StateInformation stateInformation)
		{
			// Sums only ModifyPrizeValue effects that affect this card; set effects are ignored
			// here.
			int result = 0;
			foreach (var appliedStatusEffect in stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyPrize), this, stateInformation))
			{
				if ((appliedStatusEffect.statusEffect as ModifyPrize)?.IsTargetAffected(this, stateInformation) ?? false)
				{
					if (appliedStatusEffect.statusEffect is ModifyPrize { effectTag: ModifyPrize.EffectTag.ModifyPrizeValue })
					{
						result += appliedStatusEffect.statusEffect.GetIntValue(stateInformation.matchOperation.workingBoard.GetEntityByID(appliedStatusEffect.appliedByEntityID), this,
							stateInformation);
					}
				}
			}

			return result;
		}
		
		/// <summary>
		/// Returns the card data attach targets, or a new empty list without card data.
		/// </summary>
		public List<CardAttachTarget> GetAttachTargets()
		{
			return cardSource?.attachTargets ?? new List<CardAttachTarget>();
		}

		/// <summary>
		/// Returns energy, Daldedor, tools and then stadiums, each in list order, skipping any null
		/// list.
		/// </summary>
		public List<CardEntity> AllAttachedCards()
		{
			var result = new List<CardEntity>();
			if (attachedEnergy != null){ result.AddRange(attachedEnergy); }
			if (attachedDaldedor != null){ result.AddRange(attachedDaldedor); }
			if (attachedTools != null){ result.AddRange(attachedTools); }
			if (attachedStadiums != null){ result.AddRange(attachedStadiums); }
			return result;
		}

		/// <summary>
		/// Makes this card the new top of evolveFromCard's stack. Energy and tools move here and
		/// keep their positions, then evolveFromCard and its earlier stages are attached as
		/// Daldedor, newest first. Its effects and damage counters transfer here, its metadata is
		/// wiped, and this card gets CardEvolveThisTurn naming the previous card. Each list is
		/// copied before iterating, because DetachCard removes from the list being read.
		/// </summary>
		public void EvolveDaldedor(CardEntity evolveFromCard, StateInformation stateInformation)
		{
			var attachedCards = new List<CardEntity>();
			attachedCards.AddRange(evolveFromCard.attachedEnergy);
			foreach (var attachedCard in attachedCards)
			{
				evolveFromCard.DetachCard(attachedCard);
				AttachEnergy(attachedCard, stateInformation, true);
			}
			evolveFromCard.attachedEnergy.Clear();
			attachedCards.Clear();
			
			
			attachedCards.AddRange(evolveFromCard.attachedTools);
			foreach (var attachedCard in attachedCards)
			{
				evolveFromCard.DetachCard(attachedCard);
				AttachTool(attachedCard, stateInformation, true);
			}
			evolveFromCard.attachedTools.Clear();
			attachedCards.Clear();
			
			attachedCards.Add(evolveFromCard);
			attachedCards.AddRange(evolveFromCard.attachedDaldedor);
			foreach (var attachedCard in attachedCards)
			{
				// DetachCard called on evolveFromCard itself records that card's former parent, if
				// any, as previous before the card is attached under this one.
				evolveFromCard.DetachCard(attachedCard);
				AttachDaldedor(attachedCard, stateInformation, true);
			}
			evolveFromCard.attachedDaldedor.Clear();

			//Clone Status Effects
			appliedStatusEffects.AddRange(evolveFromCard.appliedStatusEffects);
			// The effect objects were moved above by reference, so clearing here leaves them only
			// on this card. Their appliedToEntityID is not changed.
			evolveFromCard.appliedStatusEffects.Clear();

			//Clear all Metadata
			evolveFromCard.entityMetaData = new Dictionary<MetaDataKey, List<MetaData>>();
			
			//Update DC
			SetDamageCounters(evolveFromCard.damageCounters);
			evolveFromCard.SetDamageCounters(0);
			
			// Set some metadata to indicate that this card evolved this turn
			this.SetMetaData(MetaDataKey.CardEvolveThisTurn, evolveFromCard.cardName, isPlayer1, stateInformation, PlayerDuration.UntilBeforeEndOfMyTurn);
		}

		/// <summary>
		/// Undoes evolution down to devolvedCard in this card's Daldedor stack and returns the
		/// cards passed on the way, starting with this card. Null, this card itself or an empty
		/// stack return an empty list with nothing changed. With C over [B, A], devolving to A
		/// returns [C, B], and devolving to B returns [C], with A attached under B again. Effects
		/// move across with appliedToEntityID unchanged, and devolvedCard gets
		/// CardCameIntoPlayThisTurn.
		/// </summary>
		public List<CardEntity> DevolveDaldedor(CardEntity devolvedCard, StateInformation stateInformation)
		{
			var devolveChain = new List<CardEntity>();
			if (devolvedCard == null || devolvedCard == this || this.attachedDaldedor.Count == 0)
			{
				return devolveChain;
			}

			CardEntity topCard = this;

			var newStage = topCard.evolvesFrom;
			
			// find the card we are devolving back to, add all the cards we go through to devolveChain

			for (int i = 0; i < attachedDaldedor?.Count; i++)
			{
				var card = attachedDaldedor?[i];
				devolveChain.Add(topCard);
				newStage = card?.evolvesFrom;
				topCard = card;
				// The walk also stops at a card whose evolvesFrom is empty.
				if (topCard == devolvedCard || newStage.Equals(string.Empty))
				{
					break;
				}
			}

			//Clone Energy and Tools to most recent card
			var attachedCards = new List<CardEntity>();
			attachedCards.AddRange(attachedEnergy);
			foreach (var attachedCard in attachedCards)
			{
				DetachCard(attachedCard);
				devolvedCard.AttachEnergy(attachedCard, stateInformation, true);
			}
			attachedEnergy.Clear();
			attachedCards.Clear();
			
			
			attachedCards.AddRange(attachedTools);
			foreach (var attachedCard in attachedCards)
			{
				DetachCard(attachedCard);
				devolvedCard.AttachTool(attachedCard, stateInformation, true);
			}
			attachedTools.Clear();
			attachedCards.Clear();

			//clone daldedor to most recent card (can't skip Daldedor like we do for tools and energies, Daldedor aren't necessarily adjacent)
			attachedCards.AddRange(attachedDaldedor);
			foreach (var attachedCard in attachedCards)
			{
				DetachCard(attachedCard);
				//don't attach it a second time if it's in the chain to be deleted in the next step
				if (!devolveChain.Contains(attachedCard) && attachedCard != devolvedCard)
				{
					devolvedCard.AttachDaldedor(attachedCard, stateInformation, true);
				}
			}
			attachedDaldedor.Clear();
			
			//Clone Status Effects
			devolvedCard.appliedStatusEffects.AddRange(appliedStatusEffects);
			appliedStatusEffects.Clear();
			
			//Apply CameIntoPlayThisTurn Metadata
			devolvedCard.SetMetaData(MetaDataKey.CardCameIntoPlayThisTurn, 1, isPlayer1, stateInformation, PlayerDuration.UntilBeforeEndOfMyTurn);
			
			//Clear all Metadata
			entityMetaData = new Dictionary<MetaDataKey, List<MetaData>>();
			
			//Update DC
			devolvedCard.SetDamageCounters(damageCounters);
			SetDamageCounters(0);

			// Clear fake damage taker special card
			devolvedCard.previousParentEntityID = string.Empty;

			return devolveChain;
		}

		/// <summary>
		/// Exchanges attached energy and tools, plus the Daldedor stacks when includePreviousStages
		/// is set. It then swaps effect lists, retargeting appliedToEntityID, along with metadata
		/// and damage counters. Both sides are snapshotted before any move; otherwise cards moved
		/// in would be moved straight back out. Moved attachments take their new holder's position.
		/// </summary>
		public void SwapProperties(CardEntity transferCard, StateInformation stateInformation, bool includePreviousStages)
		{
			var cardEntitiesToMove = new List<CardEntity>();
			var cardEntitiesToGive = new List<CardEntity>();
			cardEntitiesToMove.AddRange(transferCard.attachedEnergy);
			cardEntitiesToGive.AddRange(attachedEnergy);
			
			foreach (var energy in cardEntitiesToMove)
			{
				transferCard.DetachCard(energy);
				AttachEnergy(energy, stateInformation);
			}

			foreach (var energy in cardEntitiesToGive)
			{
				DetachCard(energy);
				transferCard.AttachEnergy(energy, stateInformation);
			}
			cardEntitiesToMove.Clear();
			cardEntitiesToGive.Clear();

			cardEntitiesToMove.AddRange(transferCard.attachedTools);
			cardEntitiesToGive.AddRange(attachedTools);
			foreach (var card in cardEntitiesToMove)
			{
				transferCard.DetachCard(card);
				AttachTool(card, stateInformation);
			}

			foreach (var card in cardEntitiesToGive)
			{
				DetachCard(card);
				transferCard.AttachTool(card, stateInformation);
			}

			if (includePreviousStages)
			{
				cardEntitiesToMove.Clear();
				cardEntitiesToGive.Clear();
				cardEntitiesToMove.AddRange(transferCard.attachedDaldedor);
				cardEntitiesToGive.AddRange(attachedDaldedor);
				
				foreach (var card in cardEntitiesToMove)
				{
					transferCard.DetachCard(card);
					AttachDaldedor(card, stateInformation);
				}
				
				foreach (var card in cardEntitiesToGive)
				{
					DetachCard(card);
					transferCard.AttachDaldedor(card, stateInformation);
				}
			}
			
			//Swap Status Effects
			var appliedStatusEffectsCopy = transferCard.appliedStatusEffects;
			transferCard.appliedStatusEffects = appliedStatusEffects;
			appliedStatusEffects = appliedStatusEffectsCopy;
			foreach (var appliedStatus in appliedStatusEffects)
			{
				appliedStatus.appliedToEntityID = entityID;
			}
			foreach (var appliedStatus in transferCard.appliedStatusEffects)
			{
				appliedStatus.appliedToEntityID = transferCard.entityID;
			}

			//Swap metadata
			var entityMetaDataCopy = entityMetaData;
			entityMetaData = transferCard.entityMetaData;
			transferCard.entityMetaData = entityMetaDataCopy;

			//Swap DC
			var temp = transferCard.damageCounters;
			transferCard.damageCounters = damageCounters;
			damageCounters = temp;
		}
		
		/// <summary>
		/// Gets the tool limit for this card, between checking conditions and effects that may modify the value. 
		/// </summary>
		/// <param name="stateInformation"></param>
		/// <returns></returns>
		public int GetToolLimit(StateInformation stateInformation)
		{
			// Starts from a base limit of 1 plus every ModifyCardToolLimit amount. Any
			// SetCardToolLimit overrides all of that with the lowest set value, so +1 with sets of
			// 3 and 2 gives 2, and +1 alone gives 2.
			var originalLimit = 1;
			var currentLowestSetCardLimit = int.MaxValue;
			foreach (var appliedStatusEffect in stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyCardLimits), this, stateInformation))
			{
				if (appliedStatusEffect.statusEffect is ModifyCardLimits modifyCardLimits && modifyCardLimits.IsTargetAffected(this, stateInformation))
				{
					switch (modifyCardLimits.effectTag)
					{
						case ModifyCardLimits.EffectTag.ModifyCardToolLimit:
							originalLimit += modifyCardLimits.GetIntValue(stateInformation.matchOperation.workingBoard.GetEntityByID(appliedStatusEffect.appliedByEntityID), this, stateInformation);
							break;
						case ModifyCardLimits.EffectTag.SetCardToolLimit:
							var setValue = modifyCardLimits.GetIntValue(stateInformation.matchOperation.workingBoard.GetEntityByID(appliedStatusEffect.appliedByEntityID), this, stateInformation);
							if (setValue < currentLowestSetCardLimit)
							{
								currentLowestSetCardLimit = setValue;
							}
							break;
					}
				}
			}

			if (currentLowestSetCardLimit == int.MaxValue)
			{
				return originalLimit;
			}

			return currentLowestSetCardLimit;
		}
		
		/// <summary>
		/// Gathers extra card data such as HP, prize value, tool limit, weakness, resistance and retreat cost
		/// </summary>
		/// <param name="stateInformation"></param>
		/// <returns></returns>
		public ExtraCardEntityData GetExtraCardData(StateInformation stateInformation)
		{
			// modifiedHp is the difference that effects make to the card data HP, and it is 0
			// without card data.
			ExtraCardEntityData cardEntityData = new ExtraCardEntityData()
			{
				cardName = cardName,
				baseHp = GetTotalHP(stateInformation)
			};
			int actualHp = cardEntityData.baseHp;
			cardEntityData.modifiedHp = actualHp - (cardSource?.hp ?? actualHp);
			cardEntityData.prizeVal = GetPrizeValue(stateInformation);
			cardEntityData.toolLimit = GetToolLimit(stateInformation);
			cardEntityData.resistanceVal = GetResistanceValue(stateInformation);
			cardEntityData.weaknessVal = GetWeaknessValue(stateInformation);
			cardEntityData.retreatCost = GetRetreatCost(stateInformation);
			
			return cardEntityData;
		}

		/// <summary>
		/// Mirrors both positions to the other player's side and assigns the new owner, deriving
		/// the player side from the mirrored current position. SetCurrentPosition must run first,
		/// because ChangeOwner reads currentPos. Attachments are not moved here.
		/// </summary>
		public void FlipOwner(string ownerID)
		{
			SetCurrentPosition(GetOppositePos(currentPos));
			SetPrevPosition(GetOppositePos(previousPos));
			ChangeOwner(ownerID, MatchUtils.IsPlayer1Pos(currentPos));
		}
		
		/// <summary>
		/// Places the card and every attachment, recursively, at entityPos on the chosen side, with
		/// the previous position set to that side's deck.
		/// </summary>
		public void SetOwnerAndPos(string ownerID, bool setPlayer1, EntityPosition entityPos)
		{
			SetPrevPosition(setPlayer1 ? BoardPos.Player1Deck : BoardPos.Player2Deck);
			SetCurrentPosition(MatchUtils.GetBoardPosFromEntityPos(entityPos, setPlayer1));
			ChangeOwner(ownerID, setPlayer1);
			foreach (var attachedCard in AllAttachedCards())
			{
				attachedCard.SetOwnerAndPos(ownerID, setPlayer1, entityPos);
			}
		}
		
		/// <summary>
		/// Mirrors zones that belong to one player. Shared positions such as the stadium map to
		/// themselves, and any value not listed becomes NONE.
		/// </summary>
		private BoardPos GetOppositePos(BoardPos pos)
		{
			switch (pos)
			{
				
				case BoardPos.Player1Active:
					return BoardPos.Player2Active;
				
				case BoardPos.Player1Bench:
					return BoardPos.Player2Bench;
				
				case BoardPos.Player1Deck:
					return BoardPos.Player2Deck;
				
				case BoardPos.Player1Discard:
					return BoardPos.Player2Discard;
				
				case BoardPos.Player1Hand:
					return BoardPos.Player2Hand;
				
				case BoardPos.Player1Prize:
					return BoardPos.Player2Prize;
				
				case BoardPos.Player1HiddenPending:
					return BoardPos.Player2HiddenPending;
				
				case BoardPos.Player1LostZone:
					return BoardPos.Player2LostZone;
				
				case BoardPos.Player1VisiblePending:
					return BoardPos.Player2VisiblePending;
				
				case BoardPos.Player2Active:
					return BoardPos.Player1Active;
				
				case BoardPos.Player2Bench:
					return BoardPos.Player1Bench;
				
				case BoardPos.Player2Deck:
					return BoardPos.Player1Deck;
				
				case BoardPos.Player2Discard:
					return BoardPos.Player1Discard;
				
				case BoardPos.Player2Hand:
					return BoardPos.Player1Hand;
				
				case BoardPos.Player2Prize:
					return BoardPos.Player1Prize;
				
				case BoardPos.Player2HiddenPending:
					return BoardPos.Player1HiddenPending;
				
				case BoardPos.Player2LostZone:
					return BoardPos.Player1LostZone;
				
				case BoardPos.Player2VisiblePending:
					return BoardPos.Player1VisiblePending;
				
				case BoardPos.BoardStadium:
					return BoardPos.BoardStadium;

                //unused "Pos" positions
                case BoardPos.Player1:
					return BoardPos.Player2;

				case BoardPos.Player2:
					return BoardPos.Player1;

				case BoardPos.NONE:
					return BoardPos.NONE;
				
				case BoardPos.Board:
					return BoardPos.Board;
				
				default:
					return BoardPos.NONE;
			}
		}

		/// <summary>
		/// Replaces the damage counters rather than adding to them, and stores negatives as zero.
		/// </summary>
		public void FakeDamage(int dmg)
		{
			SetDamageCounters(dmg);	
		}

		/// <summary>
		/// Checks this cards data like its current gamepos and cardsource related properties (is it a basic daldedor?), to determine if its private information
		/// This checks specific BoardPos's and some certain CardFormats, as well as any status effects appled to itself that would prevent players from seeing it
		/// </summary>
		/// <param name="isActionOutcome"></param>
		/// <param name="playerID"></param>
		/// <returns></returns>
		public override bool IsPrivate(bool isActionOutcome = false, string playerID = "")
		{
			// When the base says the card is public and isActionOutcome is set, three more checks
			// apply. Deck cards, prize cards without CardIsRevealed metadata, and hand cards seen
			// by anyone but the owner become private. playerID is compared ordinally and
			// case-sensitively.
			var result = base.IsPrivate(isActionOutcome, playerID);
			
			if (!result && isActionOutcome) //Leftover from prototype CheckPrivateState check that we need to include for when we are sending information over readallstatus
			{
				if (currentGamePos == BoardPos.Player1Deck || currentGamePos == BoardPos.Player2Deck)
				{
					return true;
				}
				if (currentGamePos == BoardPos.Player1Prize || currentGamePos == BoardPos.Player2Prize)
				{
					if (!entityMetaData.ContainsKey(MetaDataKey.CardIsRevealed))
					{
						return true;
					}
				}

				if (!playerID.Equals(ownerPlayerId, StringComparison.Ordinal))
				{
					if (currentGamePos == BoardPos.Player1Hand || currentGamePos == BoardPos.Player2Hand)
					{
						return true;
					}
				}
			}
			
			return result;
		}

		/// <summary>
		/// Looks up by name, ignoring case, first in GetAllActions and then in the temporary
		/// actions from card data. Returns null when neither has a match.
		/// </summary>
		internal MatchAction GetActionByName(string actionName)
		{
			MatchAction action = GetAllActions().FirstOrDefault(action => action.actionName.Equals(actionName, StringComparison.OrdinalIgnoreCase));
			if (action == null)
			{
				action = GetTemporaryActions().FirstOrDefault(action => action.actionName.Equals(actionName, StringComparison.OrdinalIgnoreCase));
			}

			return action;
		}

		/// <summary>
		/// Same lookup as by name, but by GUID with exact ordinal comparison.
		/// </summary>
		public MatchAction GetActionByGUID(string actionGuid)
		{
			MatchAction action = GetAllActions().FirstOrDefault(action => action.actionGuid.Equals(actionGuid, StringComparison.Ordinal));
			if (action == null)
			{
				action = GetTemporaryActions().FirstOrDefault(action => action.actionGuid.Equals(actionGuid, StringComparison.Ordinal));
			}

			return action;
		}

		/// <summary>
		/// Returns the GUID of the first triggered action for the event type, counting actions
		/// granted by effects, or an empty string when none matches.
		/// </summary>
		public string GetTriggeredActionGUIDWithEventFilter(MatchEventType matchEventType)
		{
			var guid = "";
			foreach (TriggeredAction triggeredAction in GetTriggeredActions(true))
			{
				if (triggeredAction.triggerEventType == matchEventType)
				{
					guid = triggeredAction.actionGuid;
					break;
				}
			}

			return guid;
		}

		/// <summary>
		/// False without card data, and false for a fragment card that is not the main one.
		/// </summary>
		public bool IsPlayableConsideringFragment()
		{
			// first, do not allow fragment cards to change CardsPlayed stat
			if (cardSource == null)
			{
				return false;
			}
			// second, check if this card is fragment, and then if so, if it is the main card of the attached fragments 
			if (cardSource.isCardFragment && !mainFragmentCard)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// False without card data. A card with the Break property or stage counts only while in
		/// play, and any other card counts wherever it is.
		/// </summary>
		public bool IsPlayableConsideringBreak()
		{
			// first, do not allow non-daldedor break cards to change CardsPlayed stat
			if (cardSource == null)
			{
				return false;
			}

			return (!cardSource.cardProperties.Contains(CardProperty.Break) && cardSource.cardStage != CardStage.Break) || !IsOutOfPlay();
		}

		/// <summary>
		/// The blocked lists are JsonProperty fields, so they are serialized with the card and
		/// survive cloning.
		/// </summary>
		public void ClearBlockedEffects() { blockedEffectIDs.Clear(); }
        public IReadOnlyCollection<string> GetBlockedEffectIDs() { return blockedEffectIDs; }
        public void BlockEffect(string effectId) { blockedEffectIDs.Add(effectId);}

        public void BlockEffects(IEnumerable<string> effectIds)
        {
            foreach (string id in effectIds)
            {
                BlockEffect(id);
            }
        }

        /// <summary>
        /// Removes one occurrence and reports whether one was found. An ability blocked twice stays
        /// blocked after a single unblock.
        /// </summary>
        public bool UnblockAbility(string abilityName) { return blockedAbilities.Remove(abilityName); }
        public void UnblockAllAbilities() { blockedAbilities.Clear(); }
        public void BlockAbility(string abilityName) { blockedAbilities.Add(abilityName);}
        public bool IsAbilityBlocked(string abilityName) { return blockedAbilities.Contains(abilityName); }
        public bool HasBlockedAbility() { return blockedAbilities.Count > 0; }
        public IEnumerable<string> GetBlockedAbilityNames() { return blockedAbilities; }
        
        /// <summary>
        /// Reaches the cache through MatchUtils; cardSource is its only caller here.
        /// </summary>
        private ICardCache GetCardCache()
        {
            return MatchUtils.GetCardCache();
        }

        /// <summary>
        /// True only when the last recorded change took the card from an out-of-play game position
        /// to an in-play one. The setters keep pending zones out of these game positions.
        /// </summary>
        public bool LastMovementMovedThisCardIntoPlay()
        {
	        return MatchUtils.IsOutOfPlay(previousGamePos) && !MatchUtils.IsOutOfPlay(currentGamePos) && previousGamePos != currentGamePos;
        }
	}
}
