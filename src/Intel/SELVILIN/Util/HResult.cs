/*
 * Classifies an HRESULT by its sign: negative values fail, zero and positive values such as 1
 * succeed, and ToString returns the matching word.
 */
namespace Intel.SELVILIN.Util
{
    public class HResult
    {
        private const string HRSUCCESSFUL = "succeeded";
        private const string HRFAILED = "failed";

        public static bool Succeeded(int HResInt)
        {
            return (HResInt >= 0);
        }

        public static bool Failed(int HResInt)
        {
            return (HResInt < 0);
        }

        public static string ToString(int HResInt)
        {
            if (HResInt >= 0)
                return HRSUCCESSFUL;

            return HRFAILED;
        }
    }    
}
