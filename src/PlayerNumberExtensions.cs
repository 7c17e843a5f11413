namespace MatchLogic
{
    public static class PlayerNumberExtensions
    {
        /// <summary>
        /// Returns the other player number.
        /// </summary>
        /// <param name="player">A player number.</param>
        public static PlayerNumber OtherPlayer(this PlayerNumber player) => player == PlayerNumber.Player1 ? PlayerNumber.Player2 : player == PlayerNumber.NONE ? PlayerNumber.NONE : PlayerNumber.Player1;
    }
}
