// The exception every part of the program throws, and the static handler that reports caught ones.
using System;
using System.Diagnostics;

namespace BrainTrainer
{
    public class Tiger_Generic_Exception : Exception
    {
        public Tiger_Generic_Exception(string sMessage)
            : base(sMessage)
        {
        }
    }

    public static class Tiger_Error_Handler
    {
        public static void HandleException(Exception hException)
        {
            Debug.WriteLine(hException.ToString());
            Console.Error.WriteLine(hException.ToString());
        }
    }
}
