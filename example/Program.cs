// The host's part of a match, standing in for the game server that loads MatchLogic: it loads the
// shipped data into the library's caches, starts a match between two decks of the card set and
// then reads one JSON message a line from standard input, as the players' clients would send them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MatchLogic.source.MatchLogic.MatchData;
using MatchLogic.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MatchLogic.Example
{
    /// <summary>
    /// Static entry points that the console loop below uses and that the tests' Match helper also
    /// calls, so a change to what they return reaches both.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Resolved from the running assembly's base directory, so CardData.json and GameData.json
        /// must sit in a Data folder beside the build output.
        /// </summary>
        public static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "Data");

        /// <summary>
        /// Each deck holds 30 cards: 8+3+3+10+2+2+1+1 for either list. The IDs stay grouped in the
        /// order written, because Deck does no shuffling.
        /// </summary>
        public static readonly string[] FireDeck = Deck(("ML-001", 8), ("ML-002", 3), ("ML-006", 3), ("ML-E01", 10), ("ML-T01", 2), ("ML-T02", 2), ("ML-T03", 1), ("ML-T04", 1));
        public static readonly string[] GrassDeck = Deck(("ML-003", 8), ("ML-004", 3), ("ML-005", 3), ("ML-E02", 10), ("ML-T01", 2), ("ML-T02", 2), ("ML-T03", 1), ("ML-T04", 1));

        /// <summary>
        /// Expands each pair into that many copies of its ID, so ("ML-001", 8) yields eight
        /// entries. A count of 0 adds nothing, and a negative count makes Enumerable.Repeat throw.
        /// </summary>
        private static string[] Deck(params (string cardID, int count)[] cards) =>
            cards.SelectMany(c => Enumerable.Repeat(c.cardID, c.count)).ToArray();

        /// <summary>
        /// Card data goes into the card cache through the adapter registered as ICardCache, game
        /// data into GameDataCache.
        /// </summary>
        public static void LoadData(string folder)
        {
            // Both files go through the library's DeserializeResolver.settings. A missing file or
            // bad JSON throws here, and nothing later in the method runs. The tests call LoadData
            // again in finally blocks to put the shipped data back after altering the caches.
            var cardData = JsonConvert.DeserializeObject<CardData>(File.ReadAllText(Path.Combine(folder, "CardData.json")), DeserializeResolver.settings);
            var cardCache = new CardCacheAdapter();
            // A new adapter is made on each call, and it is registered before it is filled.
            ServiceLocator.Instance.RegisterService<ICardCache>(cardCache);
            cardCache.Initialize(cardData.GetCardDictionary(), cardData.GetEvolutionDictionary());
            CardCache.buildDate = cardData.CardDataReleaseDate;

            var gameData = JsonConvert.DeserializeObject<GameData>(File.ReadAllText(Path.Combine(folder, "GameData.json")), DeserializeResolver.settings);
            GameDataCache.SetRules(gameData.GetRules());
            GameDataCache.SetActions(gameData.GetActions());
        }

        /// <summary>
        /// Starts a match between the fixed accounts p1 and p2, using the two decks and the current
        /// UTC time as the version, then queues and handles it. The operation is returned whatever
        /// its status, so callers must check for Error. After a normal start it stops at
        /// WaitingForInput for the setup choices. The tests pass a FixedSeedGenerator to get
        /// repeatable deals.
        /// </summary>
        public static MatchOperation StartMatch(string matchID, bool debug = false, IRandomSeedGenerator seeds = null)
        {
            var operation = new MatchOperation(matchID, GameMode.Standard, GameplayType.Casual,
                "p1", "Ann", FireDeck, 1200, true, true, false,
                "p2", "Bo", GrassDeck, 1200, true, true, false,
                new DateBasedVersion(DateTime.UtcNow), debug: debug, randomSeedGenerator: seeds);
            // Each step runs only if the earlier ones left no Error, so a failed construction is
            // never queued and a failed queue is never handled.
            if (operation.status != OperationStatus.Error) operation.QueuePlayerOperation();
            if (operation.status != OperationStatus.Error) operation.Handle();
            return operation;
        }

        /// <summary>
        /// The next move: a new operation on a copy of the previous board. An operation that ends
        /// in Error is refused and the previous one stays the state of the match.
        /// </summary>
        public static MatchOperation Play(MatchOperation previous, PlayerOperation move, IRandomSeedGenerator seeds = null)
        {
            // The previous operation is not altered, which is why returning it on Error drops a
            // refused move. Callers spot a refusal by reference equality with what they passed in.
            // Exceptions thrown while building or handling are not caught here.
            var next = new MatchOperation(move, previous, randomSeedGenerator: seeds);
            if (next.status != OperationStatus.Error) next.QueuePlayerOperation();
            if (next.status != OperationStatus.Error) next.Handle();
            return next.status == OperationStatus.Error ? previous : next;
        }

        /// <summary>
        /// An answer to the pending selection; refused (false) when it breaks the selection's limits.
        /// </summary>
        public static bool Answer(MatchOperation operation, PlayerSelection answer)
        {
            // Validation comes first, so a rejected answer changes nothing and the operation stays
            // WaitingForInput. Unlike Play, an accepted answer updates this same operation in
            // place, and Handle then carries on, possibly stopping at the next selection.
            if (!answer.ValidateSelection()) return false;
            operation.UpdateSelectionAndMarkComplete(answer);
            operation.Handle();
            return true;
        }

        public static string Describe(MatchOperation operation)
        {
            var board = operation.workingBoard;
            var text = new StringBuilder();
            text.AppendLine($"status: {operation.status}  turn: {board.boardEntity.GetMetaData<int>(MetaDataKey.TotalTurnCount)}  current player: {board.boardEntity.GetMetaData<int>(MetaDataKey.GameCurrentPlayer)}  game over: {board.isGameOver}");
            text.AppendLine($"stadium: {Card(board.stadium)}");
            // One tuple per player lets a single loop format player 1 and then player 2 from the
            // matching p1 and p2 lists.
            foreach (var (player, hand, active, bench, prizes, deck, discard) in new[]
                     {
                         (board.player1, board.p1Hand, board.p1Active, board.p1Bench, board.p1Prize, board.p1Deck, board.p1Discard),
                         (board.player2, board.p2Hand, board.p2Active, board.p2Bench, board.p2Prize, board.p2Deck, board.p2Discard)
                     })
            {
                text.AppendLine($"{(player.isPlayer1 ? "player 1" : "player 2")} {player.entityID}  deck {deck.Count}  prizes {prizes.Count(p => p != null)}  discard {discard.Count}  wins {player.GetMetaData<int>(MetaDataKey.PlayerWinConditions)}");
                text.AppendLine($"  active: {Card(active)}");
                foreach (var card in bench) text.AppendLine($"  bench:  {Card(card)}");
                foreach (var card in hand) text.AppendLine($"  hand:   {Card(card)}");
            }
            return text.ToString();

            // An empty slot prints as none. Damage is shown as counters times 10, so 3 counters
            // print as damage 30, followed by each attached energy and then each tool in brackets.
            string Card(CardEntity card) => card == null ? "none" :
                $"{card.entityID} {card.cardName} damage {card.damageCounters * 10}" +
                string.Concat(card.attachedEnergy.Concat(card.attachedTools).Select(a => $" [{a.entityID} {a.cardName}]"));
        }

        public static void Main()
        {
            LoadData(DataFolder);
            var operation = StartMatch(Guid.NewGuid().ToString());
            // A one-element array shared with Report that holds how many of the current
            // operation's actionModifications have already been passed on. An answer keeps the
            // same operation, so the count carries forward. An accepted move resets it to 0 for
            // the new operation.
            int[] sent = { 0 };
            Report(operation, sent);
            string line;
            // The loop stops at game over or at end of input, and a blank line is skipped without
            // a report.
            while (!operation.workingBoard.isGameOver && (line = Console.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                try
                {
                    // A line with an operationType is a move even while a choice is pending (a
                    // concede, a timeout); the rules decide whether it is taken.
                    if (JObject.Parse(line).ContainsKey("operationType"))
                    {
                        // Any JsonException from the parse above or from this deserialization is
                        // caught by the outer handler and reported as a refusal.
                        var move = JsonConvert.DeserializeObject<PlayerOperation>(line, DeserializeResolver.settings);
                        try
                        {
                            var next = Play(operation, move);
                            if (next == operation) Console.WriteLine("refused: the move is against the rules");
                            else { operation = next; sent[0] = 0; }
                        }
                        catch (Exception e)
                        {
                            // Play works on a copy, so the previous operation stays the state of the match.
                            Console.WriteLine($"refused: the move threw {e.GetType().Name}: {e.Message}");
                        }
                    }
                    else if (operation.status == OperationStatus.WaitingForInput &&
                             JsonConvert.DeserializeObject<PlayerSelection>(line, DeserializeResolver.settings) is { variableSelection: not null } answer)
                    {
                        // Reaching here needs a pending selection and a line carrying a
                        // variableSelection. Answer may still refuse it, and then the selection
                        // stays pending.
                        if (!Answer(operation, answer)) Console.WriteLine("refused: the answer breaks the selection's limits");
                    }
                    else Console.WriteLine("refused: neither a move nor an answer to the pending selection");
                }
                catch (JsonException e)
                {
                    Console.WriteLine($"refused: {e.Message}");
                }
                Report(operation, sent);
            }
        }

        /// <summary>
        /// Prints the board, then one serialized MatchOperationResult per player from the same
        /// factory, each given the sent count and whether input is awaited. It ends with either the
        /// pending selection or a sample End move.
        /// </summary>
        private static void Report(MatchOperation operation, int[] sent)
        {
            Console.WriteLine(Describe(operation));
            var provider = new MatchOperationResultEntityProviderFactory(true);
            foreach (bool isPlayer1 in new[] { true, false })
            {
                var result = new MatchOperationResult(operation, sent[0], isPlayer1, operation.status == OperationStatus.WaitingForInput, provider.CreateMatchOperationResultEntityProvider());
                Console.WriteLine($"result for player {(isPlayer1 ? 1 : 2)}: {JsonConvert.SerializeObject(result, SerializeResolver.settings)}");
            }
            // Updated only after both players' results are built, so both were given the same
            // count.
            sent[0] = operation.actionModifications.Count;
            if (operation.status == OperationStatus.WaitingForInput)
            {
                // The info wraps a copy of the selection. The answer template is the selection
                // itself, serialized for a client to fill in and send back as one line.
                var selection = operation.GetPreviousSelection();
                Console.WriteLine($"selection for player {(selection.ForPlayer1() ? 1 : 2)}: {JsonConvert.SerializeObject(new PlayerSelectionInfo(selection.CopySelection(), operation), SerializeResolver.settings)}");
                Console.WriteLine($"answer with: {JsonConvert.SerializeObject(selection, SerializeResolver.settings)}");
            }
            else
            {
                // A client must replace the placeholder with the player's entity ID before sending
                // the line.
                Console.WriteLine("move with: {\"operationType\":\"End\",\"originEntityID\":\"<player entity>\",\"accountID\":\"p1\"}");
            }
        }
    }
}
