/*
 * Holds played games, newest first, read from the GameList setting on construction. AddItem
 * changes only the list in memory; Save stores a copy of the list under that key and persists the
 * settings. Games loaded or saved get m_IsSave set.
 */
using System.Collections.Generic;

namespace ObnoVia
{
    /// <summary>
    /// 玩过的游戏，最近的在前
    /// </summary>
    public class GameInfos : List<GameInfo>
    {
        private const string SaveKey = "GameList";

        public GameInfos()
        {
            List<GameInfo> saved = Config.Get(SaveKey) as List<GameInfo>;
            if (saved != null)
            {
                AddRange(saved);
                MarkSaved();
            }
        }

        public void AddItem(GameInfo game)
        {
            Insert(0, game);
        }

        public void Save()
        {
            MarkSaved();
            Config.Set(SaveKey, new List<GameInfo>(this));
            Config.Save();
        }

        private void MarkSaved()
        {
            foreach (GameInfo game in this)
            {
                game.m_IsSave = true;
            }
        }
    }
}
