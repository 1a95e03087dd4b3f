/*
 * Keeps the Akavache SQLite blob cache types from being trimmed by the linker, and declares the
 * Preserve attribute that marks types to keep.
 */
using System;
using Akavache.Sqlite3;

namespace TorreVia.Droid
{
    [Preserve]
    public static class LinkerPreserve
    {
        /// <summary>
        /// Only the typeof references matter: they make both types count as used, and the discarded
        /// names are never read.
        /// </summary>
        static LinkerPreserve()
        {
            // native Sqlite3 immplementations
            _ = typeof(SQLitePersistentBlobCache).FullName;
            _ = typeof(SQLiteEncryptedBlobCache).FullName;
        }
    }

    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Enum |
        AttributeTargets.Interface |
        AttributeTargets.Delegate)]
    public class PreserveAttribute : Attribute
    {
        public PreserveAttribute()
        {
        }
    }
}
