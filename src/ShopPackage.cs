namespace Models
{
    /// <summary>
    /// A gem package of the shop as the server lists it; type 1 is a discounted package sold at
    /// offPrice.
    /// </summary>
    public class ShopPackage
    {
        public string sku;
        public string name;
        public int gem;
        public int price;
        public int offPrice;
        public int type;
        public int picIndex;
        public int order;
        public bool isActive;
    }
}
