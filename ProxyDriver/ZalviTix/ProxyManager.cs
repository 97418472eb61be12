using CylaLia.LabelsService.ProxyConnector;
using System.Collections.Concurrent;

namespace ZalviTix
{
    /// <summary>
    /// Keeps one connector to the CT Labels Service hub for each address.
    /// </summary>
    public class ProxyManager
    {
        public static ProxyManager Manager { get; } = new ProxyManager();

        private readonly ConcurrentDictionary<string, ILabelsProxyConnector> connections = new ConcurrentDictionary<string, ILabelsProxyConnector>();

        public ILabelsProxyConnector GetConnection(string address)
        {
            // GetOrAdd keeps one connector per address, though the factory may run more than once
            // when calls race.
            return connections.GetOrAdd(address, a => new LabelsProxyConnector(a));
        }
    }
}
