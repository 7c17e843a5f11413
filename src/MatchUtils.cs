using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MatchLogic
{
    public static class MatchUtils
    {
        public static readonly string RainbowEnergyString = "G|R|W|L|P|F|D|M|Y|C";
        public const char LEFT_BRACKET = '{';
        public const char RIGHT_BRACKET = '}';
        public const int EnergyStringValueWithBracers = 3;
        public const char MULTI_ENERGY_SEPARATOR = '|';
        private const int DAMAGE_COUNTER_CONVERSION_AMOUNT = 10; // In future releases of the game, a conversion rate differing from PTCG's regular conversion rate may exist, which is why we're declaring it here like this

        public const int MAX_MATCH_TIME = 1200;
        public const int DEBUG_MAX_MATCH_TIME = 5940;
        
        // Used when joining multiple values together in a string, eg "1;2;3;4
        // This is the safest character to use for this, because semi-colons do not exist in our card or energy descriptions
        public const char LIST_SEPARATOR_CHARACTER = ';';

        public const string YES_LOCID = "option1_yes";
        public const string PRIVATE_EID = "PRIVATE";

        public const string REMOVED_OPTION = "REMOVED_OPTION";
        
        public static bool IsOutOfPlay(BoardPos currentPos)
        {
            // Any zone that is not active or bench counts as out of play, including pending zones
            // and hand.
            return (currentPos == BoardPos.Player1Deck || currentPos == BoardPos.Player2Deck) ||
                (currentPos == BoardPos.Player1Prize || currentPos == BoardPos.Player2Prize) ||
                (currentPos == BoardPos.Player1Discard || currentPos == BoardPos.Player2Discard) ||
                (currentPos == BoardPos.Player1LostZone || currentPos == BoardPos.Player2LostZone) ||
                (currentPos == BoardPos.Player1Hand || currentPos == BoardPos.Player2Hand) ||
                (currentPos == BoardPos.Player1VisiblePending || currentPos == BoardPos.Player2VisiblePending) ||
                (currentPos == BoardPos.Player1HiddenPending || currentPos == BoardPos.Player2HiddenPending);
        }

        public static bool IsInPlayPos(EntityPosition entityPosition)
        {
            return entityPosition == EntityPosition.Bench || entityPosition == EntityPosition.Active || entityPosition == EntityPosition.Stadium;
        }

        public static bool IsOutOfPlayPos(EntityPosition entityPosition)
        {
            // Stadium counts as in play, and every other position, including NONE, counts as out
            // of play.
            return !IsInPlay(entityPosition);
        }

        public static bool IsInPlay(this EntityPosition entityPosition)
        {
            return IsInPlayPos(entityPosition);
        }

        public static bool IsOutOfPlay(this EntityPosition entityPosition)
        {
            return IsOutOfPlayPos(entityPosition);
        }

        // Checks to see if a position is private, and cards in it cannot be seen by any players
        public static bool IsPosPrivate(BoardPos thisPos)
        {
            return IsHand(thisPos) || IsPrize(thisPos) || IsDeck(thisPos) || IsHiddenPending(thisPos);
        }

        // Checks to see if a position is private for a specific player
        // eg p1 can see their own hand, even if it is not visible to p2
        public static bool IsPosPrivateToPlayer(BoardPos thisPos, bool isPlayer1)
        {
            // Both hands are private in IsPosPrivate, but here a player's own hand is visible to
            // that player.
            return IsOpponentsHand(thisPos, isPlayer1) || IsPrize(thisPos) || IsDeck(thisPos) || IsHiddenPending(thisPos);
        }

        // Checks to see if a position is a hand or prize position
        public static bool IsHandOrPrize(BoardPos thisPos)
        {
            return IsHand(thisPos) || IsPrize(thisPos);
        }
        
        // Checks to see if a board pos is a valid deck or prize position
        public static bool IsPrizeOrDeck(BoardPos thisPos)
        {
            return IsDeck(thisPos) || IsPrize(thisPos);
        }

        // Returns if the position is any of the deck positions
        public static bool IsDeck(BoardPos thisPos)
        {
            return (thisPos == BoardPos.Player1Deck || thisPos == BoardPos.Player2Deck);
        }

        // Returns if the position is any of the discard positions
        public static bool IsDiscard(BoardPos thisPos)
        {
            return (thisPos == BoardPos.Player1Discard || thisPos == BoardPos.Player2Discard);
        }

        // Checks to see if a position is a hand position
        // Basically any hand
        public static bool IsHand(BoardPos thisPos)
        {
            return (thisPos == BoardPos.Player1Hand || thisPos == BoardPos.Player2Hand);
        }

        // Checks to see if a position is the opponents hand
        // The opposite of IsPlayersHand
        public static bool IsOpponentsHand(BoardPos thisPos, bool isPlayer1)
        {
            return isPlayer1 ? (thisPos == BoardPos.Player2Hand) : (thisPos == BoardPos.Player1Hand);
        }

        // Checks to see if a position is your hand
        // The opposite of IsOpponentsHand
        public static bool IsPlayersHand(BoardPos thisPos, bool isPlayer1)
        {
            return isPlayer1 ? (thisPos == BoardPos.Player1Hand) : (thisPos == BoardPos.Player2Hand);
        }

        // Checks to see if the boardPos is a prize position
        // Basically any prize
        public static bool IsPrize(this BoardPos thisPos)
        {
            return (thisPos == BoardPos.Player1Prize || thisPos == BoardPos.Player2Prize);
        }

        // Returns whether the given boardPos is a place where no card information should be shared
        public static bool IsMoveRestrictedToDeckOrPrize(BoardPos prevPos, BoardPos currentPos)
        {
            // True only when both ends of the move are deck or prize zones. Either player's zones
            // count for each end.
            return (IsPrizeOrDeck(prevPos) && IsPrizeOrDeck(currentPos));
        }

        // Returns if the position is any of the pending positions
        public static bool IsHiddenPending(BoardPos thisPos)
        {
            return (thisPos == BoardPos.Player1HiddenPending || thisPos == BoardPos.Player2HiddenPending);
        }

        public static bool IsVisiblePending(BoardPos thisPos)
        {
            return (thisPos == BoardPos.Player1VisiblePending || thisPos == BoardPos.Player2VisiblePending);
        }

        // Determines if an entity is moving from a private position to a private position, or the prize position for the opponent
        public static bool IsMovePrivate(BoardPos prevPos, BoardPos currentPos)
        {
            // A move from one's own prize to one's own visible pending zone is also handled as
            // private.
            return IsPosPrivate(prevPos) && IsPosPrivate(currentPos)
                || prevPos == BoardPos.Player1Prize && currentPos == BoardPos.Player1VisiblePending
                || prevPos == BoardPos.Player2Prize && currentPos == BoardPos.Player2VisiblePending;
        }

        // Determines if an entity is moving from a private position to a private position, or the prize position for the opponent
        public static bool IsMovePrivateToPlayer(BoardPos prevPos, BoardPos currentPos, bool isPlayer1)
        {
            return IsPosPrivateToPlayer(prevPos, isPlayer1) && IsPosPrivateToPlayer(currentPos, isPlayer1)
                || prevPos == BoardPos.Player1Prize && currentPos == BoardPos.Player1VisiblePending
                || prevPos == BoardPos.Player2Prize && currentPos == BoardPos.Player2VisiblePending;
        }

        // Returns if the position is any of the pending positions
        public static bool IsNotCard(BoardPos thisPos)
        {
            // These positions stand for players or the board itself, not cards.
            return thisPos == BoardPos.Board || thisPos == BoardPos.Player1 || thisPos == BoardPos.Player2 || thisPos == BoardPos.NONE;
        }

        // Checks if the Pos is part of Player1
        public static bool IsPlayer1Pos(BoardPos thisPos)
        {
            return thisPos == BoardPos.Player1Active || thisPos == BoardPos.Player1Bench || thisPos == BoardPos.Player1Deck || 
                   thisPos == BoardPos.Player1Discard || thisPos == BoardPos.Player1HiddenPending || thisPos == BoardPos.Player1VisiblePending || 
                   thisPos == BoardPos.Player1Hand || thisPos == BoardPos.Player1Prize || thisPos == BoardPos.Player1LostZone;
        }

        /// <summary>
        /// Converts an <see cref="EntityPosition"/> to a <see cref="BoardPos"/>
        /// </summary>
        /// <param name="entityPos">The position of an entity.</param>
        /// <param name="isPlayer1"><c>true</c> if entity is Player 1; otherwise, <c>false</c> for Player 2.</param>
        /// <returns>The equivalent <see cref="BoardPos"/> representation.</returns>
        public static BoardPos GetBoardPosFromEntityPos(EntityPosition entityPos, bool isPlayer1)
        {
            BoardPos boardPos;
            
            switch (entityPos)
            {
                case EntityPosition.Deck:
                    boardPos = isPlayer1 ? BoardPos.Player1Deck : BoardPos.Player2Deck;
                    break;
                
                case EntityPosition.Hand:
                    boardPos = isPlayer1 ? BoardPos.Player1Hand : BoardPos.Player2Hand;
                    break;
                
                case EntityPosition.Discard:
                    boardPos = isPlayer1 ? BoardPos.Player1Discard : BoardPos.Player2Discard;
                    break;
                
                case EntityPosition.LostZone:
                    boardPos = isPlayer1 ? BoardPos.Player1LostZone : BoardPos.Player2LostZone;
                    break;
                
                case EntityPosition.Prize:
                    boardPos = isPlayer1 ? BoardPos.Player1Prize : BoardPos.Player2Prize;
                    break;
                
                case EntityPosition.Active:
                    boardPos = isPlayer1 ? BoardPos.Player1Active : BoardPos.Player2Active;
                    break;
                
                case EntityPosition.Bench:
                    boardPos = isPlayer1 ? BoardPos.Player1Bench : BoardPos.Player2Bench;
                    break;
                
                case EntityPosition.VisiblePending:
                    boardPos = isPlayer1 ? BoardPos.Player1VisiblePending : BoardPos.Player2VisiblePending;
                    break;
                
                case EntityPosition.HiddenPending:
                    boardPos = isPlayer1 ? BoardPos.Player1HiddenPending : BoardPos.Player2HiddenPending;
                    break;
                
                case EntityPosition.DeckBottom:
                    // At one time all cards moving to the bottom of the deck had an entity position of DeckBottom
                    // We extended this position to have an entity position of DeckBottom if the deck was empty
                    // We extended that and created a new boardPos of DeckEmptyBottom, but only applied that when the deck was empty.
                    // As such, the boardPos for a card moving to the bottom of a deck should be Deck
                    boardPos = isPlayer1 ? BoardPos.Player1Deck : BoardPos.Player2Deck;
                    break;
                
                case EntityPosition.Stadium:
                    boardPos = BoardPos.BoardStadium;
                    break;
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(entityPos), "Unhandled EntityPosition: " + entityPos);
            }

            return boardPos;
        }

        /// <summary>
        /// Extension method version of <see cref="GetBoardPosFromEntityPos"/>.
        /// </summary>
        /// <param name="entityPos">The position of an entity.</param>
        /// <param name="isPlayer1"><c>true</c> if entity is Player 1; otherwise, <c>false</c> for Player 2.</param>
        /// <returns>The equivalent <see cref="BoardPos"/> representation.</returns>
        public static BoardPos ToBoardPos(this EntityPosition entityPos, bool isPlayer1)
            => GetBoardPosFromEntityPos(entityPos, isPlayer1);

        /// <summary>
        /// Converts a <see cref="BoardPos"/> to its equivalent <see cref="EntityPosition"/>.
        /// </summary>
        /// <remarks>
        /// If two boardPositions share an entity representation, the Player 1 version will always be prefered over Player 2.
        /// If a board position has no equivalent, NONE will be returned
        /// </remarks>
        /// <param name="boardPos"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static EntityPosition ToEntityPos(this BoardPos boardPos)
        {
            // The player is lost in this conversion, so it does not exactly undo
            // GetBoardPosFromEntityPos.
            switch (boardPos)
            {
                case BoardPos.NONE:
                    return EntityPosition.NONE;
                
                case BoardPos.Board:
                    return EntityPosition.Board;
                
                case BoardPos.BoardStadium:
                    return EntityPosition.Stadium;
                
                case BoardPos.Player1VisiblePending:
                case BoardPos.Player2VisiblePending:
                    return EntityPosition.VisiblePending;
                
                case BoardPos.Player1Deck:
                case BoardPos.Player2Deck:
                    return EntityPosition.Deck;
                
                case BoardPos.Player1Discard:
                case BoardPos.Player2Discard:
                    return EntityPosition.Discard;
                
                case BoardPos.Player1Hand:
                case BoardPos.Player2Hand:
                    return EntityPosition.Hand;
                
                case BoardPos.Player1Bench:
                case BoardPos.Player2Bench:
                    return EntityPosition.Bench;
                
                case BoardPos.Player1Active:
                case BoardPos.Player2Active:
                    return EntityPosition.Active;
                
                case BoardPos.Player1LostZone:
                case BoardPos.Player2LostZone:
                    return EntityPosition.LostZone;
                
                case BoardPos.Player1Prize:
                case BoardPos.Player2Prize:
                    return EntityPosition.Prize;
                
                case BoardPos.Player1HiddenPending:
                case BoardPos.Player2HiddenPending:
                    return EntityPosition.HiddenPending;
                
                case BoardPos.Player1:
                case BoardPos.Player2:
                    return EntityPosition.User;
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(boardPos), boardPos, null);
            }
        }

        public static List<MatchEntity> GetEntities(BoardPos pos,StateInformation stateInformation)
        {
            var modifiedSelection = new List<MatchEntity>();
            // Active and stadium add their single entity as is, even when it is null. Positions
            // not listed give an empty list.
            if (pos == BoardPos.Player1Active)
            {
                modifiedSelection.Add(stateInformation.matchOperation.workingBoard.p1Active);
            }
            else if (pos == BoardPos.Player2Active)
            {
                modifiedSelection.Add(stateInformation.matchOperation.workingBoard.p2Active);
            }
            else if (pos == BoardPos.Player1Bench)
            {
                modifiedSelection.AddRange(stateInformation.matchOperation.workingBoard.p1Bench);
            }
            else if (pos == BoardPos.Player2Bench)
            {
                modifiedSelection.AddRange(stateInformation.matchOperation.workingBoard.p2Bench);
            }
            else if (pos == BoardPos.Player1Deck)
            {
                modifiedSelection.AddRange(stateInformation.matchOperation.workingBoard.p1Deck);
            }
            else if (pos == BoardPos.Player2Deck)
            {
                modifiedSelection.AddRange(stateInformation.matchOperation.workingBoard.p2Deck);
            }
            else if (pos == BoardPos.Player1Discard)
            {
                modifiedSelection.AddRange(stateInformation.matchOperation.workingBoard.p1Discard);
            }
            else if (pos == BoardPos.Player2Discard)
            {
                modifiedSelection.AddRange(stateInformation.matchOperation.workingBoard.p2Discard);
            }
            else if (pos == BoardPos.Player1Hand)
            {
                modifiedSelection.AddRange(stateInformation.matchOperation.workingBoard.p1Hand);
            }
            else if (pos == BoardPos.Player2Hand)
            {
                modifiedSelection.AddRange(stateInformation.matchOperation.workingBoard.p2Hand);
            }
            else if (pos == BoardPos.Player1Prize)
            {
                modifiedSelection.AddRange(stateInformation.matchOperation.workingBoard.p1Prize);
            }
            else if (pos == BoardPos.Player2Prize)
            {
                modifiedSelection.AddRange(stateInformation.matchOperation.workingBoard.p2Prize);
            }
            else if (pos == BoardPos.Player1LostZone)
            {
                modifiedSelection.AddRange(stateInformation.matchOperation.workingBoard.p1LostZone);
            }
            else if (pos == BoardPos.Player2LostZone)
            {
                modifiedSelection.AddRange(stateInformation.matchOperation.workingBoard.p2LostZone);
            }
            else if (pos == BoardPos.Player1HiddenPending)
            {
                modifiedSelection.AddRange(stateInformation.matchOperation.workingBoard.p1HiddenPending);
            }
            else if (pos == BoardPos.Player2HiddenPending)
            {
                modifiedSelection.AddRange(stateInformation.matchOperation.workingBoard.p2HiddenPending);
            }
            else if (pos == BoardPos.Player1VisiblePending)
            {
                modifiedSelection.AddRange(stateInformation.matchOperation.workingBoard.p1VisiblePending);
            }
            else if (pos == BoardPos.Player2VisiblePending)
            {
                modifiedSelection.AddRange(stateInformation.matchOperation.workingBoard.p2VisiblePending);
            }
            else if (pos == BoardPos.BoardStadium)
            {
                modifiedSelection.Add(stateInformation.matchOperation.workingBoard.stadium);
            }
            
            return modifiedSelection;
        }

        //Returns the BoardPos per given Char
        public static BoardPos GetBoardPos(char c)
        {
            // Letter case picks the player. For most zones upper case is player 1 and lower case
            // is player 2, but deck, discard, prize, lost zone and pending zones use the reverse.
            switch (c)
            {
                case 'A':
                    return BoardPos.Player1Active;
                case 'B':
                    return BoardPos.Player1Bench;
                case 'a':
                    return BoardPos.Player2Active;
                case 'b':
                    return BoardPos.Player2Bench;
                case 'd':
                    return BoardPos.Player1Deck;
                case 'D':
                    return BoardPos.Player2Deck;
                case 's':
                    return BoardPos.Player1Discard;
                case 'S':
                    return BoardPos.Player2Discard;
                case 'E':
                    return BoardPos.Player1Hand;
                case 'e':
                    return BoardPos.Player2Hand;
                case 'p':
                    return BoardPos.Player1Prize;
                case 'P':
                    return BoardPos.Player2Prize;
                case 'l':
                    return BoardPos.Player1LostZone;
                case 'L':
                    return BoardPos.Player2LostZone;
                case 'h':
                    return BoardPos.Player1HiddenPending;
                case 'H':
                    return BoardPos.Player2HiddenPending;
                case 'v':
                    return BoardPos.Player1VisiblePending;
                case 'V':
                    return BoardPos.Player2VisiblePending;
                default:
                    return BoardPos.NONE;
            }
        }

        public static bool IsRainbowEnergy(string energyString)
        {
            // "*" and the full rainbow string are treated as the same thing. The rainbow string
            // includes C, while the one GetEnergyString builds for Rainbow leaves it out, so that
            // built string does not match here.
            return energyString == "*" || energyString == RainbowEnergyString;
        }

        /// <summary>
        /// Finds if an energy container string contains a subset, ex.: container: "{P}{P}{F}" subset: "{P}{F}" would be true
        /// </summary>
        /// <param name="stillMissingEnergy">Pass a list to get the required energy that wasn't in the container. Note that this doesn't have all the required energies that are in the container as well</param>
        /// <returns></returns>
        public static bool EnergyValueContained(string energyContainer, string energySubset, List<string> stillMissingEnergy = null)
        {

            // Energy strings use the form "{P}{F}{G|R}". Removing every '{' and splitting on '}'
            // turns "{P}{P}{F}" into ["P","P","F",""]. The trailing empty entry comes from the
            // final '}'.
            List<string> container = new List<string>(energyContainer.Replace(LEFT_BRACKET.ToString(), "").Split(RIGHT_BRACKET));
            List<string> subset = new List<string>(energySubset.Replace(LEFT_BRACKET.ToString(), "").Split(RIGHT_BRACKET));
            // List.Remove drops only the first "" it finds. A well-formed string leaves just the
            // one trailing empty entry, so this is enough there. An empty input string becomes
            // [""] and then [] after this step.
            container.Remove("");
            subset.Remove("");
            
            // When there are fewer attached entries than costs, no matching can succeed. The early
            // exit is skipped if the caller wants the missing list, so the full pass still runs
            // and fills it.
            if (container.Count < subset.Count && stillMissingEnergy == null)
            {
                return false;
            }

            //Move colorless energies to the end of the list
            subset.Sort(new MoveColorlessToTheEndComparer());
            bool itemsWereRemoved = true;
            // Pass one takes out exact string matches one pair at a time, for example "P" against
            // "P". It starts over after each removal because both lists shift under the indices.
            // It stops when a full scan finds no pair.
            while (itemsWereRemoved)
            {
                itemsWereRemoved = false;
                for (int i = 0; i < subset.Count; i++)
                {
                    for (int j = 0; j < container.Count; j++)
                    {
                        if (subset[i].Equals(container[j]))
                        {
                            itemsWereRemoved = true;
                            container.RemoveAt(j);
                            subset.RemoveAt(i);
                            break;
                        }
                    }

                    if (itemsWereRemoved)
                    {
                        break;
                    }
                }
            }

            // Entries that cannot supply any remaining cost are set aside here. This stops the
            // multi-type pass from spending them. They come back afterwards, where they can still
            // pay colorless costs.
            var invalidEntries = RemoveInvalidProvidedEntries(container, subset);

            // Pass two lets multi-type entries such as "W|F" satisfy single costs, and it can
            // reassign them between costs. It changes both lists in place.
            CheckForEnergyFulfillmentString(container, subset);
            //Add any back in to the list of addition energies
            container.AddRange(invalidEntries);

            // Whatever costs remain must all be "C". Each one uses up any single leftover entry.
            // Because the list is sorted with colorless last, walking it backwards handles all the
            // "C" entries before it reaches a non-colorless cost.
            for (int i = subset.Count - 1; i >= 0; i--)
            {
                // The first remaining cost that is not "C", or that has no leftover entry to pay
                // it, makes the whole match fail. The costs still unpaid are then reported in
                // stillMissingEnergy.
                if (subset[i].Equals("C") && container.Count > 0)
                {
                    container.RemoveAt(0);
                    subset.RemoveAt(i);
                }
                else
                {
                    // Every cost still in the list is added, including costs of type "C". Entries
                    // already matched are not included, as the summary notes.
                    stillMissingEnergy?.AddRange(subset);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// This handles removing energy providers that do not provide any needed energy types, they'll get added back in later
        /// </summary>
        private static List<string> RemoveInvalidProvidedEntries(List<string> energyProvided, List<string> energyToLookFor)
        {
            var invalidEntries = new List<string>();
            var currentIndex = 0;
            while (currentIndex < energyProvided.Count)
            {
                var isValid = false;
                //Check all energy vals until we find the one we're looking for
                foreach (var val in energyToLookFor)
                {
                    if (energyProvided[currentIndex].Contains(val))
                    {
                        isValid = true;
                        break;
                    }
                }

                if (!isValid)
                {
                    invalidEntries.Add(energyProvided[currentIndex]);
                    energyProvided.RemoveAt(currentIndex);
                }
                else
                {
                    currentIndex++;
                }
            }

            return invalidEntries;
        }

        /// <summary>
        /// This method attempts to resolve any energy constraints where more energy is required than is provided directly, but energy providers provide more than what's required
        /// Eg. p1 requires [raw1][raw2] but we have [double2][instead1]
        /// or p1 requires [fight1][fight1] but we have [fight1][water1|fight1] <- this doesn't directly meet the requirements, but we can adjust [water1|fight1] to provide a single fight energy instead
        /// or p1 requires [water1|fight1][water1|fight1] but only has [grass1|water1|fight1][DarkGrass1]
        /// </summary>
        private static void CheckForEnergyFulfillmentString(List<string> energyProvided, List<string> energyToLookFor)
        {
            /*The solution to this will be to go into strings that contain multiple possible energies, and then capture the energy that we need,
            then use that grabbed energy type to satisfy other requirements its left to resolve.*/
            int iterationCount = 0;
            int maxIterationCount = 0;

            // The iteration cap is the total number of energy symbols across all provided entries,
            // with '|' not counted, multiplied by the number of costs. For example, ["W|F","G"]
            // with 2 costs gives (2+1)*2 = 6.
            foreach (string energy in energyProvided)
            {
                if (!String.IsNullOrEmpty(energy))
                {
                    int energyStringLength = 0;
                    for (int i = 0; i < energy.Length; i++)
                    {
                        if (!MULTI_ENERGY_SEPARATOR.Equals(energy[i]))
                        {
                            energyStringLength++;
                        }
                    }

                    energyStringLength *= energyToLookFor.Count;
                    maxIterationCount += energyStringLength;
                }
            }
            
            //Store the removed energies for later in case we have no more energy providers of that type but we still
            //have energy costs for it
            List<Tuple<string, string>> removedEnergy = new List<Tuple<string, string>>();
            //Iterate through each energy we're looking for, don't use the foreach here as we need to remove from these lists
            for (int i = 0; i < energyToLookFor.Count;)
            {
                // When nothing provided is left, the remaining costs stay in energyToLookFor for
                // the colorless pass to deal with.
                if (energyProvided.Count == 0)
                {
                    break;
                }

                bool energyFound = false;
                string energyRequired = energyToLookFor[i];
                for (int j = 0; j < energyProvided.Count; j++)
                {
                    var currentEnergySelection = energyProvided[j];
                    //Check if the single energy is what we need
                    if (currentEnergySelection.Contains(energyRequired))
                    {
                        energyFound = true;
                        //Strip out these matching energies from both lists as we've found a match
                        //Removed energy will track what energy providers we've removed to satisfy others
                        removedEnergy.Add(new Tuple<string, string>(energyRequired, currentEnergySelection));
                        energyProvided.RemoveAt(j);
                        energyToLookFor.RemoveAt(i);
                        break;
                    }
                }

                if (!energyFound)
                {
                    //If no energy was found that we needed, we can try to see if we can
                    //take the energy from another energy costs we already found/resolved
                    for (int j = 0; j < removedEnergy.Count; j++)
                    {
                        if (removedEnergy[j].Item2.Contains(energyRequired))
                        {
                            // Only reassignments are counted toward the cap. Two costs can keep
                            // swapping one entry forever, and the cap is what ends that loop.
                            iterationCount++;
                            //Then we take the energy from that already satisfied cost and replace it with this new one we need
                            removedEnergy.Add(new Tuple<string, string>(energyRequired, removedEnergy[j].Item2));
                            // The displaced cost is added at the end, and the current cost is
                            // removed at i. The next cost then sits at i, so i stays unchanged.
                            energyToLookFor.Add(removedEnergy[j].Item1);
                            energyToLookFor.RemoveAt(i);
                            removedEnergy.RemoveAt(j);
                            energyFound = true;
                            break;
                        }
                    }

                    if (!energyFound)
                    {
                        i++;
                    }
                }

                if (iterationCount >= maxIterationCount)
                {
                    //To prevent an infinite loop finding more then necessary energy
                    break;
                }
            }
        }

        /// <summary>
        /// Calculates the amount of supplemental energies left over once those needed to make the cost are added. Best to use EnergyValueContained before calling this.
        /// </summary>
        /// <param name="energyCost"></param>
        /// <param name="currentEnergy"></param>
        /// <param name="supplementalEnergy"></param>
        /// <returns></returns>
        public static int CalculateExtraEnergyAmount(string energyCost, string currentEnergy, List<string> supplementalEnergy)
        {

            if(supplementalEnergy!=null)
            {
                // Each loop adds one supplemental group that covers the first missing energy, then
                // checks the full cost again. Groups are taken from the end of the list.
                while (supplementalEnergy.Count > 0)
                {
                    var stillMissingEnergy = new List<string>();
                    //First check up to the provided count to see if the cost is already met
                    if (EnergyValueContained(currentEnergy, energyCost, stillMissingEnergy))
                    {
                        // On success this returns the count of supplemental groups still unused,
                        // not the count that was added. It returns that same count when the cost
                        // was met before any group was added.
                        return supplementalEnergy.Count;
                    }

                    if (stillMissingEnergy.Count == 0)
                    {
                        PelnetorServiceLogger.Log(
                            "No needed energies found, but energy value " + currentEnergy +
                            " not contained in " + energyCost + ". This shouldn't happen.",
                            PelnetorServiceLogger.LogLevel.ERROR);
                        // If the match failed but nothing is reported missing, the loop could not
                        // move forward. Returning here stops an endless loop.
                        return supplementalEnergy.Count;
                    }
                    
                    bool foundMatch = false;
                    string energyToFind = stillMissingEnergy[0];
                
                    for (int i = supplementalEnergy.Count-1; i >=0; i--)
                    {
                        string supplementalGroup = supplementalEnergy[i];
                        // The missing symbol is given without braces, for example "F". The
                        // container parser strips braces from the group, so a group like "{F}"
                        // still matches.
                        if (EnergyValueContained(supplementalGroup, energyToFind))
                        {
                            foundMatch = true;
                            currentEnergy += supplementalGroup;
                            supplementalEnergy.RemoveAt(i);
                            break;
                        }
                    }

                    if (!foundMatch)
                    {
                        break;
                    }
                }
            }
            // This also returns 0 when supplementalEnergy is null or empty, or when no group
            // covers the next missing energy.
            return 0;
        }

        /// <summary>
        /// Extracts a filtered set of energy strings out of the original energy string
        /// eg. {F}{D}{D} => {D}{D} with filtered out = {F}
        /// In the future if we wish to modify turn energy such that unfilteredEnergyString contains multi type energy a change will be needed to turn energy setting code
        /// </summary>
        /// <param name="energyTypeFilter">only energy of this type will be extracted from the original string, all other energy types will be left in the original string upon return.</param>
        /// <param name="originalEnergyString">the original energy string.</param>
        /// <param name="filteredEnergyString">the resulting energy string consisting of all energy from the input <paramref name="originalEnergyString"/> that is not of the <paramref name="energyTypeFilter"/>.</param>
        /// <returns>A list of values for energy.</returns>
        public static List<string> ExtractEnergyByFilter(EnergyType energyTypeFilter, string originalEnergyString, out string filteredEnergyString)
        {
            List<string> retList = new List<string>();
            var foundTargetType = false;
            var positionEnd = -1;
            var energyConversion = GetEnergySymbol(energyTypeFilter);
            //we know both the original and filtered will be the same atm because the method only supports 1 energy type in a string
            filteredEnergyString = originalEnergyString;
            
            //Need to iterate backwards through the string
            for (int i = originalEnergyString.Length - 1; i >= 0; i--)
            {
                var currentChar = originalEnergyString[i];

                // This flags any group that contains the filter symbol. For example, "{G|F}" is
                // extracted when the filter is F.
                if (currentChar == energyConversion)
                {
                    foundTargetType = true;
                    continue;
                }

                // During a backwards scan, positionEnd records the '}' of the group now being
                // read. Its matching '{' is the next bracket reached.
                if (currentChar == RIGHT_BRACKET)
                {
                    positionEnd = i;
                    continue;
                }

                if (currentChar == LEFT_BRACKET)
                {
                    // A group is extracted only when it held the target symbol and its closing
                    // bracket has been seen. Worked example: "{F}{D}{D}" with filter D gives
                    // ["{D}","{D}"] and leaves "{F}".
                    if (foundTargetType && positionEnd != -1)
                    {
                        StringBuilder builder = new StringBuilder();

                        for (int j = i; j < originalEnergyString.Length; j++)
                        {
                            var nextChar = originalEnergyString[j];
                            builder.Append(nextChar);
                            if (nextChar == RIGHT_BRACKET)
                            {
                                break;
                            }
                            //Potentially handle use case where non brackets appear but the string contains errors
                            if (j == originalEnergyString.Length - 1)
                            {
                                builder.Clear(); //Clear so we don't crash trying to convert
                                PelnetorServiceLogger.Log("Unable to parse energy string " + originalEnergyString + ", missing end bracket.", PelnetorServiceLogger.LogLevel.ERROR);
                                break;
                            }
                        }

                        if (builder.Length > 0)
                        {
                            retList.Add(builder.ToString());
                            //Remove it from the original string as well, so that the filtered string will have those removed
                            var findString =
                                filteredEnergyString.Remove(i, positionEnd - i + 1);
                            filteredEnergyString = findString;
                        }
                    }

                    // The state is reset at every '{' so that a flag from one group does not carry
                    // into the group to its left.
                    foundTargetType = false;
                    positionEnd = -1;
                }
            }
            
            // Extracted groups are collected right to left, and this call reorders them.
            return SortEnergyByFilter(energyConversion,retList);
        }

        /// <summary>
        /// Places all multi energy requirements after single type requirements in the returned list. If the list is null, an empty list is returned.
        /// If the filter does not exist in any of the multi energy requirements it sorts these multi energy requirements first in the returned list.
        /// </summary>
        /// <param name="energyFilterChar"></param>
        /// <param name="energyValues"></param>
        /// <returns></returns>
        public static List<string> SortEnergyByFilter(char energyFilterChar, IList<string> energyValues)
        {
            if (energyValues == null)
            {
                return new List<string>();
            }

            List<string> regEnergies = new List<string>(energyValues.Count);
            List<string> multiEnergies = new List<string>(energyValues.Count);

            foreach (var energy in energyValues)
            {
                // Within each kind, entries without the filter symbol are put at the front, and
                // entries that have it are appended in their original order. All multi-type
                // entries come after all single-type ones.
                if (energy.Contains(MULTI_ENERGY_SEPARATOR))
                {
                    if (energy.Contains(energyFilterChar))
                    {
                        multiEnergies.Add(energy);
                    }
                    else
                    {
                        multiEnergies.Insert(0, energy);
                    }
                }
                else
                {
                    if (energy.Contains(energyFilterChar))
                    {
                        regEnergies.Add(energy);
                    }
                    else
                    {
                        regEnergies.Insert(0, energy);
                    }
                }
            }

            foreach (var me in multiEnergies)
            {
                regEnergies.Add(me);
            }

            return regEnergies;
        }

        public static string GetEnergyString(EnergyType energyType)
        {
            return GetEnergyString(new[] { energyType});
        }

        public static string GetEnergyString(IEnumerable<EnergyType> energyTypes)
        {
            StringBuilder builder = new StringBuilder();
            foreach (EnergyType energyType in energyTypes)
            {
                // None contributes nothing, so an input made only of None gives an empty string.
                if (energyType == EnergyType.NONE)
                {
                    continue;
                }
                
                builder.Append(LEFT_BRACKET);
                
                //Adding support for multi type energy checks by converting Rainbow energy type into G|R|W|L|P|F|D|M|Y|C in UN-Alphabetical order.
                if (energyType == EnergyType.Rainbow)
                {
                    builder.Append(GetEnergySymbol(EnergyType.Grass));
                    builder.Append(MULTI_ENERGY_SEPARATOR);
                    builder.Append(GetEnergySymbol(EnergyType.Fire));
                    builder.Append(MULTI_ENERGY_SEPARATOR);
                    builder.Append(GetEnergySymbol(EnergyType.Water));
                    builder.Append(MULTI_ENERGY_SEPARATOR);
                    builder.Append(GetEnergySymbol(EnergyType.Lightning));
                    builder.Append(MULTI_ENERGY_SEPARATOR);
                    builder.Append(GetEnergySymbol(EnergyType.Psychic));
                    builder.Append(MULTI_ENERGY_SEPARATOR);
                    builder.Append(GetEnergySymbol(EnergyType.Fighting));
                    builder.Append(MULTI_ENERGY_SEPARATOR);
                    builder.Append(GetEnergySymbol(EnergyType.Darkness));
                    builder.Append(MULTI_ENERGY_SEPARATOR);
                    builder.Append(GetEnergySymbol(EnergyType.Metal));
                    builder.Append(MULTI_ENERGY_SEPARATOR);
                    builder.Append(GetEnergySymbol(EnergyType.Fairy));
                }
                else
                {
                    builder.Append(GetEnergySymbol(energyType));
                }
             
                builder.Append(RIGHT_BRACKET);
            }

            return builder.ToString();
        }

        public static char GetEnergySymbol(EnergyType energyType)
        {
            switch (energyType)
            {
                case EnergyType.Colorless:
                    return 'C';
                case EnergyType.Darkness:
                    // These letters are the symbols used inside energy strings, and GetEnergyType
                    // maps them back. Both switches must change together.
                    return 'D';
                case EnergyType.Dragon:
                    return 'N';
                case EnergyType.Fairy:
                    return 'Y';
                case EnergyType.Fighting:
                    return 'F';
                case EnergyType.Fire:
                    return 'R';
                case EnergyType.Grass:
                    return 'G';
                case EnergyType.Lightning:
                    return 'L';
                case EnergyType.Metal:
                    return 'M';
                case EnergyType.Psychic:
                    return 'P';
                case EnergyType.Water:
                    return 'W';
                default:
                    throw new ArgumentOutOfRangeException(nameof(energyType), "Unhandled EnergyType: " + energyType);
            }
        }

        public static EnergyType GetEnergyType(string energyChar)
        {
            switch (energyChar)
            {
                case ("C"):
                    return EnergyType.Colorless;
                case ("D"):
                    return EnergyType.Darkness;
                case ("N"):
                    return EnergyType.Dragon;
                case ("Y"):
                    return EnergyType.Fairy;
                case ("F"):
                    return EnergyType.Fighting;
                case ("R"):
                    return EnergyType.Fire;
                case ("G"):
                    return EnergyType.Grass;
                case ("L"):
                    return EnergyType.Lightning;
                case ("M"):
                    return EnergyType.Metal;
                case ("P"):
                    return EnergyType.Psychic;
                case ("W"):
                    return EnergyType.Water;
                default:
                    // This throws for anything that is not a single known symbol, and that
                    // includes multi-type text such as "W|F".
                    throw new ArgumentOutOfRangeException ("Unhandled Energy character: " + energyChar);
            }
        }

        /// <summary>
        /// Returns true if the game is underway
        /// </summary>
        public static bool IsGameActive(MatchOperation matchOperation)
        {
            // The game counts as active once both players have finished setup, meaning state > 0,
            // and neither has a win condition set.
            return matchOperation?.workingBoard?.player1 != null && matchOperation.workingBoard.player2 != null
                && (matchOperation.workingBoard.player1.GetMetaData<int>(MetaDataKey.PlayerSetupState,-1) > 0 )
                && matchOperation.workingBoard.player2.GetMetaData<int>(MetaDataKey.PlayerSetupState,-1) > 0 
                && matchOperation.workingBoard.player1.GetMetaData<int>(MetaDataKey.PlayerWinConditions,-1)==0
                && matchOperation.workingBoard.player2.GetMetaData<int>(MetaDataKey.PlayerWinConditions,-1)==0;
        }
        
        /// <summary>
        /// Returns true if the card can legally attach to the entity
        /// </summary>
        /// <param name="selfEntity"></param>
        /// <param name="targetEntity"></param>
        /// <param name="stateInformation"></param>
        /// <param name="validateConditions">if true then check the target conditions, when false these conditions are ignored and only target properties along with the card and the target's entity grouping attachable state will be evaluated</param>
        /// <param name="validateEntityGroupings">if true the entity must be inside the entity grouping as determined by the returned behavior for IsCardInEntityGrouping, when false IsCardInEntityGrouping is not used to your return value</param>
        /// <returns></returns>
        public static bool IsAttachAvailable(MatchEntity selfEntity, MatchEntity targetEntity, StateInformation stateInformation, bool validateConditions = true, bool validateEntityGroupings = true)
        { 
            // A card without attach targets can attach anywhere. A target of null, or a self that
            // is not a card, cannot attach.
            if (targetEntity != null && selfEntity is CardEntity card)
            {
                var attachTargets = card.GetAttachTargets();
                if (attachTargets.Count == 0)
                {
                    return true;
                }

                foreach (var a in attachTargets)
                {
                    bool isValid = true;
                    if (validateConditions)
                    {
                        isValid = a.DoConditionsPass(selfEntity, stateInformation);
                    }
                    if (isValid)
                    {
                        // here we also then check to see if the entity is in an entity grouping which counts as a valid
                        // attachment target based on existing rules
                        if(validateEntityGroupings)
                        { 
                            isValid = a.IsCardInEntityGrouping(selfEntity, targetEntity, stateInformation);
                        }
                        if (isValid)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Entries that can attach to at least one target are kept, and the rest are removed in
        /// place. The loop runs backwards so removal is safe.
        /// </summary>
        public static void RemoveInvalidAttachments(List<MatchEntity> fromEntities, IReadOnlyCollection<MatchEntity> toEntities, StateInformation stateInformation, bool validateConditions, bool validateEntityGroupings)
        {
            if (fromEntities == null || toEntities == null || stateInformation == null)
            {
                return;
            }

            for (int i = fromEntities.Count - 1; i >= 0; i--)
            {
                bool remove = false;
                foreach (var entity in toEntities)
                {

                    if (IsAttachAvailable(fromEntities[i], entity, stateInformation, validateConditions, validateEntityGroupings))
                    {
                        remove = true;
                        break;
                    }
                }

                if (!remove)
                {
                    fromEntities.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Gets the current action that is being processed within a subaction
        /// </summary>
        /// <param name="stateInformation"></param>
        /// <returns></returns>
        public static MatchAction GetCurrentOperationAction(StateInformation stateInformation)
        {
            MatchAction matchAction = null;
            // A copied action that must meet energy requirements is resolved by its copied id.
            // Otherwise the triggering action id is used.
            if (string.IsNullOrEmpty(stateInformation.triggerEvent.copiedActionID))
            {
                matchAction = stateInformation.matchOperation.workingBoard.GetActionByGUID(stateInformation.triggerEvent.triggerActionID);
            }
            else if (stateInformation.triggerEvent.copiedActionMustMeetEnergyReqs)
            {
                matchAction = stateInformation.matchOperation.workingBoard.GetActionByGUID(stateInformation.triggerEvent.copiedActionID);
            }
            else
            {
                matchAction = stateInformation.matchOperation.workingBoard.GetActionByGUID(stateInformation.triggerEvent.triggerActionID);
            }

            return matchAction;
        }

        public static bool CanUseAction(MatchAction action, MatchEntity selfEntity, StateInformation stateInformation, MatchAction currentOperationAction = null )
        {
            if (AnyConditionalVariablesFailed(selfEntity, stateInformation, action.conditions))
            {
                return false;
            }

            if (action is CardAction ca &&
                ca.actionProperties.Contains(ActionProperties.GxAttack) && 
                !stateInformation.matchOperation.ValidateRules(RuleType.GXAttack, stateInformation))
            {
                return false;
            }
            
            if (action is CardAction vstarCIA &&
                vstarCIA.actionProperties.Contains(ActionProperties.VStarAttack) && 
                !stateInformation.matchOperation.ValidateRules(RuleType.VStarAttack, stateInformation))
            {
                return false;
            }
            
            if (action is CardAction vsCardIA &&
                vsCardIA.actionProperties.Contains(ActionProperties.VStarAbility) && 
                !stateInformation.matchOperation.ValidateRules(RuleType.VStarAbility, stateInformation))
            {
                return false;
            }
            
            // This covers our action to stop other actions from processing, for things like the Item Block TR
            stateInformation.matchOperation.workingBoard.ClearCachedEffectsOfType<BlockCardActions>();
            var cleanEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(BlockCardActions), selfEntity, stateInformation);
            stateInformation.matchOperation.workingBoard.ClearCachedEffectsOfType<BlockCardActions>();
            // Name and type matching run against the action currently in operation when one is
            // given. The allow-list check at the name comparison still uses action.
            var matchAction = currentOperationAction ?? action;
            foreach (var e in cleanEffects)
            {
                if (e.statusEffect is BlockCardActions bt && bt.effectTag == BlockCardActions.EffectTag.BlockCardActions)
                {
                    // An effect can allow one named action as an exception. That action passes
                    // this effect but is still checked against any others.
                    var strArg = bt.allowSpecificAction?.GetValue(selfEntity, stateInformation) ?? "";
                    // Determine if the action we're trying to process is allowed by this effect
                    if (!string.IsNullOrEmpty(strArg) && strArg.Equals(action.actionName))
                    {
                        // The action is allowed
                        continue;
                    }
                        
                    List<ActionProperties> properties = new List<ActionProperties>();
                    properties.Add(bt.blockedAttackProperties);

                    // A general ability block without a specific name is skipped here because it
                    // is enforced somewhere else.
                    if (bt.blockedCardActions == ActionType.Ability && string.IsNullOrEmpty(e.strVal))
                    {
                        // blocked an ability but no specific ability is listed, don't process this, it is already blocked, continue to loop through the other actions
                        continue;
                    }

                    var useFullString = stateInformation.matchOperation.workingBoard.UseFullActionNameNotPartial;
                    // An empty strVal blocks every action name. Otherwise the board setting
                    // chooses between matching the full name and matching a substring.
                    var specificNameMatch = string.IsNullOrEmpty(e.strVal) || (useFullString ? DoesEffectEqualActionName(matchAction, e) : DoesEffectContainActionName(matchAction, e)); // Specific action name allowed, both ends need to match
                    var blockActions = bt.blockedCardActions == ActionType.Any || bt.blockedCardActions == matchAction.actionType;
                    // properties always holds one entry, so the "Count == 0" branch is never
                    // taken. A NONE property makes ActionTypeMatches compare only the action type.
                    var actionPropertiesMatch = properties.Count == 0 || ActionTypeMatches(matchAction, matchAction.actionType, properties);
                    if (specificNameMatch && blockActions && actionPropertiesMatch)
                    {
                        return false;
                    }
                }
            }

            // There's no chance that this action can be used, we've already added this action to the current currentAction stack
            // as part of the single-shot block
            // this got set in the same way as a subactions IsSubActionBlocked where we check other things and change the parent
            // entity out with the targeted entity for the action we are considering running, fixes the cotradicting logs and gets us
            // the intended behavior of having "this" represent the correct context
            if (stateInformation.currentAction != null && stateInformation.currentAction.IsActionAdded(action))
            {
                return false;
            }
            
            // Damage-counter movement abilities are blocked when anything in their source grouping
            // prevents counter movement.
            if (HasDamageCounterMovementAbilityActionFilterEvaluator.IsDamageCounterMovementAbility(action, out var move))
            {
                var calcResult = move.@from.CalculateEntitiesInGrouping(selfEntity, stateInformation);
                if (MoveDamageCounters.TryGetDamageCounterMovementBlocker(stateInformation, calcResult.EntitiesInGrouping, out _))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool DoesEffectEqualActionName(MatchAction potentiallyAction, AppliedStatusEffect effect)
        {
            string actionName = effect.strVal;
            // A name stored as "[Name]" has its brackets stripped before the exact comparison.
            if (actionName.StartsWith("[") && actionName.EndsWith("]"))
            {
                actionName = actionName.Substring(1, actionName.Length - 2);
            }
            return actionName.Equals(potentiallyAction.actionName);
        }

        public static bool DoesEffectContainActionName(MatchAction potentiallyAction, AppliedStatusEffect effect)
        {
            return effect.strVal.Contains(potentiallyAction.actionName);
        }

        // Checks the initial action type and compares it to potential matching actions
        // Could be an Attack compared to Any_GX or something similiar
        public static bool DoesStatusEffectApplicationTypeMatch(StatusEffectApplicationType searchType, StatusEffectApplicationType compareType)
        {
            if (searchType == compareType)
            {
                return true;
            }

            if (searchType == StatusEffectApplicationType.Attack)
            {
                if (compareType == StatusEffectApplicationType.AttackGX || compareType == StatusEffectApplicationType.AttackVStar)
                {
                    return true;
                }
            }

            if (searchType == StatusEffectApplicationType.Trainer)
            {
                if (compareType == StatusEffectApplicationType.Item ||
                    compareType == StatusEffectApplicationType.Supporter ||
                    compareType == StatusEffectApplicationType.Tool)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool ActionTypeMatches(MatchAction matchAction, ActionType checkedType, List<ActionProperties> checkedProperties)
        {
            if (matchAction == null)
            {
                return false;
            }

            // Properties are checked only when the first entry is not NONE. A NONE first entry
            // means a plain match on action type.
            if (checkedProperties.Count > 0 && checkedProperties[0] != ActionProperties.NONE)
            {
                foreach (var a in checkedProperties)
                {
                    switch (a)
                    {
                        case (ActionProperties.GxAttack):
                            if (matchAction.actionProperties.Contains(ActionProperties.GxAttack))
                            {
                                return true;
                            }

                            break;
                        case (ActionProperties.VStarAbility):
                            if (matchAction.actionProperties.Contains(ActionProperties.VStarAbility))
                            {
                                return true;
                            }

                            break;
                        case (ActionProperties.VStarAttack):
                            if (matchAction.actionProperties.Contains(ActionProperties.VStarAttack))
                            {
                                return true;
                            }

                            break;
                        case (ActionProperties.NormalAttack):
                            if (matchAction.actionProperties.Contains(ActionProperties.NormalAttack))
                            {
                                return true;
                            }

                            break;
                        case (ActionProperties.AnyAttack):
                            if (matchAction.actionProperties.Contains(ActionProperties.GxAttack) ||
                                matchAction.actionProperties.Contains(ActionProperties.NormalAttack) || 
                                matchAction.actionProperties.Contains(ActionProperties.VStarAttack) || 
                                matchAction.actionProperties.Contains(ActionProperties.AnyAttack) ||
                                (matchAction.actionProperties.Count == 0 && matchAction.actionType == ActionType.Attack && checkedType == ActionType.Attack))
                            {
                                return true;
                            }
                            
                            break;
                        case(ActionProperties.AnyAbility):
                            if (matchAction.actionProperties.Contains(ActionProperties.NormalAbility) ||
                                matchAction.actionProperties.Contains(ActionProperties.VStarAbility) || 
                                matchAction.actionProperties.Contains(ActionProperties.AnyAbility) ||
                                (matchAction.actionProperties.Count == 0 && matchAction.actionType == ActionType.Ability && checkedType == ActionType.Ability))
                            {
                                return true;
                            }
                            break;
                    }
                }

                return false;
            }
            else // This is a standard match
            {
                // Checking for exact match only
                return matchAction.actionType == checkedType;
            }
        }

        /// <summary>
        /// Determine if the supplied card type and/or format matches the supplied matchEntity targets
        /// This includes looking at entities on the undergoing card, and checking each item in the list
        /// typically this should check each card but may still return true if a single card passes, this is how current implementations are laid out
        /// You supply the default "Any" option here to check that equaling "Any"
        /// This will return true if any type matches, cards in play, cards in deck, cards in any other hidden zone, etc.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="matchEntity"></param>
        /// <param name="board"></param>
        /// <returns></returns>
        public static bool CardTypeMatches(CardFormat format, MatchEntity matchEntity, MatchBoard board)
        {
            if (matchEntity is CardEntity c)
            {
                var cardFormat = c.GetCardFormat(board);

                // This accounts for the fact that AllTrainers contains ItemDaldedor which is not 100% accurate but is only an effect
                // which checks
                if (format == CardFormat.AllTrainers)
                {
                    return cardFormat == CardFormat.TrainerItemDaldedor ||
                           cardFormat == CardFormat.TrainerTool ||
                           cardFormat == CardFormat.TrainerItem ||
                           cardFormat == CardFormat.TrainerStadium ||
                           cardFormat == CardFormat.TrainerSupporter;
                }
                
                return format == cardFormat;
            }

            return false;
        }
        
        /// <summary>
        /// This removes entities that can not be acted upon based on the parent entity undergoing an action, because the targeted entity is evaluted prior to the
        /// action running, we have to check for potential status effects that will block this action as well, in cases where they are satisfied by
        /// that potential execution.
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="subActionType"></param>
        /// <param name="actionEntity"></param>
        /// <param name="matchAction"></param>
        /// <param name="isDamage"></param>
        /// <param name="stateInformation"></param>
        /// <returns></returns>
        public static List<MatchEntity> RemoveBlockedSubActionEntities(List<MatchEntity> entities,
            SubAction.SubActionType subActionType, MatchEntity actionEntity, MatchAction matchAction, bool isDamage, StateInformation stateInformation)
        {
            List<MatchEntity> removedEntities = new List<MatchEntity>();
            List<MatchEntity> selectionEntities = new List<MatchEntity>();
            var selection = stateInformation.matchOperation.GetPreviousSelection();
            
            // Only a previous selection from this same action is used. Its options for the
            // targeted player get special parent handling below.
            if (selection != null && selection.originActionRefID == matchAction.actionGuid)
            {
                if (selection.variableSelection is EntitySelection previousSelection)
                {
                    bool targetedPlayer1 = selection.ForPlayer1();
                    
                    foreach (var group in previousSelection.selectionGroups)
                    {
                        foreach (var option in group.validOptions)
                        {
                            var entity = stateInformation.matchOperation.workingBoard.GetEntityByID(option.entityID);

                            if (entity is CardEntity entityAsCard && entityAsCard.isPlayer1 == targetedPlayer1)
                            {
                                selectionEntities.Add(entity);
                            }
                        }
                    }
                }
            }
            
            // The loop runs backwards so that RemoveAt(i) does not skip the entries after it.
            for (int i = entities.Count - 1; i >= 0; i--)
            {
                var foundSelectionMatch = false; 
                foreach (var s in selectionEntities)
                {
                    if (s.entityID == entities[i].entityID)
                    {
                        foundSelectionMatch = true;
                        PlayerEntity playerEntity = s.isPlayer1 ? stateInformation.matchOperation.workingBoard.player1 : 
                            stateInformation.matchOperation.workingBoard.player2;
                        MatchEntity currentParent = stateInformation.currentAction.parentEntity;
                        //This should minic the way CreateDisplayMatchEntity works in the BuildDisplayEntitiesForRemainingEntities method
                        //We need to temporarily override the parent entity in case the check varies based on what the parentEntity is - such as OnlyActivesWithEnergy
                        stateInformation.currentAction.SetParentEntityData(playerEntity, matchAction, stateInformation.matchOperation.workingBoard, true);
                        SubAction.SubActionDataObject dataObject = new SubAction.SubActionDataObject
                        {
                            SubActionType = subActionType
                        };
                        bool isBlocked = IsSubActionBlocked(s, dataObject, matchAction, isDamage, stateInformation);
                        //reset the parent entity to the legitimate value
                        stateInformation.currentAction.SetParentEntityData(currentParent, matchAction, stateInformation.matchOperation.workingBoard, false);
                        if (isBlocked)
                        {
                            removedEntities.Add(entities[i]);
                            entities.RemoveAt(i);   
                        }
                        break;
                    }
                }

                if (!foundSelectionMatch)
                {
                    SubAction.SubActionDataObject dataObject = new SubAction.SubActionDataObject
                    {
                        SubActionType = subActionType
                    };
                    //we can evaluate it like normal since it wasn't a previously selected entity that we need
                    //to keep don't evaluate it against the "current" parent entity for this action since this entity
                    //doesn't belong to the selections already made
                    //but still evaluate to the case where we are considering the action the target selection(s)
                    //has/have made is already added
                    if (IsSubActionBlocked(entities[i], dataObject, matchAction,isDamage, stateInformation))
                    {
                        removedEntities.Add(entities[i]);
                        entities.RemoveAt(i);
                    }
                }
            }

            return removedEntities;
        }
        
        /// <summary>
        /// If any blocking effect is active then the subaction should not be processed
        /// This includes damage
        /// Or healing effects
        /// Or even including just basic actions
        /// The caller of this method is expecting this return to be the opposite of what is happening that is to say, will cause the action to not run
        /// if this method returns true
        /// </summary>
        public static bool IsSubActionBlocked(MatchEntity comparedEntity, SubAction.SubActionDataObject subActionTypeDataObject,
            MatchAction matchAction, bool isDamage, StateInformation stateInformation, List<AppliedStatusEffect> modifiers = null)
        {
            // Game-level actions are never blocked by status effects.
            if (matchAction is GameAction)
            {
                return false;
            }
            // Process blocked subaction effects
            var effects =  stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByTypes(comparedEntity, stateInformation, new []{typeof(BlockSubActionEffects), typeof(BlockDamageCounterMovement)});
            
            //This ends up breaking BlockSpecificActionsTest in the play tester, meaning we return true for Void Seeker
            //even though the entityID does not match including this logic.
            var isEntityBoardEntity = comparedEntity is BoardEntity;
            var isPlayer1 = comparedEntity.isPlayer1;
            stateInformation.UpdateParentEntityCategory(EntityCategory.TargetedEntity, isEntityBoardEntity, isPlayer1, comparedEntity.entityID);
            // Effects on a card's parent, such as the entity it is attached to, also block
            // subactions aimed at the card.
            if (comparedEntity is CardEntity comparedEntityAsCard && !string.IsNullOrEmpty(comparedEntityAsCard.currentParentEntityID))
            {
                var parentEntity = stateInformation.matchOperation.workingBoard.GetEntityByID(comparedEntityAsCard.currentParentEntityID);
                var compareeParentEffects =  stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByTypes(parentEntity, stateInformation, new[]{typeof(BlockSubActionEffects), typeof(BlockDamageCounterMovement)});
                effects.AddRange(compareeParentEffects);
            }

            var actionDelta = new BlockedActionModification(stateInformation.matchOperation);
            foreach (var e in effects)
            {
                // Any counter-movement blocker found on the entity blocks damage-counter
                // subactions that have a source entity. It records the block right away.
                if (e.statusEffect is BlockDamageCounterMovement && subActionTypeDataObject.SubActionType == SubAction.SubActionType.DamageCounters &&
                    !string.IsNullOrEmpty(subActionTypeDataObject.FromEntityId))
                {
                    actionDelta.AddBlockedDelta(comparedEntity, stateInformation.matchOperation, e);
                    stateInformation.matchOperation.AddModification(actionDelta);
                    modifiers?.Add(e);
                    return true;
                }
                
                if (e.statusEffect is BlockSubActionEffects be)
                {
                    // A damage-counter block can be limited to dragging from this entity or
                    // dragging to it. An effect that does not cover the current direction is
                    // skipped.
                    if (be.blockedSubActionType == SubAction.SubActionType.DamageCounters && (subActionTypeDataObject.FromEntityId == comparedEntity.entityID && !be.affectsDraggingFromEntity ||
                        subActionTypeDataObject.ToEntityId == comparedEntity.entityID && !be.affectsDraggingToEntity))
                    {
                        continue;
                    }

                    stateInformation.SetEntityCategory(EntityCategory.EffectOrigin, e.appliedByEntityID);

                    if (be.blockedSubActionType == subActionTypeDataObject.SubActionType ||
                        be.blockedSubActionType == SubAction.SubActionType.AllSubActions ||
                        (!isDamage && be.blockedSubActionType == SubAction.SubActionType.OnlyEffects) ||
                        (isDamage && be.blockedSubActionType == SubAction.SubActionType.OnlyDamage))
                    {
                        // The action blocked matches the action type of the subaction
                        if (be.blockedActionType == ActionType.NONE || ActionTypeMatches(matchAction, be.blockedActionType, be.actionProperties))
                        {
                            // Check incoming
                            if (!be.DoesIncomingMeetConditions(comparedEntity, stateInformation))
                            {
                                continue;
                            }
                            switch (be.effectTag)
                            {
                                case BlockSubActionEffects.EffectTag.BlockSubActions:
                                    // The block is recorded only once input is no longer pending,
                                    // so a re-run after input does not record it twice.
                                    if (stateInformation.matchOperation.status != OperationStatus.WaitingForInput)
                                    {
                                        modifiers?.Add(e);
                                        actionDelta.AddBlockedDelta(comparedEntity, stateInformation.matchOperation, e);
                                        stateInformation.matchOperation.AddModification(actionDelta);
                                    }
                                    
                                    return true;
                                case BlockSubActionEffects.EffectTag.BlockSubActionsOnCoinFlipHeads:
                                    // if heads block the action
                                    int headsCount = CoinFlip.FlipCoinsForStatusEffect(new AppliedStatusEffectAction(e, stateInformation), stateInformation, 1).HeadsCount;
                                    //If we're waiting for input we return false to blocking and let the action execute so we can get its result next iteration
                                    if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                                    {
                                        return false;
                                    }
                                    if (headsCount == 1)
                                    {
                                        modifiers?.Add(e);
                                        actionDelta.AddBlockedDelta(comparedEntity, stateInformation.matchOperation, e);
                                        stateInformation.matchOperation.AddModification(actionDelta);
                                        return true;
                                    }

                                    break;
                            }
                        }
                    }
                    
                    // The effect origin category is cleared only for effects that did not block.
                    // The early returns above leave it set.
                    stateInformation.ClearEntityCategory(EntityCategory.EffectOrigin);
                }
            }

            return false;
        }

        /// <summary>
        /// This pulls the entities that are in the supplied boardPos from the supplied matchOperation
        /// Works well to get actual references to the deck or the other places we can't actualy get from the Card/Board entities
        /// I got bit the first time I tried them tro pull copies from those entities due to touching the actual entity instead of the one in the deck.... etc.
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="stateInformation"></param>
        /// <returns></returns>
        public static List<CardEntity> GetCardEntitiesAtPosition(BoardPos pos, StateInformation stateInformation)
        {
            // The returned lists are the board's live lists, not copies, so changing them changes
            // the board.
            List<CardEntity> entityList = null;
            switch (pos)
            {
                case BoardPos.Player1Deck:
                    entityList = stateInformation.matchOperation.workingBoard.p1Deck;
                    break;
                case BoardPos.Player2Deck:
                    entityList = stateInformation.matchOperation.workingBoard.p2Deck;
                    break;
                case BoardPos.Player1Hand:
                    entityList = stateInformation.matchOperation.workingBoard.p1Hand;
                    break;
                case BoardPos.Player2Hand:
                    entityList = stateInformation.matchOperation.workingBoard.p2Hand;
                    break;
                case BoardPos.Player1Prize:
                    entityList = stateInformation.matchOperation.workingBoard.p1Prize;
                    break;
                case BoardPos.Player2Prize:
                    entityList = stateInformation.matchOperation.workingBoard.p2Prize;
                    break;
                case BoardPos.Player1Bench:
                    entityList = stateInformation.matchOperation.workingBoard.p1Bench;
                    break;
                case BoardPos.Player2Bench:
                    entityList = stateInformation.matchOperation.workingBoard.p2Bench;
                    break;
                case BoardPos.Player1Discard:
                    entityList = stateInformation.matchOperation.workingBoard.p1Discard;
                    break;
                case BoardPos.Player2Discard:
                    entityList = stateInformation.matchOperation.workingBoard.p2Discard;
                    break;
                case BoardPos.Player1LostZone:
                    entityList = stateInformation.matchOperation.workingBoard.p1LostZone;
                    break;
                case BoardPos.Player2LostZone:
                    entityList = stateInformation.matchOperation.workingBoard.p2LostZone;
                    break;
                case BoardPos.Player1HiddenPending:
                    entityList = stateInformation.matchOperation.workingBoard.p1HiddenPending;
                    break;
                case BoardPos.Player2HiddenPending:
                    entityList = stateInformation.matchOperation.workingBoard.p2HiddenPending;
                    break;
                case BoardPos.Player1VisiblePending:
                    entityList = stateInformation.matchOperation.workingBoard.p1VisiblePending;
                    break;
                case BoardPos.Player2VisiblePending:
                    entityList = stateInformation.matchOperation.workingBoard.p2VisiblePending;
                    break;
                default:
                    // For any other position, such as active or stadium, this logs and returns a
                    // new empty list, so callers never get null.
                    PelnetorServiceLogger.Log($"GetCardEntitiesAtPosition : {pos} is not a valid BoardPos", PelnetorServiceLogger.LogLevel.ERROR);
                    entityList = new List<CardEntity>();
                    break;
            }

            return entityList;
        }

        /// <summary>
        /// This method does a full shuffle of the cards list, cannot force shuffles to any particular position, however does exclude any nulls within the supplied list
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="stateInformation"></param>
        /// <returns></returns>
        public static bool ShuffleCardsAtBoardPos(BoardPos pos, StateInformation stateInformation, List<int> excludedIndices = null)
        {
            // Tutorial matches are never shuffled, so their decks stay in a scripted order. The
            // method still reports success.
            if (stateInformation.matchOperation.workingBoard.BoardMatchModeIsTutorial())
            {
                return true;
            }
            
            List <CardEntity> entities = GetCardEntitiesAtPosition(pos, stateInformation);
            if (entities != null)
            {
                if (excludedIndices == null)
                {
                    excludedIndices = new List<int>();
                }
                // Null slots are added to excludedIndices so they stay where they are. If the
                // caller passed a list, that list is changed in place.
                for (int i = 0; i < entities.Count; i++)
                {
                    if (entities[i] == null)
                    {
                        excludedIndices.Add(i);
                    }
                }
            }

            // Pass a new SystemRandomNumberGenerator instance created with the ServiceRandomGenerator's seed property to the seam shuffle method.
            // Using the seed allows for deterministic card shuffling, the random number generator will create the same random number shuffle from the same seed.
            return ShuffleList(entities, 
                new Utils.SystemRandomNumberGenerator(stateInformation.matchOperation.RandomSeedGenerator.GetRandomSeed()), 
                excludedIndices );
        }

        /// <summary>
        /// This method does a full shuffle of the generic list, cannot force shuffles to any particular position.
        /// </summary>
        /// <typeparam name="T">The type the listToShuffle is a collection of.</typeparam>
        /// <param name="listToShuffle">The generic list to shuffle.</param>
        /// <param name="randomNumberGenerator">
        /// The random number generator to use for generating random numbers used to shuffle the list.
        /// </param>
        /// <param name="excludedIndices">Index values to exclude from the shuffle algorithm.</param>
        /// <returns><c>true</c> if the shuffle was successfully performed.</returns>
        /// <exception cref="ArgumentNullException">Thrown when randomNumberGenerator is null.</exception>
        /// <remarks>
        /// If the list is null or empty, the method will return without performing a shuffle. 
        /// If the random number generator is null an exception will be thrown.
        /// </remarks>
        public static bool ShuffleList<T>(this List<T> listToShuffle, Utils.IRandomNumberGenerator randomNumberGenerator, List<int> excludedIndices = null)
        {
            if (randomNumberGenerator == null)
            {
                throw new ArgumentNullException(nameof(randomNumberGenerator));
            }
            
            // A null or empty list returns false and draws nothing from the generator.
            if ( listToShuffle == null || listToShuffle.Count == 0 )
            {
                return false;
            }
            
            // A Fisher Yates shuffle driven by the supplied generator, so a seeded generator reproduces the same order on every side.
            // The shuffle works by using the amount of GetRandom(size) as its limiter, which will decrease every full loop, and we can set the size of the list we want to be randomized by
            // sorting in the array
            int size = listToShuffle.Count;
            while (size > 1)
            {
                // The generator is expected to return a value in [0, size). size is then
                // decreased, so positions size-1 down to 1 each swap with a random index at or
                // below them. This is a Fisher-Yates shuffle.
                int randomIndex = randomNumberGenerator.GetNextInteger(size);
                size--;

                // A swap is skipped when either index is excluded, so an excluded slot keeps its
                // item. The random draw has already been used, so the sequence still matches on
                // every side for the same seed.
                if (excludedIndices != null && (excludedIndices.Contains(size) || excludedIndices.Contains(randomIndex)))
                {
                    // Don't shuffle this card, it's excluded, this is mostly used to keep nulls at the bottom of the stack for places like deck, but can be used for anything. Just supply the indexes
                    continue;
                }
                
                if (size != randomIndex)
                {
                    //Only do the shuffle if the returned value is not the size. If we have a size of 4 and we get a random value of 3, we should change indexes 3 and 4, 
                    //but since we've already decremented to take off the card we just got a value of (count-1,1 in the list) we don't need to shuffle the value at count,cuz 
                    //we already have a value for it at index 3
                    (listToShuffle[randomIndex], listToShuffle[size]) = (listToShuffle[size], listToShuffle[randomIndex]);
                }
            }

            return true;
        }

        public static void SetMetaDataForPrizeCardsTaken(MatchEntity selfEntity,CardEntity cardToMove,MatchAction parentAction,BoardPos toBoardPos, string actionProcessID, string subActionProcessID, StateInformation stateInformation)
        {
            //Prize card stuff
            PlayerEntity playerOfPrizeCard = cardToMove.isPlayer1 ? stateInformation.matchOperation.workingBoard.player1 : stateInformation.matchOperation.workingBoard.player2;
		    		
            if (CardIsComingFromPrize(selfEntity, cardToMove, toBoardPos))
            {
                //  Track which prize cards were taken per player.
                EvaluateAndSetPlayerPrizesTakenLastTurnMetaData(playerOfPrizeCard, selfEntity, parentAction, actionProcessID, subActionProcessID, stateInformation);
                
                SetMetaDataModification setter = new SetMetaDataModification(parentAction, selfEntity, actionProcessID, subActionProcessID);
                SetPlayerPrizesTakenTotalMetaData(playerOfPrizeCard, stateInformation, selfEntity, setter);
            }
            else if (toBoardPos == BoardPos.Player1Prize || toBoardPos == BoardPos.Player2Prize)
            {
                SetMetaDataModification setter = new SetMetaDataModification(parentAction, selfEntity, actionProcessID, subActionProcessID);
                SetPlayerPrizesTakenTotalMetaData(playerOfPrizeCard, stateInformation, selfEntity, setter);
            }
        }

        private static void EvaluateAndSetPlayerPrizesTakenLastTurnMetaData(PlayerEntity playerOfPrizeCard, MatchEntity selfEntity, MatchAction parentAction, string actionProcessID, string subActionProcessID, StateInformation stateInformation)
        {
            SetMetaDataModification setDelta = new SetMetaDataModification(parentAction, selfEntity, actionProcessID, subActionProcessID);
            playerOfPrizeCard.IncrementMatchData(MatchBattleFlag.PrizeCardsTaken, 1);
            var resetToZero = 0;
            var currPlayerID = stateInformation.matchOperation.workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.GameCurrentPlayer, -1);

            // Current player 0 stands for player 1 and 1 for player 2. Prizes taken during the
            // owner's own turn add to the last-turn count.
            if ((currPlayerID == 0 && playerOfPrizeCard.isPlayer1) || (currPlayerID == 1 && !playerOfPrizeCard.isPlayer1))
            {
                var totalCount = stateInformation.matchOperation.workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.TotalTurnCount, -1);
                // When the key is not set, the total turn count is used as the default value, and
                // 1 is added to it.
                var prizesTakenLastTurn = playerOfPrizeCard.GetMetaData<int>(MetaDataKey.PlayerPrizesTakenLastTurn,
                                              totalCount) + 1;
                resetToZero = prizesTakenLastTurn;
                playerOfPrizeCard.SetMetaData(MetaDataKey.PlayerPrizesTakenLastTurn, prizesTakenLastTurn, selfEntity.isPlayer1, stateInformation, PlayerDuration.UntilEndOfNextTurn);
                setDelta.AddMetaDataDelta(playerOfPrizeCard, MetaDataKey.PlayerPrizesTakenLastTurn, resetToZero, PlayerDuration.UntilEndOfNextTurn, stateInformation);
            }
        }

        public static bool CardIsComingFromPrize(MatchEntity selfEntity, CardEntity cardToMove, BoardPos toBoardPos)
        {
            if (selfEntity == null || cardToMove == null)
            {
                return false;
            }
            
            // A card waiting on a prize award counts as coming from prizes, unless that award has
            // already been played.
            bool prizePendingLookup = cardToMove.HasMetaData(MetaDataKey.CardPendingPrizeAward) &&
                cardToMove.GetMetaData<string>(MetaDataKey.CardPendingPrizeAward) !=
                CardSpecializedState.PrizeCardPlayed.ToString();
                
            // A move from prizes back into prizes does not count as taking a prize.
            if (((cardToMove.previousPos == BoardPos.Player1Prize || cardToMove.previousPos == BoardPos.Player2Prize) ||
                prizePendingLookup) && cardToMove.previousPos != toBoardPos)
            {
                return true;
            }

            return false;
        }

        public static void SetPlayerPrizesTakenTotalMetaData(PlayerEntity playerOfPrizeCard, StateInformation stateInformation, MatchEntity selfEntity, SetMetaDataModification setMetaDataModification)
        {
            //Calculate how many cards have been taken from prizes
            List<CardEntity> playerPrizes = GetCardEntitiesAtPosition(playerOfPrizeCard.isPlayer1 ? BoardPos.Player1Prize : BoardPos.Player2Prize, stateInformation);
            List<CardEntity> entityPrizesRemoved = new List<CardEntity>();
            foreach (CardEntity card in playerPrizes)
            {
                if (card != null)
                {
                    entityPrizesRemoved.Add(card);
                }
            }
            // Prizes taken is the starting count minus the non-null cards still in prizes, with 0
            // as the floor. For example, starting with 6 and 4 remaining gives 2.
            int startingPrizes = stateInformation.matchOperation.workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.GameStartingPrizeCount);
            int prizeCount = entityPrizesRemoved.Count();
            int prizesTaken = Math.Max(startingPrizes - prizeCount, 0);

            // Metadata and a modification are written only when the value changes, which avoids
            // duplicate deltas.
            if (playerOfPrizeCard.GetMetaData<int>(MetaDataKey.PlayerPrizesTakenTotal) !=
                prizesTaken)
            {
                playerOfPrizeCard.SetMetaData(MetaDataKey.PlayerPrizesTakenTotal, prizesTaken,
                    selfEntity.isPlayer1, stateInformation, PlayerDuration.UntilCanceled);
                setMetaDataModification.AddMetaDataDelta(playerOfPrizeCard, MetaDataKey.PlayerPrizesTakenTotal,
                    prizesTaken, PlayerDuration.UntilCanceled, stateInformation);
                stateInformation.matchOperation.AddModification(setMetaDataModification);
            }
        }

        /// <summary>
        /// Compares the players associated to all sources with the playerSubset enum.
        /// returns true if all source multientity parameters are owned by the player subset.
        /// WARNING: Returns false if called with All or null.
        /// </summary>
        public static bool IsPlayerMatch(EntityCategoryPlayerSubset player, List<MatchEntity> comparisonEntities, MatchEntity selfEntity, StateInformation stateInformation)
        {
            // An unresolved subset gives an empty id. Entities whose owner id is not empty then
            // fail to match.
            string playerId = GetPlayerIdByCategory(player, selfEntity, stateInformation);
            foreach (var x in comparisonEntities)
            {
                if (x.ownerPlayerId != playerId)
                {
                    return false;
                }
            }

            // An empty comparison list returns true.
            return true;
        }
        
        /// <summary>
        /// Compares the players associated to all sources with the playerSubset enum.
        /// returns true if the source parameters is owned by the player subset.
        /// WARNING: Returns false if called with All or null.
        /// </summary>
        public static bool IsPlayerMatch(EntityCategoryPlayerSubset player, MatchEntity comparisonEntity, MatchEntity selfEntity, StateInformation stateInformation)
        {
            string playerId = GetPlayerIdByCategory(player, selfEntity, stateInformation);
            
            if (comparisonEntity.ownerPlayerId != playerId)
            {
                return false;
            }

            return true;
        }
        
        internal static string GetPlayerIdByCategory(EntityCategoryPlayerSubset player, MatchEntity parentEntity, StateInformation stateInformation)
        {
            var evaluator = new EntityCategoryPlayerSubsetEvaluatorFactory();
            return evaluator.GetEntityCategoryPlayerSubsetEvaluator(player)
                .GetCorrespondingPlayerEntity(parentEntity, stateInformation)?.ownerPlayerId
                ?? string.Empty;
        }
        
	    public static List<Tuple<string, string>> GetCardConditionalListLocParams(string filteredObjectName, List<ConditionalVariable> conditionalVariables) 
		{
			List<Tuple<string, string>> conditionalLocParams = new List<Tuple<string, string>>();
			foreach (var a in conditionalVariables)
			{
				conditionalLocParams.AddRange(a.GetLocParams(filteredObjectName));
			}

			return conditionalLocParams;
		}

        public static List<CardEntity> GetCardsFromMatchEntities(List<MatchEntity> matchEntities)
        {
            List<CardEntity> cardList = new List<CardEntity>();
            if (matchEntities != null)
            {
                foreach (var me in matchEntities)
                {
                    if (me is CardEntity castTo)
                    {
                        cardList.Add(castTo);
                    }
                }
            }
            return cardList;
        }

        public static int GetCardIndexAtPosition(CardEntity cardEntity, MatchOperation matchOperation)
        {
            int index = 0;
            if (cardEntity == null || matchOperation == null)
            {
                return index;
            }

            if (cardEntity.currentPos == BoardPos.Player1Prize)
            {
                index = matchOperation.workingBoard.p1Prize.IndexOf(cardEntity);
            }
            else if (cardEntity.currentPos == BoardPos.Player2Prize)
            {
                index = matchOperation.workingBoard.p2Prize.IndexOf(cardEntity);
            }
            else
            {
                // This returns -1 when the card is not found in the list for its position. It
                // returns 0 when either argument is null.
                index = matchOperation.workingBoard.GetEntitiesByPos(cardEntity.currentPos).IndexOf(cardEntity);
            }

            return index;
        }

	    public static void UpdateMatchBattleFlag(MatchEntity triggerEntity, StateInformation stateInformation, MatchBattleFlag matchBattleFlag, int delta)
	    {
		    if (stateInformation == null || triggerEntity == null) {
			    return;
		    }
		    //attribute to target player
		    PlayerEntity pe = triggerEntity.isPlayer1 ? stateInformation.matchOperation.workingBoard.player1 : stateInformation.matchOperation.workingBoard.player2;
		    pe.IncrementMatchData(matchBattleFlag, delta);
	    }

        public static int ConvertDamageToDC(int damage)
        {
            // Damage that is not a multiple of 10 is truncated. For example, 25 becomes 2
            // counters, and the loss is logged.
            if ((damage % DAMAGE_COUNTER_CONVERSION_AMOUNT) != 0)
            {
                PelnetorServiceLogger.Log($"Unable to evenly divide damage amount {damage} by DC conversion amount {DAMAGE_COUNTER_CONVERSION_AMOUNT}, will result in loss of precision.", PelnetorServiceLogger.LogLevel.ERROR);
            }
            
            return damage / DAMAGE_COUNTER_CONVERSION_AMOUNT;
        }

        public static int ConvertDCToDamage(int damageCounters)
        {
            return damageCounters * DAMAGE_COUNTER_CONVERSION_AMOUNT;
        }
        
		public static bool IsPlayable(MatchEntity entity, StateInformation stateInformation, CardFormat cardFormatOverride)
		{
			return IsPlayable(new List<MatchEntity> { entity }, stateInformation, cardFormatOverride);
		}

		public static bool IsPlayable(List<MatchEntity> comparisonEntities, StateInformation stateInformation, CardFormat cardFormatOverride)
		{
			foreach (var me in comparisonEntities)
			{
				var comparisonEntity = (me as CardEntity);

				switch (cardFormatOverride)
				{
					case CardFormat.BasicEnergy:
					case CardFormat.SpecialEnergy:
					// Energy cards, and cards with no energy values when no override is given, are
					// skipped. They never make the result true.
					case CardFormat.NONE when comparisonEntity?.cardSource?.energyValues.Count == 0:
						continue;
				}

				comparisonEntity?.SetCardFormatOverride(cardFormatOverride);
				var cleanEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(BlockCardPlay), me, stateInformation);
				// The format override is only in place for the effect query. It is removed right
				// after so the card's real format comes back.
				comparisonEntity?.ClearCardFormatOverride(typeof(BlockCardPlay));

				// The first card with no block effect makes the whole list playable.
				if (cleanEffects.Count == 0)
				{
					return true;
				}

				foreach (var e in cleanEffects)
				{
					if (e.statusEffect is BlockCardPlay bt && comparisonEntity != null &&
					    bt.effectTag == BlockCardPlay.EffectTag.BlockCardPlay &&
					    bt.DoesIncomingMeetConditions(comparisonEntity, stateInformation))
					{
						// strVal here holds onto the name of the card that's allowed to be played
						if (!string.IsNullOrEmpty(e.strVal) && !e.strVal.Equals(comparisonEntity.cardName))
						{
							return true;
						}
					}
				}
			}

			// This returns false for an empty list, and also when every card was skipped or
			// blocked.
			return false;
		}

		internal static bool ApplicationPlayerMatches(EntityCategoryPlayerSubset appliedByPlayerSubset, string appliedByEntityId, MatchEntity affectedEntity, StateInformation stateInformation)
		{
			// NONE matches any applier. For other subsets the applying entity must exist and be
			// owned by the resolved player.
			if (appliedByPlayerSubset != EntityCategoryPlayerSubset.NONE)
			{
				var appliedToEntity = stateInformation != null
					? stateInformation.matchOperation?.workingBoard.GetEntityByID(appliedByEntityId)
					: null;
				if (appliedToEntity != null)
				{
					if (GetPlayerIdByCategory(appliedByPlayerSubset, affectedEntity, stateInformation) ==
					    appliedToEntity.ownerPlayerId)
					{
						return true;
					}
				}

				return false;
			}

			return true;
		}
		
		internal static void AddFizzleVfxModification(MatchAction parentAction, MatchEntity parentEntity, StateInformation stateInformation, string actionProcessID, string subActionProcessID, string bodyEntityId)
        {
            CreateUITriggerModification fizzleVfx = new CreateUITriggerModification(parentAction, parentEntity, stateInformation.actionOriginPos, actionProcessID, subActionProcessID, true, true, ClientTrigger.ActionEffect, (int)ActionVFX.Fizzle, bodyEntityId);
            stateInformation.matchOperation.AddModification(fizzleVfx);
        }

        internal static bool AllConditionalVariablesPassed(MatchEntity selfEntity, StateInformation stateInformation, List<ConditionalVariable> conditions)
        {
            // Null or empty conditions count as passing.
            if (conditions == null || conditions.Count == 0)
            {
                return true;
            }

            foreach (var c in conditions)
            {
                if (!c.EvaluateConditionalVariable(selfEntity, stateInformation).isTrue)
                {
                    return false;
                }
            }

            return true;
        }

        internal static bool AnyConditionalVariablesFailed(MatchEntity selfEntity, StateInformation stateInformation, List<ConditionalVariable> conditions)
        {
            return !AllConditionalVariablesPassed(selfEntity, stateInformation, conditions);
        }
        
        public static ICardCache GetCardCache()
        {
            if (MatchLogic.Utils.ServiceLocator.Instance.TryGetService<ICardCache>(out var service))
            {
                return service;
            }
            // When no cache service is registered, a new adapter is returned on every call.
            return new CardCacheAdapter();
        }
    }
}
