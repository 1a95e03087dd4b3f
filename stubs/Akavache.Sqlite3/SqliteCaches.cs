// Stand-in for Akavache.Sqlite3: the SQLite cache types, which the Android project only names (typeof)
// so that the linker keeps them. The caches themselves are BlobCache's (stubs/Akavache.Core).
namespace Akavache.Sqlite3
{
    public class SQLitePersistentBlobCache { }

    public class SQLiteEncryptedBlobCache { }
}
