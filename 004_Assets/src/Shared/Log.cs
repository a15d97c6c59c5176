/*
 * Error and Debug take a message with format arguments and return without using them.
 */
namespace RentaLia.Server.Shared
{
	using System.Diagnostics;

    public static class Log
    {
        public static void Error(string message, params object[] args)
        {
        }

        public static void Debug(string message, params object[] args)
        {
        }
    }
}
