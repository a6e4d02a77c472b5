/*
 * Unit checks, with no port involved, of the frame, display, item, configuration and reply
 * parsers. TramaBalanza frames are built and read back. DisplayInfo and DisplayFlags parse display
 * readings. DisplayItem reports what to do after a sale. ScaleConfiguration converts hex and baud
 * rates. The firmware, clock, calibration and grand-total replies are parsed. InCulture runs code
 * under another CurrentCulture and is also used by DatabaseTests.
 */
using System;
using System.Linq;
using System.Text;
using VALTARA;
using Xunit;

namespace VALTARA.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void TramaBalanzaBuildsAndReadsBackAFrame()
        {
            // A request frame for function '1', subfunction '3', with the two data characters
            // "1Ñ".
            TramaBalanza request = new TramaBalanza('1', '3', "1Ñ");
            // The frame opens with 0x02, then the two ids, then the data, with Ñ expected to go
            // out as '~'.
            Assert.Equal(new byte[] { 0x02, (byte)'1', (byte)'3', (byte)'1', (byte)'~' }, request.Trama.Take(5).ToArray());
            // Ten bytes in all for two data characters, ending in 0x03. Three bytes sit between
            // the data and that end.
            Assert.Equal(0x03, request.Trama.Last());
            Assert.Equal(10, request.Trama.Length);
            // Both ç and Ç are expected to become the byte 0xC7.
            Assert.Equal(new byte[] { 0xC7, 0xC7 }, new TramaBalanza('1', '3', "çÇ").Trama.Skip(3).Take(2).ToArray());

            // The byte constructor parses a frame. Reading the request back gives Ok, both ids and
            // "1~", so Ñ does not come back.
            TramaBalanza read = new TramaBalanza(request.Trama);
            Assert.Equal(TipoTrama.Ok, read.RespuestaBalanza);
            Assert.Equal('1', read.IdFunction);
            Assert.Equal('3', read.IdSubfunction);
            Assert.Equal("1~", read.GetDatos());

            // Cloned so the request frame stays intact.
            byte[] corrupt = (byte[])request.Trama.Clone();
            // Byte 6 lies between the data and the closing 0x03. Changing it must make the frame
            // read as Error with empty data.
            corrupt[6]++;
            TramaBalanza bad = new TramaBalanza(corrupt);
            Assert.Equal(TipoTrama.Error, bad.RespuestaBalanza);
            Assert.Equal("", bad.GetDatos());
        }

        /// <summary>
        /// A frame whose only data is one of these control characters is read as the matching
        /// TipoTrama.
        /// </summary>
        [Theory]
        [InlineData((char)0x06, TipoTrama.Ok)]
        [InlineData((char)0x08, TipoTrama.FunctionNotAccepted)]
        [InlineData((char)0x15, TipoTrama.Error)]
        [InlineData((char)0x16, TipoTrama.Busy)]
        public void TramaBalanzaReadsOneByteReplies(char reply, TipoTrama expected)
        {
            // Built as a request, then parsed from its bytes.
            TramaBalanza read = new TramaBalanza(new TramaBalanza('1', '2', reply.ToString()).Trama);
            Assert.Equal(expected, read.RespuestaBalanza);
            // Only 0x06 keeps its character as data; the other replies give empty data.
            Assert.Equal(reply == (char)0x06 ? "\x06" : "", read.GetDatos());
        }

        [Fact]
        public void DisplayInfoParsesTheDisplayReading()
        {
            DisplayInfo info = new DisplayInfo();
            // A leading '1', then the flags as lower-case hex (here 100607), then ';'-separated
            // fields: the weight with the tare in parentheses, units, price, import and
            // description. Each is read back as a decimal, for example "001.250" as 1.25 and
            // "(000.100)" as 0.1.
            info.ParseDisplayInfo("1" + Convert.ToString(0x100607, 16) + ";001.250(000.100);02;0012.50;0015.63;Apples;");
            Assert.Equal(1.25m, info.Weight);
            Assert.Equal(0.1m, info.Tara);
            Assert.Equal(2, info.Units);
            Assert.Equal(12.5m, info.Price);
            Assert.Equal(15.63m, info.Import);
            Assert.Equal("Apples", info.Description);
            Assert.True(info.Flags.HayPesoCero && info.Flags.HayPesoEstable && info.Flags.HayTara);
            Assert.True(info.Flags.IsModoServicio && info.Flags.IsProductoNoPesado && info.Flags.HayAccionEnProgreso);
            Assert.False(info.Flags.IsPrecioPorKg);
            Assert.False(info.Flags.IsTaraNumerica || info.Flags.IsModoVenta);

            // A weight field of '^' signs is expected to set HightWeight while the scale stays in
            // service. An all-space description trims to empty.
            info.ParseDisplayInfo("10;^^^^^^^;00;0;0;                ;");
            Assert.True(info.HightWeight && info.IsInService);
            Assert.Equal("", info.Description);
            // Only three fields are given and no exception is expected. A weight of 'M' signs
            // means out of service.
            info.ParseDisplayInfo("10;MMMMMMM;00");
            Assert.False(info.IsInService);
            // A weight of '-' signs is expected to mean a zero in progress.
            info.ParseDisplayInfo("10;-------;00");
            Assert.True(info.DoingZero);

            // Leading zeros in the flag text do not affect equality, and comparing with null gives
            // false rather than throwing.
            Assert.True(new DisplayFlags("101").AreEquals(new DisplayFlags("00101")));
            Assert.False(new DisplayFlags("1").AreEquals(null));
        }

        [Fact]
        public void DisplayItemTellsWhatToDoAfterASale()
        {
            DisplayItem item = new DisplayItem();
            // HasItemChanged reports a newly set item once; the next call returns false.
            item.SetItem(7, 250, 3, false, "Bread");
            Assert.True(item.HasItemChanged());
            Assert.False(item.HasItemChanged());
            // With no item fixed, BeginModeSold(true) is expected to drop the current item, so
            // IdItem becomes -1, and EndModeSold then asks for ChangeToWeightMode.
            item.BeginModeSold(true);
            Assert.Equal(-1, item.CurrentItem.IdItem);
            Assert.Equal(DisplayItem.ActionAfterModelSold.ChangeToWeightMode, item.EndModeSold());

            item.SetItem(8, 100, 0, false, "Ham");
            item.BeginModeSold(true);
            // An item set while the sale mode is running is kept, and EndModeSold asks for
            // FixCurrentItem.
            item.SetItem(9, 120, 0, false, "Cheese");
            Assert.Equal(DisplayItem.ActionAfterModelSold.FixCurrentItem, item.EndModeSold());

            // BeginModeSold(false) keeps item 9 and asks for nothing afterwards.
            item.BeginModeSold(false);
            Assert.Equal(9, item.CurrentItem.IdItem);
            Assert.Equal(DisplayItem.ActionAfterModelSold.None, item.EndModeSold());

            // With IsItemFixed set, even BeginModeSold(true) keeps item 9, and the end asks for
            // FixCurrentItem.
            item.IsItemFixed = true;
            item.BeginModeSold(true);
            Assert.Equal(9, item.CurrentItem.IdItem);
            Assert.Equal(DisplayItem.ActionAfterModelSold.FixCurrentItem, item.EndModeSold());

            // Switching to ByUnits sets one unit. FixUnits(0) is expected to go back to ByWeight.
            item.ChangeSaleType();
            Assert.Equal(SaleType.ByUnits, item.CurrentItem.SaleType);
            Assert.Equal(1, item.CurrentItem.Units);
            item.FixUnits(0);
            Assert.Equal(SaleType.ByWeight, item.CurrentItem.SaleType);
        }

        [Fact]
        public void ScaleConfigurationConvertsHexAndBauds()
        {
            ScaleConfiguration configuration = new ScaleConfiguration();
            // Values are taken as hex text: "0A" is 10, and "FFFFFFFF" is 4294967295, which only
            // fits in a long.
            configuration.AssignValueToProperty(ScaleParameter.CellGain, "0A");
            configuration.AssignValueToProperty(ScaleParameter.IPAdress, "FFFFFFFF");
            configuration.AssignValueToProperty(ScaleParameter.MACAdress, "00AABB");
            Assert.Equal(10, configuration.CellGain);
            Assert.Equal(4294967295L, configuration.IPAdress);
            // Read back as upper-case hex padded to a width set per parameter: two digits for
            // CellGain, eight for IPAdress and twelve for MACAdress.
            Assert.Equal("0A", configuration.GetValueFromProperty(ScaleParameter.CellGain));
            Assert.Equal("FFFFFFFF", configuration.GetValueFromProperty(ScaleParameter.IPAdress));
            Assert.Equal("00000000AABB", configuration.GetValueFromProperty(ScaleParameter.MACAdress));
            // Text that is not hex throws FormatException.
            Assert.Throws<FormatException>(() => configuration.AssignValueToProperty(ScaleParameter.ModeSold, "XZ"));

            // SetBauds trims its text and stores an index rather than the rate: 19200 becomes
            // index 2.
            configuration.SetBauds(" 19200 ");
            Assert.Equal(2, configuration.BaudRate);
            Assert.Equal("19200", configuration.GetBauds());
            // A rate that is not in the list, such as 1234, leaves the index at 2.
            configuration.SetBauds("1234");
            Assert.Equal(2, configuration.BaudRate);
            // Index 9 is expected to read back as 2400.
            configuration.BaudRate = 9;
            Assert.Equal("2400", configuration.GetBauds());

            // ModeSold 2 is expected to give a duration of 1000, and Capacity 2 a minimum weight
            // of 200. Clone copies ModeSold, read back as "02".
            configuration.ModeSold = 2;
            Assert.Equal(1000, configuration.GetDurationModeSold());
            configuration.Capacity = 2;
            Assert.Equal(200, configuration.GetMinimumWeight());
            Assert.Equal("02", configuration.Clone().GetValueFromProperty(ScaleParameter.ModeSold));
        }

        [Fact]
        public void ParsesFirmwareClockCalibrationAndGrandTotal()
        {
            FirmwareInfo firmware = new FirmwareInfo();
            // Access info has four ';'-separated fields: the password, the access count, a
            // day/month/two-digit-year date and a time.
            firmware.ParseDataAccessInfo("0001234;17;05/03/24;08:09:10");
            Assert.Equal("0001234", firmware.LastAccessPassword);
            Assert.Equal(17, firmware.AccessCount);
            Assert.Equal(new DateTime(2024, 3, 5, 8, 9, 10), firmware.LastAccessDate);
            // With fewer than four fields, the earlier values stay, so AccessCount is still 17.
            firmware.ParseDataAccessInfo("1;2;3");
            Assert.Equal(17, firmware.AccessCount);
            // The version follows 'V', then comes a quoted name, then the date with a month
            // abbreviation (DIC is read as month 12), and the time after '@'.
            firmware.ParseDataFirmwareInfo("V2.10\"SCALE\"12/DIC/2019@13:14:15;");
            Assert.Equal("2.10", firmware.FirmwareVersion);
            Assert.Equal(new DateTime(2019, 12, 12, 13, 14, 15), firmware.FirmwareDate);
            // An unknown month abbreviation throws ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => firmware.ParseDataFirmwareInfo("V2\"X\"12/XYZ/2019@13:14:15"));

            ResultDateTime clock = new ResultDateTime(new ResultFunction());
            // The clock reply is the text between ';' signs: day/month/two-digit year, '_', then
            // the time.
            clock.ParseDateTime(";18/12/26_10:20:30;");
            Assert.Equal(new DateTime(2026, 12, 18, 10, 20, 30), clock.DateTime);

            CalibrateInfo calibration = new CalibrateInfo();
            // The weight after "W:" must be read with '.' as the decimal point even under es-ES,
            // where the separator is ','.
            InCulture("es-ES", () => calibration.ParseCalibrateWeight("W:2.500;"));
            Assert.Equal(2.5m, calibration.CalibrateWeight);
            Assert.True(calibration.IsCalibrated);
            // 0.1 is expected to count as not calibrated, while 2.5 does count.
            calibration.ParseCalibrateWeight("W:0.1;");
            Assert.False(calibration.IsCalibrated);

            GrandTotalResult total = new GrandTotalResult(new ResultFunction());
            total.ParseDataGrandTotal("0012345;", 2);
            Assert.Equal(123.45m, total.GrandTotal);
            // The sign is kept: -500 divided by 10^3 gives -0.5.
            total.ParseDataGrandTotal("-0000500;", 3);
            Assert.Equal(-0.5m, total.GrandTotal);
        }

        /// <summary>
        /// Runs the action with the regional settings of the culture named, as on such a machine.
        /// </summary>
        public static void InCulture(string name, Action action)
        {
            // Only this thread's culture is changed. The old one is saved first so the finally
            // restores it even if the action throws.
            System.Globalization.CultureInfo previous = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(name);
            try
            {
                action();
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = previous;
            }
        }
    }
}
