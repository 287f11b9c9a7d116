namespace particles.Purchase.Bazaar
{
    /// <summary>
    /// A product of the Cafe Bazaar inventory, as PurchaseManager keeps it.
    /// </summary>
    public class BazarInfo
    {
        public string description;
        public string price;
        public string title;
        public string type;
        public string productId;
    }
}
