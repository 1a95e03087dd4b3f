namespace TorreVia.Common.Constants
{
    /// <summary>
    /// How many of a site's appliances the cloud can reach.
    /// </summary>
    public enum ConnectionState
    {
        NotInstalled = -2,
        Connected = 0,
        PartlyConnected,
        Disconnected
    }
}
