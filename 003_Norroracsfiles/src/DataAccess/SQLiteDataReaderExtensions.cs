using System.Data.SQLite;

namespace NorroRa.DataAccess
{
    public static class SQLiteDataReaderExtensions
    {
        /// <summary>
        /// Gets the string of the column, or null when the column is NULL.
        /// </summary>
        public static string GetStringOrDefault(this SQLiteDataReader reader, int ordinal)
        {
            // GetString throws on NULL, so this check must come first for nullable text columns.
            if (reader.IsDBNull(ordinal))
            {
                return null;
            }

            return reader.GetString(ordinal);
        }
    }
}
