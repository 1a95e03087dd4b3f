/*
 * Modes of the user dialog: Info (0, the default), Delete or Transfer.
 */
namespace TorreVia.Common.Constants
{
    public enum EUserDialogMode
    {
        Info,
        Delete,
        Transfer
    }
}
