/*
 * Shows a message by writing it to the console as one line.
 */
using System;

namespace ALBELOR.Sys
{
    public static class MessageBox
    {
        public static void Show(string message)
        {
            Console.WriteLine(message);
        }
    }
}
