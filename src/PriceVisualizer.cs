using UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds one item's price and the references to its price label and purchase button, which other
/// code sets and reads.
/// </summary>
public class PriceVisualizer : MonoBehaviour
{
    [SerializeField] private GameObject priceText;
    [SerializeField] private GameObject purchaseButton;
    
    private int _price;
    private UserItem _item;
    
    public GameObject PriceText => priceText;

    public GameObject PurchaseButton => purchaseButton;
    
    public int Price
    {
        get => _price;
        set => _price = value;
    }
    
    public UserItem Item
    {
        get => _item;
        set => _item = value;
    }
}
