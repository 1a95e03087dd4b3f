/*
 * Lock state: NotLocked is 0 and the default, and ChildLock is 1.
 */
namespace TorreVia.Common.Constants
{
    public enum ELockStatus
    {
        NotLocked,
        ChildLock
    }
}
