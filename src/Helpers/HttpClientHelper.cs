/*
 * Holds a single process-wide HttpClient, and GetClient returns that same instance to every
 * caller.
 */
using System.Net.Http;

namespace elraLor.Helpers
{
    public static class HttpClientHelper
    {
        public static readonly HttpClient client = new HttpClient();

        public static HttpClient GetClient()
        {
            return client;
        }
    }
}
