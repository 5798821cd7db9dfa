/*
 * Drives the trade library from a Windows form: each button reads its arguments from text boxes,
 * calls one method of XQTradeApiMgr and appends the result to the log box. Init must succeed
 * before the event handler is attached. Login fills the account list that the order buttons and
 * the query window take their account from. Library events are moved to the UI thread, logged,
 * parsed into a dictionary and, when they carry a type attribute, added to the trade course that
 * the save and clear buttons act on. The query window calls back into SendQueryRequest, which
 * sends the reply back to that window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TradeObjTradeCourse;
using TradeUtitlty;
using XQTradeAPITest;

namespace TradeObjTest
{
    /// <summary>
    /// Test window of the trade library: a box for each argument, a button for each call of
    /// XQTradeApiMgr, and one log where every result and every event is written. Order events go
    /// into the trade course, and the data query window sends its queries through here.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// One manager per window: every button handler and the event subscription act on this
        /// instance, so Init, Login and the orders share its loaded library and session.
        /// </summary>
        private XQTradeApiMgr m_XQTradeApiMgr = new XQTradeApiMgr();
        private TradeCourse m_TradeCourse = new TradeCourse();
        private Utility m_Utility = new Utility();
        /// <summary>
        /// Created once and reused: the query button shows this same instance again, so its account
        /// list and last reply persist between openings.
        /// </summary>
        private QueryForm m_QueryForm = new QueryForm();

        public MainForm()
        {
            InitializeComponent();
            // Default location of the library under the application folder; the user may change it
            // before pressing Init.
            txtDllPath.Text = Application.StartupPath + "\\XQTradeAPI\\XQTradeAPI.dll";
            // Lets the query window call SendQueryRequest on this form.
            m_QueryForm.SetParent(this);
        }

        private void Log(string sText)
        {
            // Each entry ends with CRLF, which the tests match on, e.g. "GetDasIP: \r\n" when the
            // call returns an empty string.
            txtLog.AppendText(sText + "\r\n");
        }

        private static int ToInt(TextBox box)
        {
            // Any text that is not an integer, including an empty box, yields 0: "12" gives 12,
            // while "" or "1.5" gives 0. Blank order fields are therefore sent as 0 rather than
            // rejected here.
            int nValue = 0;
            int.TryParse(box.Text, out nValue);
            return nValue;
        }

        private void btnInit_Click(object sender, EventArgs e)
        {
            int nErrCode = 0;
            string sErrMsg = "";
            // On failure the handler returns before subscribing, so a library that did not load
            // never gets OnDataResponse attached.
            if (m_XQTradeApiMgr.Init(txtDllPath.Text, ref nErrCode, ref sErrMsg) == false)
            {
                Log("Init failed: " + txtDllPath.Text);
                return;
            }

            // Init may run again; the handler stays subscribed once.
            m_XQTradeApiMgr.OnDataResponseEvent -= OnDataResponse;
            m_XQTradeApiMgr.OnDataResponseEvent += OnDataResponse;
            Log("Init OK: " + txtDllPath.Text);
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            m_XQTradeApiMgr.Test();
        }

        private void btnFini_Click(object sender, EventArgs e)
        {
            m_XQTradeApiMgr.Fini();
            Log("Fini");
        }

        private void btnInitDas_Click(object sender, EventArgs e)
        {
            int nErrCode = 0;
            string sErrMsg = "";
            Log("InitDas: " + m_XQTradeApiMgr.InitDas(txtTradeDas.Text, txtCID.Text, ref nErrCode, ref sErrMsg));
        }

        private void btnSetDJPortalDas_Click(object sender, EventArgs e)
        {
            m_XQTradeApiMgr.SetDJPortalDas(txtDJPortal.Text, txtDJPortalForTrade.Text);
            Log("SetDJPortalDas: " + txtDJPortal.Text + ", " + txtDJPortalForTrade.Text);
        }

        private void btnGetDasIP_Click(object sender, EventArgs e)
        {
            Log("GetDasIP: " + m_XQTradeApiMgr.GetDasIP());
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            int nErrCode = 0;
            string sErrMsg = "";
            // A failed login logs the code and message the library filled in by ref, then returns
            // without touching the account lists.
            if (m_XQTradeApiMgr.Login(txtBrokerID.Text, txtUID.Text, txtPwd.Text, ref nErrCode, ref sErrMsg) == false)
            {
                Log("Login failed: nErrCode=" + nErrCode + " sErrMsg=" + sErrMsg);
                return;
            }

            Log("Login OK: " + txtUID.Text);
            // Accounts are fetched by index for this UID and added, in the library's order, to
            // both this combo box and the query window's list.
            int nCount = m_XQTradeApiMgr.GetAccountCount(txtUID.Text);
            for (int i = 0; i < nCount; i++)
            {
                string sAccount = m_XQTradeApiMgr.GetAccount(i, txtUID.Text);
                cbAccount.Items.Add(sAccount);
                m_QueryForm.AddAccount(sAccount);
            }
            // Selecting the first account makes cbAccount.Text non-empty, and that text is what
            // the order handlers pass as the account.
            if (cbAccount.Items.Count > 0)
                cbAccount.SelectedIndex = 0;
        }

        private void btnLogout_Click(object sender, EventArgs e)
        {
            // Only this form's combo box is emptied; the query window's account list keeps its
            // entries.
            Log("Logout: " + m_XQTradeApiMgr.Logout(txtUID.Text));
            cbAccount.Items.Clear();
            cbAccount.Text = "";
        }

        private void btnGetAccountList_Click(object sender, EventArgs e)
        {
            Log("GetAccountList: " + m_XQTradeApiMgr.GetAccountList(txtUID.Text));
        }

        private void btnSetLotSizeData_Click(object sender, EventArgs e)
        {
            Log("SetLotSizeData: " + m_XQTradeApiMgr.SetLotSizeData(txtLotSizeData.Text));
        }

        private void btnSetExecOrderType_Click(object sender, EventArgs e)
        {
            Log("SetExecOrderType: " + m_XQTradeApiMgr.SetExecOrderType(ToInt(txtExecOrderType)));
        }

        private void btnSetEchoType_Click(object sender, EventArgs e)
        {
            Log("SetEchoType: " + m_XQTradeApiMgr.SetEchoType(ToInt(txtCmdType), ToInt(txtEchoType)));
        }

        private void btnCASignCheck_Click(object sender, EventArgs e)
        {
            string sCASignData;
            // The sign data is logged and, on success, written out as the token; a false result
            // returns before any file is touched.
            bool bOK = m_XQTradeApiMgr.CASignCheck(txtUID.Text, out sCASignData);
            Log("CASignCheck: " + bOK + " " + sCASignData);
            if (bOK == false)
                return;

            string sPath = "";
            // The save location is looked up from the product name in txtProduct; SaveTokenToXQ's
            // result decides which of the two log lines follows.
            m_Utility.GetRegXQTokenPath(txtProduct.Text, ref sPath);
            if (m_Utility.SaveTokenToXQ(sPath, txtUID.Text, sCASignData))
                Log("Token saved: " + sPath + "\\" + txtUID.Text);
            else
                Log("Token not saved: no install location of " + txtProduct.Text);
        }

        private void btnGetSymbolIDs_Click(object sender, EventArgs e)
        {
            string sSymbolIDs = "";
            // sSymbolIDs is filled by ref; the type comes through ToInt, so a blank box asks for
            // type 0.
            bool bOK = m_XQTradeApiMgr.GetSymbolIDsForApi(ref sSymbolIDs, ToInt(txtType));
            Log("GetSymbolIDsForApi: " + bOK + " " + sSymbolIDs);
        }

        private void btnStockOrder_Click(object sender, EventArgs e)
        {
            // The account is whatever text the combo box holds, numeric fields go through ToInt,
            // and the price and emerging broker stay as text; the manager's reply string is logged
            // as returned.
            Log("Stock_NewOrder: " + m_XQTradeApiMgr.Stock_NewOrder(cbAccount.Text, ToInt(txtTradeDate), ToInt(txtTT), ToInt(txtOT),
                ToInt(txtBS), txtProductID.Text, ToInt(txtQty), ToInt(txtPriceType), txtPrice.Text, txtEmergingBroker.Text,
                ToInt(txtPayType), ToInt(txtCond), ToInt(txtPreOrder)));
        }

        private void btnFutOptOrder_Click(object sender, EventArgs e)
        {
            // Uses the same boxes as the stock order, in this method's argument order, plus the
            // offset, second product and second side boxes.
            Log("FutOpt_NewOrder: " + m_XQTradeApiMgr.FutOpt_NewOrder(cbAccount.Text, ToInt(txtTradeDate), ToInt(txtTT), txtProductID.Text,
                ToInt(txtBS), ToInt(txtPriceType), txtPrice.Text, ToInt(txtQty), ToInt(txtOffset), ToInt(txtCond),
                txtProductID2.Text, ToInt(txtBS2), ToInt(txtPreOrder)));
        }

        /// <summary>
        /// Runs on the library's thread; the work moves to the UI thread.
        /// </summary>
        private void OnDataResponse(int nEventID, string sResponseData)
        {
            // BeginInvoke queues the work on the UI thread and returns at once, so the library
            // thread is not held up and the log box and trade course are touched only from the
            // thread that owns them.
            BeginInvoke((MethodInvoker)delegate
            {
                Log("Event " + nEventID + ": " + sResponseData);
                Dictionary<string, string> arInfo = new Dictionary<string, string>();
                // Parses the response into key-value pairs; the trade course reads its fields by
                // these keys.
                m_Utility.ParserXmlDataToDictionary(sResponseData, ref arInfo);
                // Only responses that carry the type attribute become trade course rows; any other
                // event is logged and nothing more.
                if (arInfo.ContainsKey(TagDefine.ATTR_TYPE))
                    m_TradeCourse.AddTradeCourse(arInfo);
            });
        }

        private void btnSaveCSV_Click(object sender, EventArgs e)
        {
            // The name holds the local time to the second, so saves in different seconds make
            // different files. SaveCSVFile gets the name without an extension, and its boolean
            // result is logged after the ".csv" suffix.
            string sFileName = "TradeCourse_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
            Log("SaveCSVFile: " + sFileName + ".csv: " + m_TradeCourse.SaveCSVFile(sFileName));
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            m_TradeCourse.clear();
            Log("TradeCourse cleared");
        }

        private void btnQuery_Click(object sender, EventArgs e)
        {
            // Passes the current account before showing, so the query window preselects it.
            m_QueryForm.SetAccountIndex(cbAccount.Text);
            // Show is non-modal, and the same instance comes back each time, so earlier input
            // stays.
            m_QueryForm.Show();
        }

        /// <summary>
        /// The data query window's query: Key=Value|... params, the API as the Action, and the
        /// raw reply back into that window.
        /// </summary>
        public void SendQueryRequest(string sAccountID, string sAPI, string sParam)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            // The parameter text goes through the same parser as event data; e.g.
            // "<ProductID=2317>" becomes one entry, ProductID=2317.
            m_Utility.ParserXmlDataToDictionary(sParam, ref param);
            // The reply comes back synchronously; it is both logged under the API name and pushed
            // into the query window's result box.
            string sResult = m_XQTradeApiMgr.SendRequest(sAPI, sAccountID, param);
            Log(sAPI + ": " + sResult);
            m_QueryForm.SetQueryData(sResult);
        }

        #region Windows Form Designer generated code

        private TextBox txtDllPath, txtTradeDas, txtCID, txtDJPortal, txtDJPortalForTrade;
        private TextBox txtBrokerID, txtUID, txtPwd, txtProduct;
        private TextBox txtLotSizeData, txtExecOrderType, txtCmdType, txtEchoType, txtType;
        private TextBox txtTradeDate, txtTT, txtOT, txtBS, txtProductID, txtQty, txtPriceType, txtPrice;
        private TextBox txtEmergingBroker, txtPayType, txtCond, txtPreOrder, txtOffset, txtProductID2, txtBS2;
        private ComboBox cbAccount;
        private TextBox txtLog;
        /// <summary>
        /// Layout cursor used while the controls are built: X is where the next control goes on the
        /// current row, and Y is the row's top.
        /// </summary>
        private Point m_ptLayout;

        /// <summary>
        /// Builds the form row by row by moving m_ptLayout: NewRow starts a row, and each
        /// AddTextBox or AddButton places its control at the cursor and moves it right, so the call
        /// order fixes the layout. Box names come from their labels, which is how the tests find
        /// them.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            NewRow(8);
            this.txtDllPath = AddTextBox("DllPath", 520);
            AddButton("btnInit", "Init", this.btnInit_Click);
            AddButton("btnTest", "Test", this.btnTest_Click);
            AddButton("btnFini", "Fini", this.btnFini_Click);
            NewRow(34);
            this.txtTradeDas = AddTextBox("TradeDas", 120);
            this.txtCID = AddTextBox("CID", 80);
            AddButton("btnInitDas", "InitDas", this.btnInitDas_Click);
            this.txtDJPortal = AddTextBox("DJPortal", 120);
            this.txtDJPortalForTrade = AddTextBox("DJPortalForTrade", 120);
            AddButton("btnSetDJPortalDas", "SetDJPortalDas", this.btnSetDJPortalDas_Click);
            AddButton("btnGetDasIP", "GetDasIP", this.btnGetDasIP_Click);
            NewRow(34);
            this.txtBrokerID = AddTextBox("BrokerID", 80);
            this.txtUID = AddTextBox("UID", 100);
            this.txtPwd = AddTextBox("Pwd", 100);
            this.txtPwd.PasswordChar = '*';
            AddButton("btnLogin", "Login", this.btnLogin_Click);
            AddButton("btnLogout", "Logout", this.btnLogout_Click);
            AddButton("btnGetAccountList", "GetAccountList", this.btnGetAccountList_Click);
            this.txtProduct = AddTextBox("Product", 100);
            AddButton("btnCASignCheck", "CASignCheck", this.btnCASignCheck_Click);
            NewRow(34);
            this.txtLotSizeData = AddTextBox("LotSizeData", 100);
            AddButton("btnSetLotSizeData", "SetLotSizeData", this.btnSetLotSizeData_Click);
            this.txtExecOrderType = AddTextBox("ExecOrderType", 40);
            AddButton("btnSetExecOrderType", "SetExecOrderType", this.btnSetExecOrderType_Click);
            this.txtCmdType = AddTextBox("CmdType", 40);
            this.txtEchoType = AddTextBox("EchoType", 40);
            AddButton("btnSetEchoType", "SetEchoType", this.btnSetEchoType_Click);
            NewRow(34);
            this.cbAccount = new ComboBox();
            this.cbAccount.Name = "cbAccount";
            this.cbAccount.Location = m_ptLayout;
            this.cbAccount.Width = 200;
            this.Controls.Add(this.cbAccount);
            m_ptLayout.X += 208;
            this.txtTradeDate = AddTextBox("TradeDate", 70);
            this.txtTT = AddTextBox("TT", 30);
            this.txtOT = AddTextBox("OT", 30);
            this.txtBS = AddTextBox("BS", 30);
            this.txtProductID = AddTextBox("ProductID", 70);
            this.txtQty = AddTextBox("Qty", 50);
            this.txtPriceType = AddTextBox("PriceType", 30);
            this.txtPrice = AddTextBox("Price", 60);
            NewRow(34);
            this.txtEmergingBroker = AddTextBox("EmergingBroker", 60);
            this.txtPayType = AddTextBox("PayType", 30);
            this.txtCond = AddTextBox("Cond", 30);
            this.txtPreOrder = AddTextBox("PreOrder", 30);
            AddButton("btnStockOrder", "Stock_NewOrder", this.btnStockOrder_Click);
            this.txtOffset = AddTextBox("Offset", 30);
            this.txtProductID2 = AddTextBox("ProductID2", 70);
            this.txtBS2 = AddTextBox("BS2", 30);
            AddButton("btnFutOptOrder", "FutOpt_NewOrder", this.btnFutOptOrder_Click);
            NewRow(34);
            this.txtType = AddTextBox("Type", 40);
            AddButton("btnGetSymbolIDs", "GetSymbolIDsForApi", this.btnGetSymbolIDs_Click);
            AddButton("btnSaveCSV", "存檔", this.btnSaveCSV_Click);
            AddButton("btnClear", "清除", this.btnClear_Click);
            AddButton("btnQuery", "資料查詢", this.btnQuery_Click);
            NewRow(34);
            this.txtLog = new TextBox();
            this.txtLog.Name = "txtLog";
            this.txtLog.Multiline = true;
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = ScrollBars.Vertical;
            this.txtLog.Location = m_ptLayout;
            this.txtLog.Size = new Size(960, 360);
            this.txtLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.Controls.Add(this.txtLog);
            // 
            // MainForm
            // 
            this.ClientSize = new Size(976, m_ptLayout.Y + 368);
            this.Name = "MainForm";
            this.Text = "TradeObjTest";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Starts a row at the left margin below the last one: from the initial Y of 0, the first
        /// NewRow(8) puts the first row at Y=8, and each NewRow(34) goes 34 pixels lower.
        /// </summary>
        private void NewRow(int nHeight)
        {
            m_ptLayout = new Point(8, m_ptLayout.Y + nHeight);
        }

        // A label and, after it, a box named "txt" + the label's text.
        private TextBox AddTextBox(string sLabel, int nWidth)
        {
            Label label = new Label();
            label.AutoSize = true;
            label.Text = sLabel;
            // The label sits 4 pixels below the row's top so its text lines up with the box text.
            label.Location = new Point(m_ptLayout.X, m_ptLayout.Y + 4);
            this.Controls.Add(label);
            // Advances past the label plus a 2 pixel gap; e.g. from X=8, a label 50 wide and a box
            // 120 wide leave the cursor at 8+52+128 = 188.
            m_ptLayout.X += label.PreferredWidth + 2;

            TextBox box = new TextBox();
            // The name must match what the handlers' fields and the tests expect, e.g. label "UID"
            // gives txtUID, which the tests find through Controls.Find.
            box.Name = "txt" + sLabel;
            box.Location = m_ptLayout;
            box.Width = nWidth;
            this.Controls.Add(box);
            m_ptLayout.X += nWidth + 8;
            return box;
        }

        private void AddButton(string sName, string sText, EventHandler onClick)
        {
            Button button = new Button();
            button.Name = sName;
            button.Text = sText;
            button.AutoSize = true;
            // Placed one pixel above the row's top, unlike the text boxes.
            button.Location = new Point(m_ptLayout.X, m_ptLayout.Y - 1);
            button.Click += onClick;
            this.Controls.Add(button);
            // Advances by the button's autosized width plus an 8 pixel gap.
            m_ptLayout.X += button.PreferredSize.Width + 8;
        }

        #endregion
    }
}
