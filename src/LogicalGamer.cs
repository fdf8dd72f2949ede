/*
 * Maps logical gamer slots to controller indices through one shared table that starts as the
 * identity mapping, and setting a slot changes it for every later caller.
 */
using System;
using Microsoft.Xna.Framework;

namespace OverscanSniperHD
{
    /// <summary>
    /// Helper class for storing state of the multiplayer selection screen.
    /// </summary>
    public static class LogicalGamer
    {
        private static readonly PlayerIndex[] playerIndices = 
        {
            PlayerIndex.One,
            PlayerIndex.Two,
            PlayerIndex.Three,
            PlayerIndex.Four
        };

        public static PlayerIndex GetPlayerIndex(LogicalGamerIndex index)
        {
            // The enum value is used directly as an array position, so any value outside 0 to 3
            // throws.
            return playerIndices[(int)index];
        }

        public static void SetPlayerIndex(LogicalGamerIndex gamerIndex, PlayerIndex playerIndex)
        {
            playerIndices[(int)gamerIndex] = playerIndex;
        }
    }
}
