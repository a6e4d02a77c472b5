/*
 * Runs Scale end to end through its serial port against StandIn running scale.py, with a new
 * device and Scale for each test; after each test the Scale is disposed first, then the device.
 * Connect calls Initialize on StandIn's dispatcher and pumps until InitializationCompleted fires.
 * Every Refresh and StateChanged reading is collected, and WaitForReading pumps until a matching
 * reading is present. device.Send feeds the device a weight, or a command such as off and on. The
 * tests cover authorization, zero, tare, items, configuration, calibration, clock, memory,
 * enabling, disposal, time-outs and sales stored through SqlStandIn.
 */
using System;
using System.Collections.Generic;
using VALTARA;
using Xunit;

namespace VALTARA.Tests
{
    /// <summary>
    /// The Scale jobs through the real Scale and COMPort, against the stand-in scale on port 43
    /// (/dev/ttyS42).
    /// </summary>
    public class ScaleTests : IDisposable
    {
        /// <summary>
        /// Passed to StandIn as text and to Initialize as a number.
        /// </summary>
        private const int PORT = 43;
        private readonly StandIn device;
        private readonly Scale scale;
        /// <summary>
        /// Every Refresh reading, oldest first; WaitForReading searches it.
        /// </summary>
        private readonly List<DisplayInfo> refreshes = new List<DisplayInfo>();
        private readonly List<DisplayInfo> stateChanges = new List<DisplayInfo>();
        /// <summary>
        /// Null until InitializationCompleted fires; Connect waits for it to be set.
        /// </summary>
        private ResultFunction initialization;

        public ScaleTests()
        {
            device = new StandIn("scale.py", PORT.ToString());
            scale = new Scale();
            // Handlers are added before any Initialize, so no event of a test is missed.
            scale.InitializationCompleted += (s, e) => initialization = e.Result;
            scale.Refresh += (s, e) => refreshes.Add(e.DisplayInfo);
            scale.StateChanged += (s, e) => stateChanges.Add(e.DisplayInfo);
        }

        public void Dispose()
        {
            // The Scale goes first, so its port is released before the device is disposed.
            scale.Dispose();
            device.Dispose();
        }

        private void Connect()
        {
            // Initialize runs through StandIn.OnDispatcher. Pump then runs until the result has
            // arrived, and the test fails at the limit of 20.
            StandIn.OnDispatcher(() => scale.Initialize(PORT, 9600));
            Assert.True(StandIn.Pump(() => initialization != null, 20));
            Assert.True(initialization.Ok, initialization.ErrorMessage);
        }

        private DisplayInfo WaitForReading(Func<DisplayInfo, bool> wanted)
        {
            DisplayInfo found = null;
            // FindLast takes the newest match in the whole list, so a reading from before the
            // action also counts. The assignment inside the condition keeps the match for the
            // return.
            StandIn.Pump(() => (found = refreshes.FindLast(r => wanted(r))) != null, 10);
            // Pump's own result is ignored; a time-out shows up as found staying null.
            Assert.NotNull(found);
            return found;
        }

        [Fact]
        public void ConnectsLoadsConfigurationAndPollsTheWeight()
        {
            Connect();
            Assert.True(scale.IsConnected);
            // Initialize is expected to have read the device's configuration already.
            Assert.Equal(2, scale.Configuration.DecimalPoint);
            Assert.Equal(1, scale.Configuration.Capacity);
            Assert.Equal("000000000000", scale.Configuration.MACAdress);

            device.Send("1.250");
            // Waits for the stable flag as well, not only for the weight.
            DisplayInfo reading = WaitForReading(r => r.Weight == 1.25m && r.Flags.HayPesoEstable);
            Assert.True(reading.IsConnected && reading.IsInService);
            // The new weight must also have raised StateChanged.
            Assert.Contains(stateChanges, r => r.Weight == 1.25m);
        }

        [Fact]
        public void ReadsFirmwareInfo()
        {
            Connect();
            FirmwareInfo firmware = scale.GetFirmwareInfo();
            Assert.True(firmware.Ok);
            Assert.Equal("1.05", firmware.FirmwareVersion);
            Assert.Equal(new DateTime(2021, 3, 15, 9, 30, 0), firmware.FirmwareDate);
            // No access has been counted yet on a new device.
            Assert.Equal(0, firmware.AccessCount);
        }

        [Fact]
        public void WritesTheAlphanumericLine()
        {
            Connect();
            Assert.True(scale.SetAlfanumericLine('A').Ok);
            // The bool is expected to choose continuous text: false writes the line, true sets
            // HayTextoContinuoProgramado.
            Assert.True(scale.SetAlfanumericLine("Welcome", false).Ok);
            Assert.True(scale.SetAlfanumericLine("Offers today", true).Ok);
            WaitForReading(r => r.Flags.HayTextoContinuoProgramado);
            // The two-line form is expected to set the second-line flag and clear the continuous
            // one; ClearAlfanumericLine then clears the second line.
            Assert.True(scale.SetAlfanumericLine("Line one", "Line`two").Ok);
            WaitForReading(r => r.Flags.HayTextoSegundaLineaDisplay && !r.Flags.HayTextoContinuoProgramado);
            Assert.True(scale.ClearAlfanumericLine().Ok);
            WaitForReading(r => !r.Flags.HayTextoSegundaLineaDisplay);
        }

        [Fact]
        public void AuthorizesWithIdAndKeyAndCancels()
        {
            Connect();
            // An unknown id is refused with InvalidState and leaves the scale unauthorized.
            PasswordResult wrong = scale.SendAuthorizedId("999");
            Assert.False(wrong.Ok);
            Assert.Equal(TypeScaleError.InvalidState, wrong.Error);
            Assert.False(scale.IsAuthorizedState);

            // A valid id authorizes and returns a three-character RandomKey. The key "12" is then
            // accepted.
            PasswordResult id = scale.SendAuthorizedId("1234");
            Assert.True(id.Ok && id.IsValidPassword && scale.IsAuthorizedState);
            Assert.Equal(3, id.RandomKey.Length);
            Assert.True(scale.SendAuthorizedKey("12").IsValidKey);
            FirmwareInfo access = scale.GetFirmwareInfo();
            // Two accesses are counted by now, and the id is stored zero-padded to seven digits.
            Assert.Equal(2, access.AccessCount);
            Assert.Equal("0001234", access.LastAccessPassword);

            Assert.True(scale.CancelAuthorizedState().Ok);
            Assert.False(scale.IsAuthorizedState);
            // After cancelling, a key sent without a new id is refused with
            // RequisitosEnviarIdSATIncorrectos.
            PasswordResult key = scale.SendAuthorizedKey("12");
            Assert.False(key.IsValidKey);
            Assert.Equal(TypeScaleError.RequisitosEnviarIdSATIncorrectos, key.Error);
        }

        [Fact]
        public void DoesZeroWhileBusyAndRefusesItUnderWeight()
        {
            Connect();
            // 0.004 sent is expected to read as 0.005 once stable.
            device.Send("0.004");
            WaitForReading(r => r.Weight == 0.005m && r.Flags.HayPesoEstable);
            // DoZero returns while the zero is still running. Readings first show DoingZero with
            // an action in progress, then zero with the action finished.
            ResultFunction zero = scale.DoZero();
            Assert.True(zero.Ok, zero.ErrorMessage);
            WaitForReading(r => r.DoingZero && r.Flags.HayAccionEnProgreso);
            WaitForReading(r => r.Weight == 0m && r.Flags.HayPesoCero && !r.Flags.HayAccionEnProgreso);

            // After the zero, readings sit 0.005 below what is sent: 1 reads 0.995, which DoZero
            // refuses as too heavy.
            device.Send("1");
            WaitForReading(r => r.Weight == 0.995m);
            ResultFunction refused = scale.DoZero();
            Assert.False(refused.Ok);
            Assert.Equal(TypeScaleError.PesoExcesivoParaHacerZero, refused.Error);

            // A reading that fails while the zero is in progress is what DoZero returns.
            device.Send("0.1");
            // 0.1 now reads 0.095, light enough to start a zero.
            WaitForReading(r => r.Weight == 0.095m);
            // Disables the scale on the first reading that shows the zero in progress.
            scale.Refresh += (s, e) => { if (e.DisplayInfo.DoingZero) scale.IsEnabled = false; };
            ResultFunction lost = null;
            // DoZero is run on a pool thread because it blocks, and this thread must keep pumping
            // for the readings to arrive. It is expected to return BalanzaNoHabilitada.
            System.Threading.ThreadPool.QueueUserWorkItem(_ => lost = scale.DoZero());
            Assert.True(StandIn.Pump(() => lost != null, 10));
            Assert.Equal(TypeScaleError.BalanzaNoHabilitada, lost.Error);
        }

        [Fact]
        public void TakesAndRemovesWeighedAndNumericTares()
        {
            Connect();
            // Taring with nothing on the scale is refused with TaraConPesoZero.
            TareResult empty = scale.Tare();
            Assert.Equal(TypeScaleError.TaraConPesoZero, empty.Error);

            device.Send("0.5");
            WaitForReading(r => r.Weight == 0.5m && r.Flags.HayPesoEstable);
            // A weighed tare of 0.5 is expected to leave a net reading of 0 with Tara 0.5.
            TareResult weighed = scale.Tare();
            Assert.True(weighed.Ok && weighed.ExistsTare && !weighed.IsNumericTare);
            Assert.Equal(0.5m, weighed.Tare);
            WaitForReading(r => r.Weight == 0m && r.Tara == 0.5m && r.Flags.HayTara);
            // A numeric tare is refused while a weighed tare exists.
            Assert.Equal(TypeScaleError.ExisteTaraPesada, scale.Tare(200, true).Error);
            Assert.True(scale.RemoveTare(false).Ok);

            device.Send("0");
            // Tare(200, true) gives a numeric tare, expected back as 0.2.
            TareResult numeric = scale.Tare(200, true);
            Assert.True(numeric.Ok && numeric.IsNumericTare);
            Assert.Equal(0.2m, numeric.Tare);
            // A numeric tare is removed only with true. Removing again with nothing left reports
            // TaraRequerida.
            Assert.Equal(TypeScaleError.TaraNumerica, scale.RemoveTare(false).Error);
            Assert.True(scale.RemoveTare(true).Ok);
            Assert.Equal(TypeScaleError.TaraRequerida, scale.RemoveTare(false).Error);

            Assert.True(scale.Tare(100, true).Ok);
            // Clearing the weight memory is expected to remove a numeric tare too.
            Assert.True(scale.RemoveMemory(TypeMemoryRemove.Weight).Ok);
            WaitForReading(r => !r.Flags.HayTara && r.Tara == 0m);
        }

        [Fact]
        public void SetsAndChangesTheItem()
        {
            Connect();
            device.Send("2");
            // A price of 250 is expected to read as 2.5 per kg. With 2 on the scale the import is
            // 5.
            Assert.True(scale.SetItem(5, SaleType.ByWeight, 250, false, 0, "Apples").Ok);
            DisplayInfo byWeight = WaitForReading(r => r.Price == 2.5m && r.Weight == 2m);
            Assert.Equal(5m, byWeight.Import);
            Assert.Equal("Apples", byWeight.Description);
            Assert.True(byWeight.Flags.IsPrecioPorKg && byWeight.Flags.HayPrecioProgramado);

            // 300 reads as 3, and 3 × 2 gives an import of 6.
            Assert.True(scale.SetPrice(300).Ok);
            WaitForReading(r => r.Import == 6m);
            // Three units at 3 give 9, and the reading is marked as a product that is not weighed.
            Assert.True(scale.SetUnits(3).Ok);
            DisplayInfo byUnits = WaitForReading(r => r.Units == 3 && r.Import == 9m);
            Assert.True(byUnits.Flags.IsProductoNoPesado);
            // The price and units set by hand stay when another item is chosen.
            Assert.True(scale.SetItem(8, SaleType.ByWeight, 400, false, 0, "Plums").Ok);
            // Plums, set at 400, still show the hand-set 3 units and the import of 9.
            WaitForReading(r => r.Description == "Plums" && r.Units == 3 && r.Import == 9m);
            // Back to selling by weight: 3 × 2 is 6, and the sign change turns the price and
            // import into -3 and -6.
            Assert.True(scale.ChangeSaleType().Ok);
            Assert.Equal(SaleType.ByWeight, scale.CurrentItem.SaleType);
            Assert.True(scale.ChangePriceSign().Ok);
            WaitForReading(r => r.Price == -3m && r.Import == -6m);

            // In packing mode, with the item fixed, SetItem with true is expected to give a price
            // of 1 that is not per kg, and an import of 20.
            scale.IsModoPacking = true;
            scale.IsItemFixed = true;
            Assert.True(scale.SetItem(6, SaleType.ByWeight, 100, true, 0, "Pears").Ok);
            DisplayInfo packing = WaitForReading(r => r.Price == 1m && r.IsItemFixed);
            Assert.Equal("Pears", packing.Description);
            Assert.False(packing.Flags.IsPrecioPorKg);
            Assert.Equal(20m, packing.Import);
        }

        [Fact]
        public void ResetDropsAuthorizationAndItem()
        {
            Connect();
            scale.SendAuthorizedId("1234");
            scale.SetItem(5, SaleType.ByWeight, 250, false, 0, "Apples");
            // Reset(false) is expected to drop the authorization and the item and to clear the
            // price and description on the display.
            Assert.True(scale.Reset(false).Ok);
            Assert.False(scale.IsAuthorizedState);
            Assert.False(scale.CurrentItem.IsAssigned);
            WaitForReading(r => r.Price == 0m && r.Description == "");
        }

        [Fact]
        public void SavesCommitsAndRollsBackTheConfiguration()
        {
            Connect();
            ScaleConfiguration changed = scale.Configuration.Clone();
            changed.ModeSold = 3;
            // Saving a changed clone and then committing with false is expected to leave ModeSold
            // at 1 after reloading.
            Assert.True(scale.SaveConfiguration(changed, false).Ok);
            Assert.True(scale.CommitChangesConfiguration(false).Ok);
            Assert.True(scale.LoadConfiguration().Ok);
            Assert.Equal(1, scale.Configuration.ModeSold);

            scale.Configuration.ModeSold = 3;
            // Saving the scale's own configuration and committing with true keeps ModeSold 3.
            Assert.True(scale.SaveConfiguration(false).Ok);
            Assert.True(scale.CommitChangesConfiguration(true).Ok);
            Assert.True(scale.LoadConfiguration().Ok);
            Assert.Equal(3, scale.Configuration.ModeSold);

            // SaveConfiguration(true) is refused until an id and key are sent.
            ResultFunction unauthorized = scale.SaveConfiguration(true);
            Assert.Equal(TypeScaleError.PrecintoElectronicoNoSuperado, unauthorized.Error);
            scale.SendAuthorizedId("1234");
            scale.SendAuthorizedKey("12");
            scale.Configuration.Capacity = 7;
            Assert.True(scale.SaveConfiguration(true).Ok);
            Assert.True(scale.CommitChangesConfiguration(true).Ok);
            Assert.True(scale.LoadConfiguration().Ok);
            // Capacity 7 is expected to give a minimum weight of 20.
            Assert.Equal(20, scale.Configuration.GetMinimumWeight());
        }

        [Fact]
        public void SwitchesHighResolution()
        {
            Connect();
            // With false as the second argument, high resolution switches on at once.
            Assert.True(scale.ActivateHightResolution(true, false).Ok);
            WaitForReading(r => r.Flags.IsModoAltaResolucion);
            Assert.True(scale.ActivateHightResolution(false, false).Ok);
            // With true, the switch is only requested; the request takes effect on Reset(true).
            Assert.True(scale.ActivateHightResolution(true, true).Ok);
            WaitForReading(r => r.Flags.HaySolicitudActivarAltaResolucion && !r.Flags.IsModoAltaResolucion);
            Assert.True(scale.Reset(true).Ok);
            WaitForReading(r => r.Flags.IsModoAltaResolucion && !r.Flags.HaySolicitudActivarAltaResolucion);
        }

        [Fact]
        public void ReadsAndRemovesTheGrandTotal()
        {
            Connect();
            GrandTotalResult total = scale.GetGrandTotal();
            Assert.True(total.Ok);
            // A new device starts with a grand total of 0.
            Assert.Equal(0m, total.GrandTotal);
            Assert.True(scale.RemoveGrandTotal().Ok);
        }

        [Fact]
        public void CalibratesZeroAndWeight()
        {
            Connect();
            Assert.True(scale.IsCalibrated().IsCalibrated);
            // Calibrating zero is refused until an id and key are sent.
            Assert.Equal(TypeScaleError.PrecintoElectronicoNoSuperado, scale.CalibrateZero().Error);
            scale.SendAuthorizedId("1234");
            scale.SendAuthorizedKey("12");
            Assert.True(scale.CalibrateZero().Ok);

            device.Send("3");
            WaitForReading(r => r.Weight == 3m);
            // 1200 is refused as not a multiple of 500 g. 3000, with 3 on the scale, is accepted
            // and read back as 3.
            Assert.Equal(TypeScaleError.PesoAjusteNoMultiplo500g, scale.CalibrateWeight(1200).Error);
            Assert.True(scale.CalibrateWeight(3000).Ok);
            CalibrateInfo calibration = scale.GetCalibrateWeight();
            Assert.True(calibration.Ok && calibration.IsCalibrated);
            Assert.Equal(3m, calibration.CalibrateWeight);

            // Removing the temporary calibration clears it and is expected to end the authorized
            // state too.
            Assert.True(scale.RemoveTemporalyWeightCalibration().Ok);
            Assert.False(scale.GetCalibrateWeight().IsCalibrated);
            Assert.False(scale.IsAuthorizedState);
        }

        [Fact]
        public void SetsAndReadsTheClock()
        {
            Connect();
            DateTime when = new DateTime(2030, 5, 6, 7, 8, 9);
            Assert.True(scale.SetDateTime(when).Ok);
            ResultDateTime clock = scale.GetDateTime();
            Assert.True(clock.Ok);
            // Allows up to three seconds for the device clock to run on between setting it and
            // reading it.
            Assert.InRange(clock.DateTime, when, when.AddSeconds(3));
        }

        [Fact]
        public void OpensTheDrawerAndBeeps()
        {
            Connect();
            Assert.True(scale.OpenCashDrawer().Ok);
            Assert.True(scale.DoBeep(TypeBeep.Error).Ok);
            Assert.True(scale.DoBeep(TypeBeep.Short100ms).Ok);
        }

        [Fact]
        public void RemovesMemory()
        {
            Connect();
            scale.SetItem(5, SaleType.ByWeight, 250, false, 0, "Apples");
            Assert.True(scale.RemoveMemory(TypeMemoryRemove.General).Ok);
            WaitForReading(r => r.Price == 0m && r.Description == "");
            scale.Configuration.ModeSold = 3;
            scale.SaveConfiguration(false);
            scale.CommitChangesConfiguration(true);
            Assert.True(scale.RemoveMemory(TypeMemoryRemove.Factory).Ok);
            scale.LoadConfiguration();
            Assert.Equal(1, scale.Configuration.ModeSold);
        }

        [Fact]
        public void DisabledScaleRefusesAndRefreshesAsDisabled()
        {
            Connect();
            scale.IsEnabled = false;
            // A disabled scale refuses commands with BalanzaNoHabilitada and still refreshes, with
            // IsEnabled false.
            Assert.Equal(TypeScaleError.BalanzaNoHabilitada, scale.OpenCashDrawer().Error);
            WaitForReading(r => !r.IsEnabled);
            scale.IsEnabled = true;
            device.Send("0.1");
            // Readings resume once the scale is enabled again.
            WaitForReading(r => r.IsEnabled && r.Weight == 0.1m);
        }

        [Fact]
        public void DisposeFreesThePort()
        {
            Connect();
            scale.Dispose();
            // After Dispose, calls fail.
            Assert.False(scale.OpenCashDrawer().Ok);

            // A second Scale must be able to open the same port, which shows the first one
            // released it.
            Scale next = new Scale();
            ResultFunction result = null;
            next.InitializationCompleted += (s, e) => result = e.Result;
            StandIn.OnDispatcher(() => next.Initialize(PORT, 9600));
            Assert.True(StandIn.Pump(() => result != null, 20));
            Assert.True(result.Ok);
            next.Dispose();
        }

        [Fact]
        public void ReportsTimeOutWhenTheScaleIsOff()
        {
            Connect();
            // Called as the lost reading arrives, when no poll holds the port.
            ResultFunction drawer = null;
            // OpenCashDrawer is called from inside Refresh on the first disconnected reading. ??
            // keeps that first result, so later readings do not call it again.
            scale.Refresh += (s, e) => drawer = drawer ?? (e.DisplayInfo.IsConnected ? null : scale.OpenCashDrawer());
            // "off" stops the device answering. The reading and the drawer call are both expected
            // to report TimeOut.
            device.Send("off");
            DisplayInfo lost = WaitForReading(r => !r.IsConnected);
            Assert.Equal(TypeScaleError.TimeOut, lost.Error);
            Assert.Equal(TypeScaleError.TimeOut, drawer.Error);
            // "on" brings the device back, and polling must recover to a connected, Ok reading.
            device.Send("on");
            WaitForReading(r => r.IsConnected && r.Ok);
        }

        [Fact]
        public void ReportsThePortErrorWithNoScale()
        {
            // The device is gone before Initialize, so opening the port is expected to fail with
            // CannotOpenPort.
            device.Dispose();
            StandIn.OnDispatcher(() => scale.Initialize(PORT, 9600));
            Assert.True(StandIn.Pump(() => initialization != null, 20));
            Assert.Equal(TypeScaleError.CannotOpenPort, initialization.Error);
            Assert.False(scale.IsConnected);
        }

        [Fact]
        public void SaleNeedsTheDatabase()
        {
            // No SqlStandIn is made here, and the setting points at port 1, so the sale is
            // expected to fail with ErrorDatabaseConnection.
            SqlStandIn.SetLocalServer("127.0.0.1,1");
            Connect();
            Assert.Equal(TypeScaleError.ErrorDatabaseConnection, Sell().Error);
        }

        private SaleResult Sell()
        {
            SaleResult sale = null;
            // Kept in a local so it can be removed after each sale; otherwise a later completion
            // would overwrite this one's variable.
            EventHandler<SaleCompletedEventArgs> completed = (s, e) => sale = e.Result;
            scale.SaleCompleted += completed;
            // 4 is the seller, stored as IdSeller; the item comes from SetItem.
            scale.SaleAsync(4);
            Assert.True(StandIn.Pump(() => sale != null, 30));
            scale.SaleCompleted -= completed;
            return sale;
        }

        [Fact]
        public void SellsAndStoresTheTransaction()
        {
            // using disposes SqlStandIn at the end, even when an assertion fails.
            using (new SqlStandIn())
            {
                DatabaseTests.CreateDatabase(new List<int>());
                Connect();
                DateTime clock = new DateTime(2026, 11, 30, 18, 45, 0);
                // The clock is set so the stored date can be checked against it within five
                // seconds.
                scale.SetDateTime(clock);
                device.Send("2");
                scale.SetItem(7, SaleType.ByWeight, 250, false, 0, "Apples");
                // 2 on the scale at 2.5 gives 5; the stable flag is awaited before selling.
                WaitForReading(r => r.Import == 5m && r.Flags.HayPesoEstable);

                SaleResult sale = Sell();
                Assert.True(sale.Ok, sale.ErrorMessage);
                Transaction stored = new TransactionService().GetTransaction(sale.Transaction.IdTransaction);
                Assert.Equal(new object[] { 2m, 2.5m, 5m, 7, 4, false }, new object[] { stored.Weight, stored.Price, stored.Import, stored.IdItem, stored.IdSeller, stored.IsReturn });
                Assert.InRange(stored.Date, clock, clock.AddSeconds(5));
                Assert.True(new TransactionService().TestCRC(stored));

                device.Send("1");
                // The load is changed and the test waits for IsModoVenta to clear. The grand total
                // then holds the 5 just sold.
                WaitForReading(r => r.Weight == 1m && !r.Flags.IsModoVenta);
                Assert.Equal(5m, scale.GetGrandTotal().GrandTotal);

                // The negated price gives -2.5 for 1 on the scale, stored as a return with a valid
                // CRC.
                Assert.True(scale.ChangePriceSign().Ok);
                WaitForReading(r => r.Import == -2.5m && r.Flags.HayPesoEstable);
                SaleResult refund = Sell();
                Assert.True(refund.Ok, refund.ErrorMessage);
                Transaction storedRefund = new TransactionService().GetTransaction(refund.Transaction.IdTransaction);
                Assert.True(storedRefund.IsReturn);
                Assert.Equal(-2.5m, storedRefund.Import);
                Assert.True(new TransactionService().TestCRC(storedRefund));
            }
        }

        [Fact]
        public void SaleRefusesLightWeightAndASaleInProgress()
        {
            using (new SqlStandIn())
            {
                DatabaseTests.CreateDatabase(new List<int>());
                Connect();
                // ModeSold 3 is committed and reloaded before MinimumWeight is set to 200.
                scale.Configuration.ModeSold = 3;
                scale.SaveConfiguration(false);
                scale.CommitChangesConfiguration(true);
                scale.LoadConfiguration();
                scale.MinimumWeight = 200;
                device.Send("0.1");
                scale.SetItem(7, SaleType.ByWeight, 250, false, 0, "Apples");
                WaitForReading(r => r.Weight == 0.1m && r.Flags.HayPesoEstable);
                // 0.1 is expected to be refused with PesoDebajoMinimoRequerido, and 0.3 to sell.
                Assert.Equal(TypeScaleError.PesoDebajoMinimoRequerido, Sell().Error);

                device.Send("0.3");
                WaitForReading(r => r.Weight == 0.3m && r.Flags.HayPesoEstable);
                Assert.True(Sell().Ok);
                // A second sale right after, with the load unchanged, is refused with
                // ExisteVentaEnProceso.
                Assert.Equal(TypeScaleError.ExisteVentaEnProceso, Sell().Error);
            }
        }
    }
}
