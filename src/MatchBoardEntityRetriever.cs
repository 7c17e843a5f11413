/*
 * Reads a MatchBoard's zones and returns the entities at a given board position, in two views. The
 * in-play view covers only the board, stadium, players, benches and actives, and adds only in-play
 * attachments. The full view covers every zone and adds every attachment. Position lookups go
 * through the two switch methods to per-zone Retrieve methods, and the multi-position and
 * all-position methods loop over those switches. A missing zone or entity comes back as an empty
 * collection rather than null. Deck, discard, lost zone and pending lookups hand back the board's
 * own collection, so later board changes show through them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MatchLogic
{
	public class MatchBoardEntityRetriever
	{
		/// <summary>
		/// The board every lookup reads. It is set once in the constructor and never replaced, so
		/// each call reflects that board's current contents.
		/// </summary>
		public readonly MatchBoard _matchBoard;

		public MatchBoardEntityRetriever(MatchBoard matchBoard)
		{
			_matchBoard = matchBoard;
		}

		/// <summary>
		/// In-play view: only board, stadium, player, bench and active positions return anything.
		/// Deck, hand, discard and every other position fall to the default and give an empty
		/// array. Bench and active entries include only in-play attachments.
		/// </summary>
		public IReadOnlyCollection<MatchEntity> GetReferenceToInPlayEntitiesAtBoardPosition(BoardPos boardPosition)
		{
			switch (boardPosition)
			{
				case BoardPos.Board:
					// A single entity is wrapped in a one-element array, and a null entity becomes
					// an empty array, so callers can count and enumerate without null checks.
					var boardEntity = RetrieveBoardEntity();
					if (boardEntity != null)
					{
						return new[] { boardEntity };
					}
					return Array.Empty<MatchEntity>();
				// The stadium comes with all of its attachments in both views; no in-play filter
				// is applied to it.
				case BoardPos.BoardStadium:
					return RetrieveStadiumEntityAndAllAttachments();
				case BoardPos.Player1:
					var p1Entity = RetrievePlayer1Entity();
					if (p1Entity != null)
					{
						return new[] { p1Entity };
					}
					return Array.Empty<MatchEntity>();
				case BoardPos.Player2:
					var p2Entity = RetrievePlayer2Entity();
					if (p2Entity != null)
					{
						return new[] { p2Entity };
					}
					return Array.Empty<MatchEntity>();
				case BoardPos.Player1Bench:
					return RetrieveP1BenchInPlayEntities();
				case BoardPos.Player2Bench:
					return RetrieveP2BenchInPlayEntities();
				case BoardPos.Player1Active:
					return RetrieveP1ActiveEntityAndInPlayAttachments();
				case BoardPos.Player2Active:
					return RetrieveP2ActiveEntityAndInPlayAttachments();
				default:
					return Array.Empty<MatchEntity>();
			}
		}

		/// <summary>
		/// Full view: every listed zone is covered. Bench, hand, stadium and active entries include
		/// every attached tool, energy, Daldedor and stadium. Positions without a case give an
		/// empty array.
		/// </summary>
		public IReadOnlyCollection<MatchEntity> GetReferenceToEntitiesAtBoardPosition(BoardPos boardPosition)
		{
			switch (boardPosition)
			{
				case BoardPos.Board:
					var boardEntity = RetrieveBoardEntity();
					if (boardEntity != null)
					{
						return new[] { boardEntity };
					}
					return Array.Empty<MatchEntity>();
				case BoardPos.BoardStadium:
					return RetrieveStadiumEntityAndAllAttachments();
				case BoardPos.Player1:
					var p1Entity = RetrievePlayer1Entity();
					if (p1Entity != null)
					{
						return new[] { p1Entity };
					}
					return Array.Empty<MatchEntity>();
				case BoardPos.Player2:
					var p2Entity = RetrievePlayer2Entity();
					if (p2Entity != null)
					{
						return new[] { p2Entity };
					}
					return Array.Empty<MatchEntity>();
				case BoardPos.Player1VisiblePending:
					return RetrieveP1VisiblePendingEntities();
				case BoardPos.Player2VisiblePending:
					return RetrieveP2VisiblePendingEntities();
				case BoardPos.Player1Deck:
					return RetrieveP1DeckEntities();
				case BoardPos.Player2Deck:
					return RetrieveP2DeckEntities();
				case BoardPos.Player1Discard:
					return RetrieveP1DiscardEntities();
				case BoardPos.Player2Discard:
					return RetrieveP2DiscardEntities();
				case BoardPos.Player1Hand:
					return RetrieveP1HandEntitiesAndAttachments();
				case BoardPos.Player2Hand:
					return RetrieveP2HandEntitiesAndAttachments();
				case BoardPos.Player1Bench:
					return RetrieveP1BenchEntitiesAndAttachments();
				case BoardPos.Player2Bench:
					return RetrieveP2BenchEntitiesAndAttachments();
				case BoardPos.Player1Active:
					return RetrieveP1ActiveEntityAndAllAttachments();
				case BoardPos.Player2Active:
					return RetrieveP2ActiveEntityAndAllAttachments();
				case BoardPos.Player1LostZone:
					return RetrieveP1LostZoneEntities();
				case BoardPos.Player2LostZone:
					return RetrieveP2LostZoneEntities();
				case BoardPos.Player1Prize:
					return RetrieveP1PrizeEntities();
				case BoardPos.Player2Prize:
					return RetrieveP2PrizeEntities();
				case BoardPos.Player1HiddenPending:
					return RetrieveP1HiddenPendingEntities();
				case BoardPos.Player2HiddenPending:
					return RetrieveP2HiddenPendingEntities();
				default:
					return Array.Empty<MatchEntity>();
			}
		}

		/// <summary>
		/// Maps each requested position to its full-view entities and leaves out positions whose
		/// collection is empty. A repeated position overwrites the same key with the same lookup.
		/// Example: asking for Player1Deck and Player1Hand with an empty hand gives a one-key
		/// dictionary holding the deck.
		/// </summary>
		public ReadOnlyDictionary<BoardPos, IReadOnlyCollection<MatchEntity>> GetReferenceToAllEntitiesAtPositionsGroupedByPosition(params BoardPos[] boardPositions)
		{
			var entitiesByPosition = new Dictionary<BoardPos, IReadOnlyCollection<MatchEntity>>();

			foreach (var position in boardPositions)
			{
				var entities = GetReferenceToEntitiesAtBoardPosition(position);
				if (entities != null && entities.Count > 0)
				{
					entitiesByPosition[position] = entities;
				}
			}

			return new ReadOnlyDictionary<BoardPos, IReadOnlyCollection<MatchEntity>>(entitiesByPosition);
		}

		/// <summary>
		/// Concatenates the in-play entities of each position in argument order. Unlike the grouped
		/// form, repeats are not merged: passing Player1Bench twice lists every bench card and its
		/// attachments twice.
		/// </summary>
		public IReadOnlyCollection<MatchEntity> GetReferenceToAllInPlayEntitiesAtPositions(params BoardPos[] boardPositions)
		{
			var entities = new List<MatchEntity>();

			foreach (var position in boardPositions)
			{
				var entitiesAtPosition = GetReferenceToInPlayEntitiesAtBoardPosition(position);
				if (entitiesAtPosition != null && entitiesAtPosition.Count > 0)
				{
					entities.AddRange(entitiesAtPosition);
				}
			}

			return entities;
		}

		/// <summary>
		/// Same concatenation over the full view; GetReferenceToAllEntities passes every BoardPos
		/// value here.
		/// </summary>
		public IReadOnlyCollection<MatchEntity> GetReferenceToAllEntitiesAtPositions(params BoardPos[] boardPositions)
		{
			var entities = new List<MatchEntity>();

			foreach (var position in boardPositions)
			{
				var entitiesAtPosition = GetReferenceToEntitiesAtBoardPosition(position);
				if (entitiesAtPosition != null && entitiesAtPosition.Count > 0)
				{
					entities.AddRange(entitiesAtPosition);
				}
			}

			return entities;
		}

		public IReadOnlyCollection<MatchEntity> GetReferenceToAllEntities()
		{
			// Enum.GetValues lists every BoardPos member. A member with no case in the full-view
			// switch contributes nothing.
			var allPositions = (BoardPos[])Enum.GetValues(typeof(BoardPos));
			return GetReferenceToAllEntitiesAtPositions(allPositions);
		}

		public ReadOnlyDictionary<BoardPos, IReadOnlyCollection<MatchEntity>> GetReferenceToAllEntitiesGroupedByPosition()
		{
			var allPositions = (BoardPos[])Enum.GetValues(typeof(BoardPos));
			// Grouped form of the same scan; only positions holding at least one entity appear as
			// keys.
			return GetReferenceToAllEntitiesAtPositionsGroupedByPosition(allPositions);
		}

		public IReadOnlyCollection<CardEntity> RetrieveP2PrizeEntities()
		{
			// Prize slots may hold null, so the non-null cards are copied into a new list.
			// Example: slots A, null, B give the two-card list A, B.
			if (_matchBoard.p2Prize == null)
			{
				return Array.Empty<CardEntity>();
			}

			var p2Prize = new List<CardEntity>();
			foreach (var entity in _matchBoard.p2Prize)
			{
				if (entity != null)
				{
					p2Prize.Add(entity);
				}
			}
			return p2Prize;
		}

		public IReadOnlyCollection<CardEntity> RetrieveP1PrizeEntities()
		{
			if (_matchBoard.p1Prize == null)
			{
				return Array.Empty<CardEntity>();
			}

			var p1Prize = new List<CardEntity>();
			foreach (var entity in _matchBoard.p1Prize)
			{
				if (entity != null)
				{
					p1Prize.Add(entity);
				}
			}
			return p1Prize;
		}

		/// <summary>
		/// Lost zone, discard, deck and pending lookups share this shape. A null zone gives an
		/// empty array; otherwise the board's collection itself is returned, unfiltered and
		/// uncopied, so null entries are not dropped as they are for prizes.
		/// </summary>
		public IReadOnlyCollection<CardEntity> RetrieveP2LostZoneEntities()
		{
			if (_matchBoard.p2LostZone == null)
			{
				return Array.Empty<CardEntity>();
			}

			return _matchBoard.p2LostZone;
		}

		public IReadOnlyCollection<CardEntity> RetrieveP1LostZoneEntities()
		{
			if (_matchBoard.p1LostZone == null)
			{
				return Array.Empty<CardEntity>();
			}

			return _matchBoard.p1LostZone;
		}

		public IReadOnlyCollection<CardEntity> RetrieveP2DiscardEntities()
		{
			if (_matchBoard.p2Discard == null)
			{
				return Array.Empty<CardEntity>();
			}

			return _matchBoard.p2Discard;
		}

		public IReadOnlyCollection<CardEntity> RetrieveP1DiscardEntities()
		{
			if (_matchBoard.p1Discard == null)
			{
				return Array.Empty<CardEntity>();
			}

			return _matchBoard.p1Discard;
		}

		/// <summary>
		/// Deck follows the same pass-through rule as discard and lost zone.
		/// </summary>
		public IReadOnlyCollection<CardEntity> RetrieveP2DeckEntities()
		{
			if (_matchBoard.p2Deck == null)
			{
				return Array.Empty<CardEntity>();
			}

			return _matchBoard.p2Deck;
		}

		public IReadOnlyCollection<CardEntity> RetrieveP1DeckEntities()
		{
			if (_matchBoard.p1Deck == null)
			{
				return Array.Empty<CardEntity>();
			}

			return _matchBoard.p1Deck;
		}

		/// <summary>
		/// Each hand card is followed directly by all of its attachments, in the order tools,
		/// energy, Daldedor, stadiums, and then the next card comes. Example: a hand of X holding
		/// energy E, then Y, gives X, E, Y.
		/// </summary>
		public IReadOnlyCollection<CardEntity> RetrieveP2HandEntitiesAndAttachments()
		{
			if (_matchBoard.p2Hand == null)
			{
				return Array.Empty<CardEntity>();
			}

			var entities = new List<CardEntity>();
			foreach (var card in _matchBoard.p2Hand)
			{
				entities.Add(card);
				AddAllAttachmentsOnCardToList(card, entities);
			}
			return entities;
		}

		public IReadOnlyCollection<CardEntity> RetrieveP1HandEntitiesAndAttachments()
		{
			if (_matchBoard.p1Hand == null)
			{
				return Array.Empty<CardEntity>();
			}

			var entities = new List<CardEntity>();
			foreach (var card in _matchBoard.p1Hand)
			{
				entities.Add(card);
				AddAllAttachmentsOnCardToList(card, entities);
			}
			return entities;
		}

		/// <summary>
		/// In-play bench view: each bench card is followed only by the attachments
		/// AddInPlayAttachmentsOnCardToList accepts.
		/// </summary>
		public IReadOnlyCollection<CardEntity> RetrieveP2BenchInPlayEntities()
		{
			if (_matchBoard.p2Bench == null)
			{
				return Array.Empty<CardEntity>();
			}

			var entities = new List<CardEntity>();
			foreach (var card in _matchBoard.p2Bench)
			{
				entities.Add(card);
				AddInPlayAttachmentsOnCardToList(card, entities);
			}
			return entities;
		}

		/// <summary>
		/// Full bench view: each bench card is followed by every attachment, unfiltered.
		/// </summary>
		public IReadOnlyCollection<CardEntity> RetrieveP2BenchEntitiesAndAttachments()
		{
			if (_matchBoard.p2Bench == null)
			{
				return Array.Empty<CardEntity>();
			}

			var entities = new List<CardEntity>();
			foreach (var card in _matchBoard.p2Bench)
			{
				entities.Add(card);
				AddAllAttachmentsOnCardToList(card, entities);
			}
			return entities;
		}

		public IReadOnlyCollection<CardEntity> RetrieveP1BenchInPlayEntities()
		{
			if (_matchBoard.p1Bench == null)
			{
				return Array.Empty<CardEntity>();
			}

			var entities = new List<CardEntity>();
			foreach (var card in _matchBoard.p1Bench)
			{
				entities.Add(card);
				AddInPlayAttachmentsOnCardToList(card, entities);
			}
			return entities;
		}

		public IReadOnlyCollection<CardEntity> RetrieveP1BenchEntitiesAndAttachments()
		{
			if (_matchBoard.p1Bench == null)
			{
				return Array.Empty<CardEntity>();
			}

			var entities = new List<CardEntity>();
			foreach (var card in _matchBoard.p1Bench)
			{
				entities.Add(card);
				AddAllAttachmentsOnCardToList(card, entities);
			}
			return entities;
		}

		/// <summary>
		/// An empty active slot gives an empty array. Otherwise the active card comes first, then
		/// all of its attachments.
		/// </summary>
		public IReadOnlyCollection<CardEntity> RetrieveP2ActiveEntityAndAllAttachments()
		{
			var activeCard = RetrieveP2ActiveEntity();
			if (activeCard == null)
			{
				return Array.Empty<CardEntity>();
			}

			var entities = new List<CardEntity> { activeCard };
			AddAllAttachmentsOnCardToList(activeCard, entities);

			return entities;
		}

		/// <summary>
		/// Same as the full active view, but attachments pass through the in-play filter.
		/// </summary>
		public IReadOnlyCollection<CardEntity> RetrieveP2ActiveEntityAndInPlayAttachments()
		{
			var activeCard = RetrieveP2ActiveEntity();
			if (activeCard == null)
			{
				return Array.Empty<CardEntity>();
			}

			var entities = new List<CardEntity> { activeCard };
			AddInPlayAttachmentsOnCardToList(activeCard, entities);

			return entities;
		}

		/// <summary>
		/// Returns the slot as is, so null means no active card; the wrapping methods check for
		/// that.
		/// </summary>
		public CardEntity RetrieveP2ActiveEntity()
		{
			return _matchBoard.p2Active;
		}

		public CardEntity RetrieveP1ActiveEntity()
		{
			return _matchBoard.p1Active;
		}

		/// <summary>
		/// A null stadium slot gives an empty array; otherwise the stadium card is followed by all
		/// of its attachments.
		/// </summary>
		public IReadOnlyCollection<CardEntity> RetrieveStadiumEntityAndAllAttachments()
		{
			var stadiumCard = RetrieveStadiumEntity();
			if (stadiumCard == null)
			{
				return Array.Empty<CardEntity>();
			}

			var entities = new List<CardEntity> { stadiumCard };
			AddAllAttachmentsOnCardToList(stadiumCard, entities);

			return entities;
		}

		public IReadOnlyCollection<CardEntity> RetrieveP1ActiveEntityAndAllAttachments()
		{
			var activeCard = RetrieveP1ActiveEntity();
			if (activeCard == null)
			{
				return Array.Empty<CardEntity>();
			}

			var entities = new List<CardEntity> { activeCard };
			AddAllAttachmentsOnCardToList(activeCard, entities);

			return entities;
		}

		public IReadOnlyCollection<CardEntity> RetrieveP1ActiveEntityAndInPlayAttachments()
		{
			var activeCard = RetrieveP1ActiveEntity();
			if (activeCard == null)
			{
				return Array.Empty<CardEntity>();
			}

			var entities = new List<CardEntity> { activeCard };
			AddInPlayAttachmentsOnCardToList(activeCard, entities);

			return entities;
		}

		/// <summary>
		/// Tools and energy always count as in play. Attached Daldedor count only when this card is
		/// a main fragment card and the attached card is flagged as a fragment. Attached stadiums
		/// never count.
		/// </summary>
		private void AddInPlayAttachmentsOnCardToList(CardEntity cardEntity, List<CardEntity> listToAddTo)
		{
			// Order is tools, then energy, then qualifying Daldedor. Attachments of attached cards
			// are not walked.
			listToAddTo.AddRange(cardEntity.attachedTools);
			listToAddTo.AddRange(cardEntity.attachedEnergy);
			if (cardEntity.mainFragmentCard)
			{
				foreach (var fragmentCheck in cardEntity.attachedDaldedor)
				{
					if (fragmentCheck.attachedFragmentCard)
					{
						listToAddTo.Add(fragmentCheck);
					}
				}
			}
		}

		/// <summary>
		/// Adds tools, energy, Daldedor and stadiums without any filter, one level deep only.
		/// </summary>
		private void AddAllAttachmentsOnCardToList(CardEntity cardEntity, List<CardEntity> listToAddTo)
		{
			listToAddTo.AddRange(cardEntity.attachedTools);
			listToAddTo.AddRange(cardEntity.attachedEnergy);
			listToAddTo.AddRange(cardEntity.attachedDaldedor);
			listToAddTo.AddRange(cardEntity.attachedStadiums);
		}

		/// <summary>
		/// Hidden and visible pending zones are reachable only through the full view, not the
		/// in-play view.
		/// </summary>
		public IReadOnlyCollection<CardEntity> RetrieveP2HiddenPendingEntities()
		{
			if (_matchBoard.p2HiddenPending == null)
			{
				return Array.Empty<CardEntity>();
			}

			return _matchBoard.p2HiddenPending;
		}

		public IReadOnlyCollection<CardEntity> RetrieveP1HiddenPendingEntities()
		{
			if (_matchBoard.p1HiddenPending == null)
			{
				return Array.Empty<CardEntity>();
			}

			return _matchBoard.p1HiddenPending;
		}

		public IReadOnlyCollection<CardEntity> RetrieveP2VisiblePendingEntities()
		{
			if (_matchBoard.p2VisiblePending == null)
			{
				return Array.Empty<CardEntity>();
			}

			return _matchBoard.p2VisiblePending;
		}

		public IReadOnlyCollection<CardEntity> RetrieveP1VisiblePendingEntities()
		{
			if (_matchBoard.p1VisiblePending == null)
			{
				return Array.Empty<CardEntity>();
			}

			return _matchBoard.p1VisiblePending;
		}

		public CardEntity RetrieveStadiumEntity()
		{
			return _matchBoard.stadium;
		}

		/// <summary>
		/// Lazily yields player 1 and then player 2, each read when enumerated. No null check is
		/// made here, so a missing player is yielded as null, unlike the position lookups.
		/// </summary>
		public IEnumerable<PlayerEntity> RetrievePlayerEntities()
		{
			yield return RetrievePlayer1Entity();
			yield return RetrievePlayer2Entity();
		}

		public PlayerEntity RetrievePlayer2Entity()
		{
			return _matchBoard.player2;
		}

		public PlayerEntity RetrievePlayer1Entity()
		{
			return _matchBoard.player1;
		}

		/// <summary>
		/// Returns the board slot directly; GetReferenceTo methods turn a null here into an empty
		/// array.
		/// </summary>
		public BoardEntity RetrieveBoardEntity()
		{
			return _matchBoard.boardEntity;
		}
	}
}
