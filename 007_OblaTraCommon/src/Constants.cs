/*
 * Separators placed between a schema name and an object name, for each database engine.
 */
namespace OblaTra.Common
{
    public static class Constants
    {
        public const string SQLITE_SCHEMA_SEPARATOR = "__";
        public const string POSTGRESQL_SCHEMA_SEPARATOR = ".";
    }
}
