namespace NORLEVEL
{
    public static class Utils
    {
        /// <summary>
        /// Returns the message ending with exactly one dot, for the error text blocks.
        /// </summary>
        public static string StringEndsWithDot(string message)
        {
            if (string.IsNullOrEmpty(message))
                return message ?? string.Empty;

            message = message.TrimEnd();
            return message.EndsWith(".") ? message : message + ".";
        }
    }
}
