/*
 * Builds a SQLite connection string whose data source is the named profile's database file, as
 * ProfileRepository locates it.
 */
using System.Data.SQLite;

namespace NorroRa.DataAccess
{
    public static class ConnectionStringBuilder
    {
        public static string GetDefaultConnectionString(string profileName)
        {
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder
            {
                DataSource = ProfileRepository.GetProfilePath(profileName)
            };

            return builder.ConnectionString;
        }
    }
}
