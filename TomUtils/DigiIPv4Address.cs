namespace TomUtils
{
    /// <summary>
    /// The text of an IPv4 address as the unit stores it.
    /// </summary>
    public class DigiIPv4Address
    {
        public DigiIPv4Address(string address)
        {
            IPString = address;
        }

        public string IPString { get; set; }
    }
}
