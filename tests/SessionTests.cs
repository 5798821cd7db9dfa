/*
 * Covers the session calls that come before any order: choosing the DAS, login and logout with the
 * account lists, the settings calls, the CA sign check with its token file, and the symbol table.
 * The test that needs a token location creates its own registry key and folder and removes both
 * afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace TradeObjTest.Tests
{
    /// <summary>DAS, login and accounts, settings, CA sign and token, symbol table.</summary>
    public class SessionTests
    {
        [Fact]
        public void Das_InitDasThenDJPortal_ChangesTheDasInUse()
        {
            using (Window window = new Window().Init())
            {
                window.Click("btnGetDasIP");
                window["txtDJPortal"] = "portal.test";
                window["txtDJPortalForTrade"] = "trade.test";
                window.Click("btnSetDJPortalDas");
                window.Click("btnGetDasIP");
                // Init already ran InitDas with das.test, so the first GetDasIP shows that host;
                // SetDJPortalDas then switches it to the trade portal.
                Assert.Contains("InitDas: True\r\nGetDasIP: das.test\r\n", window.Log);
                Assert.EndsWith("GetDasIP: trade.test\r\n", window.Log);
            }
        }

        [Fact]
        public void Login_FillsBothAccountLists_AndLogoutEmptiesMainForms()
        {
            using (Window window = new Window().Login("u1"))
            {
                // Each UID has two accounts, in this order, in both lists.
                string[] accounts = { "S|9A95-u1", "F|9A95-u1" };
                ComboBox cbAccount = (ComboBox)Window.Find(window.Form, "cbAccount");
                Assert.Equal(accounts, cbAccount.Items.Cast<string>());
                window.Click("btnQuery");
                QueryForm query = Application.OpenForms.OfType<QueryForm>().Single();
                Assert.Equal(accounts, ((ComboBox)Window.Find(query, "ALLAccount")).Items.Cast<string>());

                // Logout empties the main combo box; the query window's list is not checked
                // afterwards.
                window.Click("btnLogout");
                Assert.Empty(cbAccount.Items);
                Assert.Contains("Logout: True", window.Log);
            }
        }

        [Fact]
        public void Login_WithoutPassword_LogsErrCodeAndErrorMsg()
        {
            using (Window window = new Window().Init())
            {
                window["txtBrokerID"] = "9A95";
                window["txtUID"] = "u1";
                window.Click("btnLogin");
                // With no password the library returns code 2; the handler logs it and returns
                // before any account is added.
                Assert.Contains("Login failed: nErrCode=2 sErrMsg=Pwd is empty", window.Log);
                Assert.Contains("Pwd is empty", Assert.Single(window.Dialogs));
                Assert.Empty(((ComboBox)Window.Find(window.Form, "cbAccount")).Items);
            }
        }

        [Fact]
        public void GetAccountList_LogsTheUIDsAccounts()
        {
            using (Window window = new Window().Login("u2"))
            {
                window.Click("btnGetAccountList");
                // GetAccountList returns the accounts joined by commas.
                Assert.Contains("GetAccountList: S|9A95-u2,F|9A95-u2", window.Log);
            }
        }

        [Fact]
        public void Settings_AreSentAndShownByTest()
        {
            using (Window window = new Window().Init())
            {
                window["txtLotSizeData"] = "2330:1000";
                window["txtExecOrderType"] = "2";
                window["txtCmdType"] = "1";
                window["txtEchoType"] = "3";
                window.Click("btnSetLotSizeData");
                window.Click("btnSetExecOrderType");
                window.Click("btnSetEchoType");
                window.Click("btnTest");
                // Each setting call returns True, and the Test call then shows all of them in one
                // message box.
                Assert.Contains("SetLotSizeData: True\r\nSetExecOrderType: True\r\nSetEchoType: True", window.Log);
                string sReply = Assert.Single(window.Dialogs);
                Assert.Contains("LotSizeData: 2330:1000\r\nExecOrderType: 2\r\nCmdType: 1\r\nEchoType: 3", sReply);
            }
        }

        [Fact]
        public void CASignCheck_SavesTheTokenInTheProductsInstallLocation()
        {
            // A unique product name keeps this run's registry key and folder apart from any other.
            string sProduct = "TradeObjTest.Tests." + Guid.NewGuid().ToString("N");
            // MainForm's lookup finds the install location under this current-user Uninstall key,
            // named after the product.
            string sKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + sProduct;
            string sInstall = Path.Combine(Path.GetTempPath(), sProduct);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(sKey))
                key.SetValue("InstallLocation", sInstall);
            try
            {
                using (Window window = new Window().Login("u3"))
                {
                    window["txtProduct"] = sProduct;
                    window.Click("btnCASignCheck");
                    // The token file, named by the UID, sits in a token folder under the install
                    // location and is read as Big5.
                    string sToken = File.ReadAllText(Path.Combine(sInstall, "token", "u3"), Encoding.GetEncoding("big5"));
                    Assert.Contains("\"UID\":\"u3\",\"CASign\":\"", sToken);
                    // The log line holds the same sign data as the file, minus trailing
                    // whitespace.
                    Assert.Contains("CASignCheck: True " + sToken.TrimEnd(), window.Log);
                    Assert.Contains("Token saved: " + sInstall + "\\token\\u3", window.Log);
                }
            }
            finally
            {
                // Cleanup runs even when an assertion fails and deletes both the key and the
                // folder with the token.
                Registry.CurrentUser.DeleteSubKeyTree(sKey);
                Directory.Delete(sInstall, true);
            }
        }

        [Fact]
        public void CASignCheck_WithoutInstallLocation_SavesNoToken()
        {
            using (Window window = new Window().Login("u4"))
            {
                // No key exists for this name, so the sign check passes but the save reports no
                // install location.
                window["txtProduct"] = "TradeObjTest.Tests.NotInstalled";
                window.Click("btnCASignCheck");
                Assert.Contains("CASignCheck: True", window.Log);
                Assert.Contains("Token not saved", window.Log);
            }
        }

        [Fact]
        public void GetSymbolIDs_LogsTheTableOfTheType()
        {
            using (Window window = new Window().Init())
            {
                window["txtType"] = "1";
                window.Click("btnGetSymbolIDs");
                // Type 1 returns its symbols as a comma-separated list.
                Assert.Contains("GetSymbolIDsForApi: True TXF,MXF,TXO", window.Log);
            }
        }
    }
}
