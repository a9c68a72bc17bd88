/*
 * Executes a QueryObject's text with its command type on a new SQL Server connection and returns
 * the result rows as a DataTable.
 */
using System.Data;
using System.Data.SqlClient;

namespace DataAccess
{
    /// <summary>
    /// Runs queries on SQL Server.
    /// </summary>
    public class QueryDAL
    {
        private readonly string connectionString;

        public QueryDAL(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DataTable GetData(QueryObject queryObject)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand(queryObject.Query, connection) { CommandType = queryObject.CommandType })
            using (var adapter = new SqlDataAdapter(command))
            {
                var table = new DataTable();
                // Fill opens the closed connection itself and closes it again afterwards, and the
                // using blocks then dispose the adapter, command and connection.
                adapter.Fill(table);
                return table;
            }
        }
    }
}
