/*
 * Drives the query window opened from the main form: its account list and preselected account, a
 * query sent through MainForm.SendQueryRequest, and the checks the window makes before sending.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TradeObjTest.Tests
{
    /// <summary>The data query window.</summary>
    public class QueryTests
    {
        /// <summary>
        /// The window is reused, so exactly one QueryForm is open after the click.
        /// </summary>
        private static QueryForm OpenQuery(Window window, string sAPI)
        {
            window.Click("btnQuery");
            QueryForm query = Application.OpenForms.OfType<QueryForm>().Single();
            Window.Find(query, "txtAPI").Text = sAPI;
            return query;
        }

        [Fact]
        public void Query_SendsForTheSelectedAccount_AndShowsTheReply()
        {
            using (Window window = new Window().Login("u9"))
            {
                window["txtBS"] = "1";
                window["txtQty"] = "3";
                foreach (string sProductID in new[] { "2330", "2317" })
                {
                    window["txtProductID"] = sProductID;
                    window.Click("btnStockOrder");
                }
                // Both orders must be known to the library before it is queried.
                window.WaitFor(() => window.Count("Event 2: ") == 2);

                QueryForm query = OpenQuery(window, "QueryOrder");
                // The account selected in the main form is passed in before the window shows.
                Assert.Equal("S|9A95-u9", Window.Find(query, "ALLAccount").Text);
                Window.Find(query, "txtParam").Text = "<ProductID=2317>";
                ((Button)Window.Find(query, "QueryButton")).PerformClick();
                // Only the 2317 order comes back, filtered by the parameter parsed from the
                // Key=Value text.
                Assert.Matches("^{\"ResultOK\":\"1\",\"Orders\":\"\\d+:2317:1:3:\"}$", Window.Find(query, "txtMIXQueryData").Text);

                ((Button)Window.Find(query, "btnClose")).PerformClick();
                // Closing hides the window rather than disposing of it.
                Assert.False(query.Visible);
            }
        }

        /// <summary>
        /// Each case leaves one input unusable: an empty API, or an account without the part after
        /// the separator.
        /// </summary>
        [Theory]
        [InlineData("", "S|9A95-u9", "輸入API")]
        [InlineData("QueryOrder", "S", "輸入帳號")]
        public void Query_ChecksItsInputs_AndSendsNothing(string sAPI, string sAccount, string sMessage)
        {
            using (Window window = new Window().Login("u9"))
            {
                QueryForm query = OpenQuery(window, sAPI);
                Window.Find(query, "ALLAccount").Text = sAccount;
                ((Button)Window.Find(query, "QueryButton")).PerformClick();
                // Exactly one message box is shown, and neither the result box nor the main log
                // gets a reply.
                Assert.Equal(new[] { sMessage }, window.Dialogs);
                Assert.Equal("", Window.Find(query, "txtMIXQueryData").Text);
                Assert.DoesNotContain("QueryOrder:", window.Log);
            }
        }
    }
}
