/*
 * Reads the connection string named CommonConnectionString from the application's
 * connectionStrings configuration section.
 */
using System.Configuration;

namespace DataAccess
{
    public static class AppConfig
    {
        public static string CommonConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["CommonConnectionString"].ConnectionString; }
        }
    }
}
