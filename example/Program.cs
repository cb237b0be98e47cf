/*
 * Starts the library's warm-up and polls until it is ready. It then reads a printer's settings,
 * sets the orientation and copies from the command-line arguments, and prints the settings again.
 * A spooler failure is reported on stderr with exit code 1.
 */
using System;
using System.ComponentModel;
using System.Threading;
using WELROFEN.SpreadDXNet;

namespace WELROFEN.SpreadDXNet.Example
{
    /// <summary>
    /// Usage: Example.exe PRINTER ORIENTATION COPIES. Warms the library up, then shows the
    /// printer's settings before and after changing its orientation and copies.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            IWarmUp warmUp = new WarmUp();
            warmUp.Start();
            // There is no time limit, so this loops for as long as IsReady stays false.
            while (!warmUp.IsReady())
            {
                Thread.Sleep(10);
            }
            Console.WriteLine("Warm-up ready after {0} ms{1}", warmUp.Milliseconds(), warmUp.Error() == "" ? "" : ": " + warmUp.Error());

            string printer = args[0];
            try
            {
                DEVMODE devMode = new PrinterSettings().GetPrinterSettings(printer);
                Print("Before", devMode);

                devMode.dmOrientation = short.Parse(args[1]);
                devMode.dmCopies = short.Parse(args[2]);
                // Passes false for the flag that the tests set to true in their dialog case.
                new PrinterSettings().ChangePrinterSettings(printer, devMode, false);

                // Reads again through a fresh instance, so the output shows what was actually
                // stored.
                Print("After", new PrinterSettings().GetPrinterSettings(printer));
                return 0;
            }
            catch (Win32Exception e)
            {
                Console.Error.WriteLine("{0}: {1} (error {2})", printer, e.Message, e.NativeErrorCode);
                return 1;
            }
        }

        private static void Print(string when, DEVMODE devMode)
        {
            Console.WriteLine("{0}: {1}, orientation {2}, paper size {3}, copies {4}",
                              when, devMode.dmDeviceName, devMode.dmOrientation, devMode.dmPaperSize, devMode.dmCopies);
        }
    }
}
