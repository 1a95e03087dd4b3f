/*
 * Account deletion outcomes, including one where B2C removal succeeded but the database delete
 * failed.
 */
namespace TorreVia.Common.Constants
{
    public enum DeleteAccountResult
    {
        Successfull,
        DeleteFromB2CFailed,
        DeleteFromDBFailedButB2CRemoved
    }
}
