/*
 * Holds each side's card sprites, indexed by card level minus one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
public class BuyButtonCardAssets : MonoBehaviourSingleton<BuyButtonCardAssets>
{
    public List<Sprite> archerSprites;
    public List<Sprite> shieldSprites;
}
}
