/*
 * Carries the SQL text and command type that QueryDAL.GetData executes.
 */
using System.Data;

namespace DataAccess
{
    public class QueryObject
    {
        public string Query { get; set; }

        public CommandType CommandType { get; set; }
    }
}
