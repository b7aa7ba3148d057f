/*
 * Drives ObtabexMachineHelper through the calls the host makes and records every prompt, Received
 * report and error message so the tests can assert on them. xUnit builds a new instance for each
 * test, so the constructor gives every test its own temporary SQLite database filled from
 * station.sql. It also sets up fresh static settings with crib 1 registered as an Obtabex machine,
 * and a fresh global manager whose pending list Pending() reads. Prompts are answered by _answer,
 * which says yes unless a test replaces it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonResources;
using Microsoft.Data.Sqlite;
using ObtabexHardware;
using QuariLia;
using ValviVik.ATR.BOL;
using ValviVik.ATR.BOL.Properties;
using ValviVik.ATR.Controls.Interfaces;
using ValviVik.ATR.Data;
using ValviVik.ATR.MachineManagement;
using ValviVik.CribMaster.BOL;
using ValviVik.CribMaster.BOL.Managers.Receiving;
using Xunit;

namespace QuariLia.Tests
{
    // The host's state is static: each test starts it anew, on a database of its own.
    public class ObtabexMachineHelperTests
    {
        ObtabexMachineHelper _helper = new ObtabexMachineHelper();
        List<string> _prompts = new List<string>();
        List<string> _received = new List<string>();
        List<string> _errors = new List<string>();
        /// <summary>
        /// The constructor's prompt handler reads this field at each prompt, so a test can change
        /// the answer between calls.
        /// </summary>
        Func<string, bool> _answer = question => true;

        public ObtabexMachineHelperTests()
        {
            // GetTempFileName creates an empty file, which SQLite opens as an empty database.
            // station.sql is then read from the current directory to fill it.
            DatabaseHelper.ConnectionString = "Data Source=" + Path.GetTempFileName();
            using (SqliteConnection connection = new SqliteConnection(DatabaseHelper.ConnectionString))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = File.ReadAllText("station.sql");
                command.ExecuteNonQuery();
            }
            // Settings.Default and ATRLiteManager.Global are static. They are replaced before the
            // error handler is attached, because a handler attached to the old Global would
            // collect nothing.
            Settings.Default = new Settings();
            Register("1", false);
            ATRLiteManager.Global = new ATRLiteManager();
            ATRLiteManager.Global.ErrorMessage += message => _errors.Add(message);
            _helper.Machine = new ObtabexMachine { Crib = 1, HardwareInterface = new ObtabexHardwareInterface() };
            _helper.UserFeedbackRequest += question =>
            {
                _prompts.Add(question);
                return _answer(question);
            };
            ((IReceive)_helper).Received += (cribBin, success) => _received.Add(String.Format("{0} {1}", cribBin, success));
        }

        static void Register(string crib, bool skipIssue)
        {
            Settings.Default.MyCribs.Add(crib);
            Settings.Default.MachineTypes[crib] = typeof(ObtabexMachine);
            if (skipIssue)
                Settings.Default.SkipIssueCribs.Add(crib);
        }

        static ReceiveOneItem Line(int crib, string item, int quantity, string cribBin, string alternateCribBin = null)
        {
            return new ReceiveOneItem { Crib = crib, Item = item, RecdQuantity = quantity, CribBin = cribBin, AlternateCribBinForReceive = alternateCribBin };
        }

        static IEnumerable<string> Pending()
        {
            return ATRLiteManager.Global.GetPendingTransactionsInProgress().Select(t => t.CribBin);
        }

        /// <summary>
        /// The lines arrive out of order, and 01-1-001 appears twice (once as the alternate of
        /// 01-1-009). The test expects exactly these four bins, each reported and booked once,
        /// sorted by carousel and then by position. The crib-2 line, the zero-quantity line and the
        /// line without an item are expected to produce no report and no error.
        /// </summary>
        [Fact]
        public void ReceiveOpensBinsItemByItemCarouselByCarouselAndBooksThem()
        {
            _helper.Receive(new List<ReceiveOneItem>
            {
                Line(1, "B", 3, "01-2-002"),
                Line(1, "A", 3, "01-2-001"),
                Line(1, "A", 3, "01-1-002"),
                Line(1, "A", 3, "01-1-009", "01-1-001"),
                Line(1, "A", 3, "01-1-001"),
                Line(2, "A", 3, "02-1-001"),
                Line(1, "A", 0, "01-1-005"),
                Line(1, null, 3, "01-1-006")
            });

            string[] bins = { "01-1-001", "01-1-002", "01-2-001", "01-2-002" };
            Assert.Equal(bins.Select(b => b + " True"), _received);
            Assert.Equal(bins, Pending());
            Assert.Empty(_errors);
        }

        [Fact]
        public void OperatorNoOpensNothingOrBooksNothing()
        {
            // When every prompt is answered no, nothing is reported at all.
            _answer = question => false;
            _helper.Receive(new List<ReceiveOneItem> { Line(1, "A", 3, "01-1-001") });
            Assert.Empty(_received);

            // Saying yes to placing the items but no to every other prompt reports the bin as
            // failed and books nothing.
            _answer = question => question.StartsWith("Please place");
            _helper.Receive(new List<ReceiveOneItem> { Line(1, "A", 3, "01-1-001") });
            Assert.Equal(new[] { "01-1-001 False" }, _received);
            Assert.Empty(Pending());
        }

        [Fact]
        public void CarouselThatIsNotANumberFailsThenIsExcluded()
        {
            _helper.Receive(new List<ReceiveOneItem>
            {
                Line(1, "A", 1, "01-X-001"),
                Line(1, "A", 1, "01-X-002"),
                Line(1, "A", 1, "01-1-001")
            });

            // The first bin whose carousel is not a number fails with the one expected error. The
            // next bin on that carousel also fails, but without an error of its own, while
            // carousel 1 still succeeds.
            Assert.Equal(new[] { "01-X-001 False", "01-X-002 False", "01-1-001 True" }, _received);
            Assert.Contains("01-X-001", Assert.Single(_errors));
            Assert.Equal(new[] { "01-1-001" }, Pending());
        }

        [Fact]
        public void TransferOpensABinOnce()
        {
            _helper.Transfer(new List<TransferRequest>
            {
                new TransferRequest { CribTo = 1, ItemNumber = "A", TsfQuantity = 2, CribBinTo = "01-1-001" },
                new TransferRequest { CribTo = 1, ItemNumber = "A", TsfQuantity = 2, CribBinTo = "01-1-001" }
            });

            // Two identical requests for one bin give one placing prompt with quantity 2, not 4,
            // and one close prompt. The item argument is expected as the item followed by CRLF.
            Assert.Equal(new[] { String.Format(ATRMessage.Please_place_Qty_0_of_items_1_into_each_bin_1, 2, "A\r\n"), "Close bin 01-1-001?" }, _prompts);
            Assert.Equal(new[] { "01-1-001 True" }, _received);
        }

        [Theory]
        [InlineData(ReceiveModes.Receive, ATRMessage.Please_place_Qty_0_of_items_1_into_each_bin)]
        [InlineData(ReceiveModes.Transfer, ATRMessage.Please_place_Qty_0_of_items_1_into_each_bin_1)]
        public void SpecialReceiveFillsTheBinsOfObtabexCribsToCapacity(ReceiveModes mode, string message)
        {
            Register("2", false);
            ((IObtabexHelper)_helper).Receive(null, mode);

            // Each quantity is the bin's capacity minus its stock in station.sql. 01-1-002 and
            // 01-2-004 share one placing prompt for item B.
            Assert.Equal(new[]
            {
                String.Format(message, 8, "A\r\n"), "Close bin 01-1-001?",
                String.Format(message, 5, "B\r\n"), "Close bin 01-1-002?", "Close bin 01-2-004?",
                String.Format(message, 1, "D\r\n"), "Close bin 01-3-L01?"
            }, _prompts);
            Assert.Equal(4, _received.Count(r => r.EndsWith("True")));
        }

        [Fact]
        public void SpecialReceiveSkipsCribsSetToSkipIssueOrNotObtabex()
        {
            // The first call skips crib 1 because it is marked skip-issue. The second call skips
            // it because its machine type is not ObtabexMachine.
            Settings.Default = new Settings();
            Register("1", true);
            ((IObtabexHelper)_helper).Receive(null, ReceiveModes.Receive);

            Settings.Default.MachineTypes["1"] = typeof(object);
            Settings.Default.SkipIssueCribs.Clear();
            ((IObtabexHelper)_helper).Receive(null, ReceiveModes.Receive);

            Assert.Empty(_prompts);
        }

        [Fact]
        public void ZonesLockerZonesAndRescind()
        {
            IObtabexHelper screen = _helper;
            Assert.Equal(new[] { 1, 2, 3 }, screen.GetZoneList(1));
            Assert.True(screen.IsLockerZone(1, 3));
            Assert.False(screen.IsLockerZone(1, 1));

            _helper.Receive(new List<ReceiveOneItem> { Line(1, "A", 1, "01-1-001"), Line(1, "D", 1, "01-3-L01") });
            // Rescinding with different letter case is expected to remove the booking for
            // 01-3-L01. Rescinding a bin that was never booked leaves the list unchanged.
            screen.RescindTransaction("01-3-l01");
            screen.RescindTransaction("01-2-009");
            Assert.Equal(new[] { "01-1-001" }, Pending());
        }
    }
}
