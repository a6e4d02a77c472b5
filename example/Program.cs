/*
 * Example host program for VALTARA: connects a Scale on the port and baud rate given on the
 * command line, shows its readings and sells on each line typed; an empty line ends it.
 *   mono VALTARA.Example.exe PORT BAUD
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace VALTARA.Example
{
    /// <summary>
    /// Runs a console host around one Scale on a single dispatcher thread. Main wires the handlers,
    /// starts initialization with the port and baud rate parsed from the arguments, and runs the
    /// dispatcher until shutdown. After a successful initialization, the handler reads the firmware
    /// and sets item 1 as a by-weight item. It then starts a database test and a background reader
    /// thread. Each non-empty line posts a sale of item 1, and an empty line or end of input posts
    /// disposal and shutdown. Main returns 0 normally, 1 when initialization fails and 2 for a
    /// wrong argument count.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: VALTARA.Example PORT BAUD");
                return 2;
            }

            // Captured before the loop starts, so the reader thread can post sales and shutdown to
            // the thread that runs Dispatcher.Run.
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            Scale scale = new Scale();
            int exitCode = 0;

            scale.InitializationCompleted += (sender, e) =>
            {
                if (!e.Result.Ok)
                {
                    Console.WriteLine("Scale not connected: " + e.Result.ErrorMessage);
                    exitCode = 1;
                    scale.Dispose();
                    dispatcher.InvokeShutdown();
                    return;
                }

                FirmwareInfo firmware = scale.GetFirmwareInfo();
                Console.WriteLine("Firmware {0} of {1:d}, {2} accesses", firmware.FirmwareVersion, firmware.FirmwareDate, firmware.AccessCount);
                scale.SetItem(1, SaleType.ByWeight, 250, false, 0, "Apples");

                TestLocalConnection database = new TestLocalConnection();
                database.TestLocalConnectionCompleted += (s, result) => Console.WriteLine("Database: " + (result.Ok ? "ok" : result.TypeError.ToString()));
                database.TestAsync();

                Console.WriteLine("Type a line to sell, an empty line to end.");
                new Thread(() =>
                {
                    string line;
                    while (!string.IsNullOrEmpty(line = Console.ReadLine()))
                    {
                        // The sale is posted to the dispatcher thread instead of being called from
                        // this reader thread.
                        dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => scale.SaleAsync(1)));
                    }
                    dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        scale.Dispose();
                        dispatcher.InvokeShutdown();
                    }));
                }) { IsBackground = true }.Start();
            };

            scale.Refresh += (sender, e) =>
            {
                DisplayInfo info = e.DisplayInfo;
                Console.WriteLine(info.Ok
                    ? string.Format("Weight {0:0.000} kg  Price {1:0.00}  Import {2:0.00}", info.Weight, info.Price, info.Import)
                    : "Reading failed: " + info.ErrorMessage);
            };

            scale.SaleCompleted += (sender, e) =>
            {
                SaleResult sale = e.Result;
                Console.WriteLine(sale.Ok
                    ? string.Format("Sale ok: transaction {0}, {1:0.000} kg at {2:0.00}, import {3:0.00}, {4}", sale.Transaction.IdTransaction,
                        sale.Transaction.Weight, sale.Transaction.Price, sale.Transaction.Import, sale.Transaction.Date)
                    : "Sale failed: " + sale.ErrorMessage);
            };

            scale.Initialize(int.Parse(args[0]), int.Parse(args[1]));
            // This blocks until a handler calls InvokeShutdown, so exitCode already holds its
            // final value when it is returned.
            Dispatcher.Run();
            return exitCode;
        }
    }
}
