/*
 * A lazily loaded singleton holding the store's product list, persisted under one fixed storage
 * key. GetInstance loads it on first use and falls back to an empty catalog, then keeps it in a
 * static field. SetInstance replaces that instance and saves it. AddProduct inserts or updates
 * entries by product id but does not save them; Save must be called to persist changes.
 */
using System;

public sealed class ProductCatalog
{
    [Singleton]
    private static ProductCatalog instance;

    /// <summary>
    /// Starts as an empty array, and Reset restores that. FindProduct and AddProduct read its
    /// Length directly.
    /// </summary>
    [StringKey("rgProducts")]
    public StoreProductInfo[] products = new StoreProductInfo[0];

    public void Save()
    {
        AppEnvironment.SavePersistent<ProductCatalog>(this, StringTable.GetString(-474622181));
    }

    public static ProductCatalog GetInstance()
    {
        if (instance == null)
        {
            // If nothing loads, an empty catalog is used. It is not written to storage until Save
            // or SetInstance runs.
            instance = AppEnvironment.LoadPersistent<ProductCatalog>(StringTable.GetString(-474622181));
            if (instance == null)
            {
                instance = new ProductCatalog();
            }
        }
        return instance;
    }

    public static void SetInstance(ProductCatalog catalog)
    {
        // A null catalog is ignored, so the current instance stays in place and nothing is saved.
        if (catalog != null)
        {
            instance = catalog;
            instance.Save();
        }
    }

    public void Reset()
    {
        products = new StoreProductInfo[0];
    }

    public StoreProductInfo FindProduct(string productId)
    {
        StoreProductInfo found = null;
        for (int i = 0; i < products.Length; i++)
        {
            StoreProductInfo product = products[i];
            // This is a linear search returning the first match by ordinal string equality. A null
            // productId matches a product whose ProductId is also null.
            if (product.ProductId == productId)
            {
                found = product;
                break;
            }
        }
        return found;
    }

    public void AddProduct(string productId, string currency, string price, string formattedPrice)
    {
        StoreProductInfo[] list = products;
        StoreProductInfo product = FindProduct(productId);
        // A new id grows the array by one. For example, with 2 products a new id gives a 3-element
        // array with the new entry at index 2. An existing id is updated in place, and products
        // keeps the same array.
        if (product == null)
        {
            product = new StoreProductInfo();
            list = new StoreProductInfo[products.Length + 1];
            Array.Copy(products, list, products.Length);
            list[products.Length] = product;
        }
        product.ProductId = productId;
        product.Currency = currency;
        product.FormattedPrice = formattedPrice;
        product.Price = price;
        // The field is reassigned only after every value is set. On the update path it is
        // reassigned to the same array.
        products = list;
    }
}
