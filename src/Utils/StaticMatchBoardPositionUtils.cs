/*
 * Instance wrapper over the static MatchUtils board-position helpers, so code can take an
 * IMatchBoardPositionUtils and be handed another implementation. Each method forwards its
 * arguments unchanged to the MatchUtils method of the same name and returns that result. It adds
 * no checks or state of its own, so its answers are exactly those of MatchUtils.
 */
using System.Collections.Generic;

namespace MatchLogic.Utils
{
    public class StaticMatchBoardPositionUtils : IMatchBoardPositionUtils
    {
        public bool IsOutOfPlay(BoardPos currentPos)
        {
            return MatchUtils.IsOutOfPlay(currentPos);
        }

        public bool IsPosPrivate(BoardPos thisPos)
        {
            return MatchUtils.IsPosPrivate(thisPos);
        }

        public bool IsHandOrPrize(BoardPos thisPos)
        {
            return MatchUtils.IsHandOrPrize(thisPos);
        }

        public bool IsPrizeOrDeck(BoardPos thisPos)
        {
            return MatchUtils.IsPrizeOrDeck(thisPos);
        }

        public bool IsDeck(BoardPos thisPos)
        {
            return MatchUtils.IsDeck(thisPos);
        }

        public bool IsHand(BoardPos thisPos)
        {
            return MatchUtils.IsHand(thisPos);
        }

        public bool IsPrize(BoardPos thisPos)
        {
            return MatchUtils.IsPrize(thisPos);
        }

        public bool IsHiddenPending(BoardPos thisPos)
        {
            return MatchUtils.IsHiddenPending(thisPos);
        }

        public bool IsMovePrivate(BoardPos prevPos, BoardPos currentPos)
        {
            // Arguments keep their order, previous position first; swapping them would change what
            // MatchUtils tests.
            return MatchUtils.IsMovePrivate(prevPos, currentPos);
        }

        public bool IsNotCard(BoardPos thisPos)
        {
            return MatchUtils.IsNotCard(thisPos);
        }

        public bool IsPlayer1Pos(BoardPos thisPos)
        {
            return MatchUtils.IsPlayer1Pos(thisPos);
        }

        public BoardPos GetBoardPosFromEntityPos(EntityPosition entityPos, bool isPlayer1)
        {
            // The player flag is passed through as given; this class does not work it out from the
            // board.
            return MatchUtils.GetBoardPosFromEntityPos(entityPos, isPlayer1);
        }

        public List<MatchEntity> GetEntities(BoardPos pos, StateInformation stateInformation)
        {
            // The list comes straight from MatchUtils, so whether it is shared or new depends on
            // that method.
            return MatchUtils.GetEntities(pos, stateInformation);
        }
    }
}
