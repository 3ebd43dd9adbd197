// Stand-in for the host client's framework: its error log.
using System;

namespace hs_client_framework
{
    public static class CLog
    {
        public static void logError(string _text)
        {
            Console.Error.WriteLine(_text);
        }
    }
}
