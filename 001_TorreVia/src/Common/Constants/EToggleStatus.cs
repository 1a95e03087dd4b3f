namespace TorreVia.Common.Constants
{
    public enum EToggleStatus
    {
        Unknown,
        Active,
        Inactive
    }
}
