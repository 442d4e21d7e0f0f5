/*
 * Checks whether an address can be reached by opening it with WebClient: success returns true, and
 * any exception returns false.
 */
namespace elraLor
{
    public static class DetectNetwork
    {
        public static bool IsOnline(string address)
        {
            try
            {
                using (var client = new System.Net.WebClient())
                using (client.OpenRead(address))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
