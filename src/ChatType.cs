/*
 * String markers for chat types A, F, G, Q, P and W; the W marker has a space between its
 * parentheses.
 */
namespace MHFSCV
{
    public class ChatType
    {
        public static string TYPE_A = "(A)";
        public static string TYPE_F = "(F)";
        public static string TYPE_G = "(G)";
        public static string TYPE_Q = "(Q)";
        public static string TYPE_P = "(P)";
        public static string TYPE_W = "( )";

    }
}
