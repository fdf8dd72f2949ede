using Microsoft.Xna.Framework;

namespace OverscanSniperHD
{
    /// <summary>
    /// Names of the local logical gamers. When adding multiplayer code, it is
    /// strongly recommended that you reference these values rather than
    /// hardcoding 0, 1, 2, 3 anywhere, since that makes your code more flexible.
    /// </summary>
    public enum LogicalGamerIndex
    {
        /// <summary>
        /// Members take implicit values 0 to 3 in declaration order, so reordering changes their
        /// numbers.
        /// </summary>
        One, Two, Three, Four
    };
}
