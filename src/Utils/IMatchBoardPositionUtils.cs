/*
 * Declares board-position queries: boolean tests that classify one BoardPos, one test on a move
 * between two positions, a conversion from an EntityPosition plus a player flag, and a lookup of
 * entities at a position from StateInformation.
 */
using System.Collections.Generic;

namespace MatchLogic.Utils;

public interface IMatchBoardPositionUtils
{
    public bool IsOutOfPlay(BoardPos currentPos);
    public bool IsPosPrivate(BoardPos thisPos);
    public bool IsHandOrPrize(BoardPos thisPos);
    public bool IsPrizeOrDeck(BoardPos thisPos);
    public bool IsDeck(BoardPos thisPos);
    public bool IsHand(BoardPos thisPos);
    public bool IsPrize(BoardPos thisPos);
    public bool IsHiddenPending(BoardPos thisPos);
    public bool IsMovePrivate(BoardPos prevPos, BoardPos currentPos);
    public bool IsNotCard(BoardPos thisPos);
    public bool IsPlayer1Pos(BoardPos thisPos);
    public BoardPos GetBoardPosFromEntityPos(EntityPosition entityPos, bool isPlayer1);
    public List<MatchEntity> GetEntities(BoardPos pos, StateInformation stateInformation);
}
