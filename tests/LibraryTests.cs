/*
 * Checks the window's first row: the default library path, loading the library from a good path
 * and a bad one, the self-test call, and that calls fail after Fini. Each test builds its own
 * Window and disposes of it.
 */
using System.Windows.Forms;
using Xunit;

namespace TradeObjTest.Tests
{
    /// <summary>The window, loading the library, its self-test and release.</summary>
    public class LibraryTests
    {
        [Fact]
        public void Start_ShowsTheDefaultDllPath()
        {
            // Application.StartupPath here is the test host's folder, so this checks only how
            // MainForm builds the path.
            using (Window window = new Window())
                Assert.Equal(Application.StartupPath + "\\XQTradeAPI\\XQTradeAPI.dll", window["txtDllPath"]);
        }

        [Fact]
        public void Init_LoadsTheLibrary()
        {
            using (Window window = new Window())
            {
                // DllPath points at the library built beside the tests, because the test host's
                // own folder holds none.
                window["txtDllPath"] = Window.DllPath;
                window.Click("btnInit");
                Assert.Contains("Init OK", window.Log);
                Assert.Empty(window.Dialogs);
            }
        }

        [Fact]
        public void Init_OfAPathThatDoesNotLoad_Fails()
        {
            using (Window window = new Window())
            {
                window["txtDllPath"] = "C:\\nowhere\\XQTradeAPI\\XQTradeAPI.dll";
                window.Click("btnInit");
                Assert.Contains("Init failed", window.Log);
                // The failure also brings up exactly one message box, which Window's timer closes
                // and records.
                Assert.Equal(new[] { "XQTradeAPI DLL 初始化失敗" }, window.Dialogs);
            }
        }

        [Fact]
        public void Test_ShowsTheLibrarysReply()
        {
            using (Window window = new Window().Init())
            {
                window.Click("btnTest");
                Assert.Contains("stand-in", Assert.Single(window.Dialogs));
                Assert.Contains("DAS: das.test", window.Dialogs[0]);
            }
        }

        [Fact]
        public void Fini_ThenCallsFail()
        {
            using (Window window = new Window().Init())
            {
                // After Fini the library refuses calls: GetDasIP raises one dialog and returns an
                // empty string, which is logged as an empty entry.
                window.Click("btnFini");
                window.Click("btnGetDasIP");
                Assert.Contains("Init has not run", Assert.Single(window.Dialogs));
                Assert.Contains("GetDasIP: \r\n", window.Log);
            }
        }
    }
}
