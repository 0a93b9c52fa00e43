// Stand-in for the purchase arguments of the in-app-purchase service of the mobile build.
namespace Gravity.Platform
{
    public class PurchaseArgs
    {
        public string productID;
    }
}
