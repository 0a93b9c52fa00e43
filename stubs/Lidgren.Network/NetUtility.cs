// Small replacement of Lidgren.Network: NetUtility.
namespace Lidgren.Network
{
    public static class NetUtility
    {
        public static void Sleep(int milliseconds)
        {
            System.Threading.Thread.Sleep(milliseconds);
        }
    }
}
