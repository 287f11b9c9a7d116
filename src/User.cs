using System.Collections.Generic;

/// <summary>
/// The player as the server's Login answers it; Score is the stage reached.
/// </summary>
public class User
{
    public string Name;
    public int Coin;
    public int Gem;
    public int Score;
    public List<UnitInfoHolder> UnitInfos;
    public List<UserItem> UserItems;
    public int testGroup;
}
