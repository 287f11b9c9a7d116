/// <summary>
/// One saved unit. A value type, so an equal new entry finds and removes the saved one.
/// </summary>
public struct UnitInfoHolder
{
    public GameConstants.UnitTypes Type;
    public int Level;
    public int TileIndex;
}
