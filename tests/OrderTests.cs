/*
 * Places stock and futures orders through the window and follows their two events into the log and
 * the trade course CSV. Events arrive on the library's thread, so each test waits with WaitFor,
 * which pumps messages until the queued BeginInvoke work has run.
 */
using System.Windows.Forms;
using Xunit;

namespace TradeObjTest.Tests
{
    /// <summary>Orders, their events into the trade course, and its CSV.</summary>
    public class OrderTests
    {
        /// <summary>
        /// Logs in and fills the order boxes that both order kinds share; boxes left blank reach
        /// the library as 0 through ToInt.
        /// </summary>
        private static Window LoggedInWithOrder(string sUID, string sProductID, string sQty)
        {
            Window window = new Window().Login(sUID);
            window["txtTradeDate"] = "20261213";
            window["txtBS"] = "1";
            window["txtProductID"] = sProductID;
            window["txtQty"] = sQty;
            window["txtPrice"] = "580";
            return window;
        }

        [Fact]
        public void StockOrder_IsAccepted_AndBothEventsAreLogged()
        {
            using (Window window = LoggedInWithOrder("u5", "2330", "1000"))
            {
                window.Click("btnStockOrder");
                Assert.Contains("Stock_NewOrder: {\"ResultOK\":\"1\",\"OrderNo\":\"", window.Log);
                // Event 2 comes after event 1, so once it is logged, both are.
                window.WaitFor(() => window.Log.Contains("Event 2: "));
                // Event 1 carries the side in F4, the quantity in F18 and the price in F7; event 2
                // reuses F7 for the side and puts the price in F12.
                Assert.Matches(@"Event 1: <Type=1\|ActionType=0\|F0=9A95-u5\|OrderTime=[0-9:]{8}\|F9=B\d+\|F15=\d+\|F5=2330\|F4=1\|F18=1000\|F7=580\|F6=0>", window.Log);
                Assert.Matches(@"Event 2: <Type=2\|ActionType=0\|F0=9A95-u5\|OrderTime=[0-9:]{8}\|F3=B\d+\|F2=\d+\|F5=2330\|F7=1\|F18=1000\|F12=580\|F11=0>", window.Log);
            }
        }

        [Fact]
        public void FutOptOrder_IsAcceptedForTheFuturesAccount_AndBothEventsAreLogged()
        {
            using (Window window = LoggedInWithOrder("u6", "TXF", "2"))
            {
                ((ComboBox)Window.Find(window.Form, "cbAccount")).SelectedIndex = 1;
                window.Click("btnFutOptOrder");
                Assert.Contains("FutOpt_NewOrder: {\"ResultOK\":\"1\",\"OrderNo\":\"", window.Log);
                window.WaitFor(() => window.Log.Contains("Event 2: "));
                Assert.Contains("|F0=9A95-u6|", window.Log);
                Assert.Contains("|F5=TXF|", window.Log);
            }
        }

        [Fact]
        public void OrderEvents_GoIntoTheTradeCourseOnce_ExportedAsCsv_UntilCleared()
        {
            using (Window window = LoggedInWithOrder("u7", "2330", "2000"))
            {
                // A second Init must not add a second handler; the counts below show that each
                // event is logged once.
                window.Click("btnInit");
                window.Click("btnStockOrder");
                window.WaitFor(() => window.Log.Contains("Event 2: "));
                Assert.Equal(1, window.Count("Event 1: "));
                Assert.Equal(1, window.Count("Event 2: "));

                string[] lines = window.ExportCsv(() => window.Click("btnSaveCSV"));
                // The heading plus one row per event.
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("動作,帳號,時間", lines[0]);
                // For a quantity of 2000, the event 1 row shows 2 and the event 2 row shows 2000:
                // the first row's quantity is written in thousands.
                Assert.Matches("^新單,9A95-u7,[0-9:]{8},B\\d+,\\d+,2330,買進,2,580,--,--$", lines[1]);
                Assert.Matches("^新單,9A95-u7,[0-9:]{8},B\\d+,\\d+,2330,買進,2000,580,--,--$", lines[2]);
                // With the folder dialog cancelled, no file is written and SaveCSVFile's False is
                // logged.
                Assert.Null(window.ExportCsv(() => window.Click("btnSaveCSV"), DialogResult.Cancel));
                Assert.Contains(".csv: False", window.Log);

                window.Click("btnClear");
                // After clearing, only the heading is written.
                Assert.Single(window.ExportCsv(() => window.Click("btnSaveCSV")));
            }
        }

        [Fact]
        public void RefusedOrder_IsLogged_AndAddsNoRow()
        {
            using (Window window = LoggedInWithOrder("u8", "2330", "0"))
            {
                window.Click("btnStockOrder");
                // A zero quantity is refused in the reply itself, with no OrderNo and no events.
                Assert.Contains("Stock_NewOrder: {\"ResultOK\":\"0\",\"ErrCode\":\"4\",\"ErrorMsg\":\"Qty must be a number above 0\"}\r\n", window.Log);
                Assert.Single(window.ExportCsv(() => window.Click("btnSaveCSV")));
                Assert.DoesNotContain("Event", window.Log);
            }
        }
    }
}
