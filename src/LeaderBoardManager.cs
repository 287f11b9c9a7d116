using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fills the leaderboard panel's two lists, the top players and the players around this one, with
/// one card per entry from the server.
/// </summary>
public static class LeaderBoardManager
{
    public static void FillLeaderBoard()
    {
        DataManager.Instance.GetLeaderBoard(entries =>
            Fill(InGameGuiManager.Instance.LeaderBoardContent, entries, true));
    }

    public static void FillMyLeaderBoard()
    {
        DataManager.Instance.GetMyLeaderBoard(entries =>
            Fill(InGameGuiManager.Instance.MyLeaderBoardContent, entries, false));
    }

    private static void Fill(GameObject content, List<LeaderBoard> entries, bool topList)
    {
        foreach (Transform child in content.transform)
        {
            Object.Destroy(child.gameObject);
        }

        for (var i = 0; i < entries.Count; i++)
        {
            // The first three of the top list get their own card; the near-me list has one kind.
            var prefab = !topList
                ? GameConstants.Instance.LeaderBoardNearMeRanksCard
                : i < 3
                    ? GameConstants.Instance.LeaderboardTopRanksCard
                    : GameConstants.Instance.LeaderBoardCard;

            var card = Object.Instantiate(prefab, content.transform).GetComponent<LeaderBoardCard>();
            card.name.GetComponent<Text>().text = entries[i].Name;
            card.rank.GetComponent<Text>().text = entries[i].Rank.ToString();
            card.stage.GetComponent<Text>().text = entries[i].Score.ToString();

            if (entries[i].IsMe)
            {
                card.GetComponent<Image>().sprite = GameConstants.Instance.MyCardLeaderBoardCardSprite;
            }
        }
    }
}
