/*
 * Tests PrinterSettings against three printers named in WINSPOOL_PRINTERS. Each test reads a
 * printer's defaults, and the change tests apply Landscape and write it back. They then read it
 * again to check which fields were kept and which came from the printer.
 */
using System;
using System.ComponentModel;
using WELROFEN.SpreadDXNet;
using Xunit;

namespace WELROFEN.SpreadDXNet.Tests
{
    /// <summary>
    /// Runs PrinterSettings against the stand-in spooler in stubs/winspool; each test has a
    /// printer of its own, since the spooler keeps per-user defaults for the whole process.
    /// </summary>
    public class PrinterSettingsTests
    {
        static PrinterSettingsTests()
        {
            // Runs before any test, so every read sees exactly these three names; any other name,
            // such as Nowhere, is unknown.
            Environment.SetEnvironmentVariable("WINSPOOL_PRINTERS", "Read;Change;Dialog");
        }

        /// <summary>
        /// Changes three fields and leaves paper size and device name as they were read, so the
        /// later checks can tell the written fields apart from the kept ones.
        /// </summary>
        private static DEVMODE Landscape(DEVMODE devMode)
        {
            devMode.dmOrientation = 2;
            devMode.dmCopies = 3;
            devMode.dmNup = 4;
            return devMode;
        }

        [Fact]
        public void GetPrinterSettings_ReadsThePrintersDefaults()
        {
            DEVMODE devMode = new PrinterSettings().GetPrinterSettings("Read");

            Assert.Equal("Read", devMode.dmDeviceName);
            Assert.Equal(156, devMode.dmSize);
            Assert.Equal(1, devMode.dmOrientation);
            Assert.Equal(9, devMode.dmPaperSize);
            Assert.Equal(1, devMode.dmCopies);
        }

        [Fact]
        public void ChangePrinterSettings_WritesThePerUserDefault()
        {
            DEVMODE wanted = Landscape(new PrinterSettings().GetPrinterSettings("Change"));
            // The read-back below still reports Change, so the stored name comes from the printer
            // argument, not from this field.
            wanted.dmDeviceName = "ignored";

            Assert.True(new PrinterSettings().ChangePrinterSettings("Change", wanted, false));

            DEVMODE read = new PrinterSettings().GetPrinterSettings("Change");
            Assert.Equal(2, read.dmOrientation);
            Assert.Equal(3, read.dmCopies);
            Assert.Equal(4, read.dmNup);
            // Paper size 9 was never touched by Landscape, so it comes back unchanged from the
            // first read.
            Assert.Equal(9, read.dmPaperSize);
            Assert.Equal("Change", read.dmDeviceName);
            Assert.Equal(156, read.dmSize);
        }

        [Fact]
        public void ChangePrinterSettings_WithDialogOwnedByTheCallersWindow()
        {
            DEVMODE wanted = Landscape(new PrinterSettings().GetPrinterSettings("Dialog"));

            // The extra argument is the owner window handle named in the test; any nonzero value
            // works for the check.
            Assert.True(new PrinterSettings().ChangePrinterSettings("Dialog", wanted, true, 0x1234));

            DEVMODE read = new PrinterSettings().GetPrinterSettings("Dialog");
            Assert.Equal(2, read.dmOrientation);
            Assert.Equal(3, read.dmCopies);
            Assert.Equal(4, read.dmNup);
        }

        [Fact]
        public void UnknownPrinter_ThrowsWin32Exception()
        {
            var error = Assert.Throws<Win32Exception>(() => new PrinterSettings().GetPrinterSettings("Nowhere"));

            // The failure is raised as Win32Exception carrying the spooler's native code, not as a
            // null or empty result.
            Assert.Equal(1801, error.NativeErrorCode);
        }
    }
}
