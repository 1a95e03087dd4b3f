namespace TorreVia.Common.Constants
{
    /// <summary>
    /// Unknown is 0, so a toggle the server never sent defaults to Unknown.
    /// </summary>
    public enum EToggleStatus
    {
        Unknown,
        Active,
        Inactive,
        // The login screen's name for a feature the server did not report (as App treats Unknown).
        NotActive = Unknown
    }
}
