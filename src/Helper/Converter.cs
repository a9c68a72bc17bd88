namespace DorbeLix.Helper
{
    /// <summary>
    /// Reads setting values; a missing or unreadable value gives 0 or false.
    /// </summary>
    public static class Converter
    {
        public static int convertToInteger(string value)
        {
            int.TryParse(value, out int result);
            return result;
        }

        public static bool convertToBoolean(string value)
        {
            bool.TryParse(value, out bool result);
            return result;
        }
    }
}
