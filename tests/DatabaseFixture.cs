using System;
using MySql.Data.MySqlClient;
using Xunit;
using ZenraTec;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// Starts the database as an install does: DeleteMysqlUser, then CreateMysqlUser with the root
    /// password that stubs/mysql-server.sh gave root.
    /// </summary>
    public class DatabaseFixture
    {
        public static readonly string RootPassword = Environment.GetEnvironmentVariable("SECURITY_DB_ROOT_PASSWORD") ?? "root_pass";

        public DatabaseFixture()
        {
            DBConnect.DeleteMysqlUser(out bool deleted);
            DBConnect.CreateMysqlUser(RootPassword, out bool created);
            Assert.True(created, "CreateMysqlUser failed: is stubs/mysql-server.sh run?");
        }

        /// <summary>Runs SQL as the product's database user and returns the first column of the first row.</summary>
        public static object Sql(string database, string sql, params object[] values)
        {
            using (var connection = new MySqlConnection("SERVER=localhost;DATABASE=" + database + ";UID=USBPDH_MYSQL;PASSWORD=DB_PASSWORD_PLACEHOLDER;"))
            {
                connection.Open();
                var command = new MySqlCommand(sql, connection);
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                return command.ExecuteScalar();
            }
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture> { }
}
