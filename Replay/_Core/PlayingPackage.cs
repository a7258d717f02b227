/*
 * Playback cursor over one loaded ReplayInfo, holding the current tile and key indices that
 * callers advance with NextTile and NextKey. Reading Tile or Key past the end gives a default
 * struct instead of throwing. The setters write at the current index, so they throw once it has
 * passed the end.
 */
using Replay._Core.SaveLoad;

namespace Replay._Core
{
    public class PlayingPackage
    {
        private ReplayInfo m_info;
        private string m_filepath;

        private int m_tileindex;
        private int m_keyindex;

        private PlayingPackage() { }
        internal PlayingPackage(string file_path, ReplayInfo info) 
        {
            m_filepath = file_path;
            m_info = info;

            m_tileindex = 0;
            m_keyindex = 0;
        }

        public ReplayInfo Info => m_info;

        public int TileIndex { get => m_tileindex; set => m_tileindex = value; }
        public int KeyIndex { get => m_keyindex; set => m_keyindex = value; }

        public TileInfo Tile
        {
            get => m_tileindex >= m_info.Tiles.Length ? new() : m_info.Tiles[m_tileindex];
            set => m_info.Tiles[m_tileindex] = value;
        }
        public KeyInfo Key
        {
            get => m_keyindex >= m_info.Keys.Length ? new() : m_info.Keys[m_keyindex];
            set => m_info.Keys[m_keyindex] = value;
        }

        public string FilePath => m_filepath;




        /// <summary>
        /// True once the index has reached or passed the array's length.
        /// </summary>
        public bool TileSafe() => m_tileindex >= m_info.Tiles.Length;
        public bool KeySafe() => m_keyindex >= m_info.Keys.Length;


        public bool NextTile()
        {
            if (m_tileindex >= m_info.Tiles.Length) return false;
            m_tileindex++;
            return true;
        }

        public bool NextKey()
        {
            // The step from the last element to Length still returns true, so the index can equal
            // Length, where Key gives a default value.
            if (m_keyindex >= m_info.Keys.Length) return false;
            m_keyindex++;
            return true;
        }
    }
}
