namespace GameDB
{
    /// <summary>
    /// Constants shared by the game data.
    /// </summary>
    public class GameConstants
    {
        /// <summary>
        /// GdItem.itemType values.
        /// </summary>
        public enum ItemType
        {
            dailyDungeonTicket = 9,
        }
    }
}
