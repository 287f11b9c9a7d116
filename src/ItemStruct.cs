/*
 * Holds a list of Item values as one struct value.
 */
using System.Collections.Generic;

public struct ItemStruct
{
    public List<Item> items;
}
