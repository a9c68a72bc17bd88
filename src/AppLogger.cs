using log4net;
using log4net.Config;

[assembly: XmlConfigurator]

namespace DorbeLix
{
    /// <summary>
    /// The log4net logger that every job writes to, configured from the log4net section of App.config.
    /// </summary>
    public static class AppLogger
    {
        public static readonly ILog Logger = LogManager.GetLogger(typeof(AppLogger));
    }
}
