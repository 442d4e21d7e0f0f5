/*
 * Data holder for a customer: an integer id, names, an app GUID and several connection strings
 * such as Href, WebProtocol and MobileAppPath, each kept as a separate value.
 */
namespace elraLor
{
    public class Customer
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string AppGUID { get; set; }

        public string Href { get; set; }

        public string FriendlyName { get; set; }

        public string WebProtocol { get; set; }

        public string MobileAppPath { get; set; }

        public string NetCore { get; set; }

    }
}
