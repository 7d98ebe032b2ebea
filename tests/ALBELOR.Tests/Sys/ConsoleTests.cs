using System.IO;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    public class ConsoleTests
    {
        [Test]
        public void WriteLineGoesToTheLogFileOnceCreated()
        {
            var dir = Path.Combine(Path.GetTempPath(), "cnt-" + Path.GetRandomFileName());
            var log = Path.Combine(dir, "logs", "service.log");
            try
            {
                // Create also makes the missing logs directory.
                ALBELOR.Console.Create(log);
                ALBELOR.Console.WriteLine("first line");
                ALBELOR.Console.Close();
                ALBELOR.Console.WriteLine("after close");

                // Close writes "close console log" as the last line. Nothing written after Close
                // reaches the file.
                CollectionAssert.AreEqual(new[] { "first line", "close console log" }, File.ReadAllLines(log));
            }
            finally
            {
                // On success Close runs a second time here, so it must accept an already closed
                // log.
                ALBELOR.Console.Close();
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
        }
    }
}
