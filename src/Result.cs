/*
 * Process-wide static status shared across the program: error text, received data, a progress
 * value and three flags.
 */
namespace EllaLix
{
    internal class Result
    {
        public static string ERROR = "";

        public static string RECEIVE_DATA = "";

        public static bool CLOSE_CONNECTING_FORM = false;

        public static bool UPDATE_STATUS = false;

        public static int PROGRESS_VALUE = 0;

        public static bool CONNECT_STATUS = false;
    }
}
