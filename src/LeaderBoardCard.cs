/*
 * Holds references to one leaderboard entry's name, rank and stage objects.
 */
using UnityEngine;
using UPersian.Components;

public class LeaderBoardCard : MonoBehaviour
{
    public GameObject name;
    public GameObject rank;
    public GameObject stage;
}
