/// <summary>
/// A bought item: a tile (name "Tile", level = tile index) or a card level ("BuyButton" or
/// "BuyButtonShield", level = card level).
/// </summary>
public class UserItem
{
    public int level;
    public string name;
}
