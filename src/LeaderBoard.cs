/// <summary>
/// One leaderboard entry: the player's name, rank and stage reached (Score); IsMe marks the
/// asking player.
/// </summary>
public class LeaderBoard
{
    public string Name;
    public int Rank;
    public int Score;
    public bool IsMe;
}
