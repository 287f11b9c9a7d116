/*
 * Plain data holder with one public string and no behavior.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
public class Item
{

    /// <summary>
    /// Being public, Newtonsoft.Json serializes this field by default.
    /// </summary>
    public string item;
}
