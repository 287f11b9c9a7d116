// Stand-in for the game's server (not available here): one player, kept in memory and, when the
// server has a players file, in that file.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class Player
    {
        public string DeviceId;
        public string Name;
        public int Coin;
        public int Gem;
        public int Score;
        public JArray UnitInfos = new JArray();
        public JArray UserItems = new JArray();
        public JArray UserTiles = new JArray();
        public HashSet<string> UsedCodes = new HashSet<string>();
        public int testGroup;
    }
}
