using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The windows share one message loop and the library stand-in's state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TradeObjTest.Tests
{
    /// <summary>
    /// A MainForm as Program.Main makes it, driven through its controls by Name. Every modal
    /// window (message box, folder dialog) that opens meanwhile is closed or, for a folder dialog
    /// in ExportCsv, answered; its text is kept.
    /// </summary>
    sealed class Window : IDisposable
    {
        public readonly MainForm Form = new MainForm();
        public readonly List<string> Dialogs = new List<string>();
        private readonly System.Windows.Forms.Timer m_Timer = new System.Windows.Forms.Timer();
        private DialogResult m_FolderAnswer = DialogResult.Cancel;

        /// <summary>Where the build puts the library stand-in beside these tests, in the form of
        /// MainForm's default path (the test host runs from elsewhere).</summary>
        public static readonly string DllPath =
            AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') + "\\XQTradeAPI\\XQTradeAPI.dll";

        public Window()
        {
            Form.Show();
            m_Timer.Interval = 50;
            m_Timer.Tick += delegate { CloseDialogs(); };
            m_Timer.Start();
        }

        public static Control Find(Control parent, string name)
        {
            return parent.Controls.Find(name, true).Single();
        }

        public string this[string name]
        {
            get { return Find(Form, name).Text; }
            set { Find(Form, name).Text = value; }
        }

        public string Log
        {
            get { return this["txtLog"]; }
        }

        public void Click(string name)
        {
            ((Button)Find(Form, name)).PerformClick();
        }

        /// <summary>Loads the library stand-in and starts it with a DAS.</summary>
        public Window Init()
        {
            this["txtDllPath"] = DllPath;
            Click("btnInit");
            this["txtTradeDas"] = "das.test";
            this["txtCID"] = "cid";
            Click("btnInitDas");
            return this;
        }

        public Window Login(string sUID)
        {
            Init();
            this["txtBrokerID"] = "9A95";
            this["txtUID"] = sUID;
            this["txtPwd"] = "pwd";
            Click("btnLogin");
            return this;
        }

        /// <summary>Pumps the UI thread until the check holds, for 20 seconds at most.</summary>
        public void WaitFor(Func<bool> done)
        {
            DateTime until = DateTime.Now.AddSeconds(20);
            while (!done() && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done(), "timed out; log: " + Log);
        }

        /// <summary>
        /// Runs an export whose folder dialog is answered, OK by default: it then keeps its
        /// starting folder, the current directory, a new temporary folder here. Returns the CSV's
        /// lines read as Big5, or null when none was written.
        /// </summary>
        public string[] ExportCsv(Action save, DialogResult answer = DialogResult.OK)
        {
            string sOldDirectory = Environment.CurrentDirectory;
            string sFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sFolder);
            try
            {
                Environment.CurrentDirectory = sFolder;
                m_FolderAnswer = answer;
                save();
                string sFile = Directory.GetFiles(sFolder, "*.csv").SingleOrDefault();
                return sFile == null ? null : File.ReadAllLines(sFile, Encoding.GetEncoding("big5"));
            }
            finally
            {
                m_FolderAnswer = DialogResult.Cancel;
                Environment.CurrentDirectory = sOldDirectory;
                Directory.Delete(sFolder, true);
            }
        }

        public int Count(string sText)
        {
            return Log.Split(new[] { sText }, StringSplitOptions.None).Length - 1;
        }

        private void CloseDialogs()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
            {
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                Dialogs.Add(text != null ? (string)text.GetValue(form) : form.Text);
                if (text == null && m_FolderAnswer == DialogResult.OK)
                    ((Button)form.AcceptButton).PerformClick();
                else
                    form.Close();
            }
        }

        public void Dispose()
        {
            // The stand-in's state outlives the window: Fini leaves it clean for the next test.
            if (Log.Contains("Init OK"))
                Click("btnFini");
            m_Timer.Dispose();
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
        }
    }
}
