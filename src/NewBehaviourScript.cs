/*
 * Builds three Item objects named item0 to item2, wraps them in an ItemStruct and prints the
 * Json.NET serialization to the console.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class NewBehaviourScript : MonoBehaviour
{
    private void Start()
    {

        //JSON Convertion Test

        List<Item> items = new List<Item>();

        for (int i = 0; i < 3; i++)
        {
            Item item = new Item();
            item.item = "item" + i;
            items.Add(item);
        }

        ItemStruct itemStruct = new ItemStruct();
        itemStruct.items = items;

        print(JsonConvert.SerializeObject(itemStruct));
    }
}
