/// <summary>
/// A tile entry of the player's board as ServerManager.SetTile sends it; no member is read.
/// </summary>
public class UserTile
{
}
