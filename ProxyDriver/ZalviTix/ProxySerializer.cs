namespace ZalviTix
{
    /// <summary>
    /// Serializer of the gateway's requests; the driver serializes its items with XmlSerializer itself.
    /// </summary>
    public class ProxySerializer
    {
    }
}
