/*
 * A small query window where the user picks or types an account, enters an API name and a
 * parameter, and the query button hands all three to MainForm.SendQueryRequest. SetParent must run
 * before the first query, because the button handler calls through m_MainForm. The account list
 * and the result text are filled from outside through AddAccount, SetAccountIndex and
 * SetQueryData. Closing only hides the form, so the instance and its items stay alive for reuse.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using XQTradeAPITest;

namespace TradeObjTest
{
    public class QueryForm : Form
    {
        MainForm m_MainForm;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox ALLAccount;
        private System.Windows.Forms.TextBox txtMIXQueryData;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtAPI;
        private System.Windows.Forms.TextBox txtParam;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button QueryButton;
        private Button btnClose;

        public QueryForm()
        {
            InitializeComponent();
        }

        public void SetParent(MainForm pMainForm)
        {
            m_MainForm = pMainForm;
        }


        public void AddAccount(string strAccount)
        {
            ALLAccount.Items.Add(strAccount);
            // The count is above zero after any Add, so each added account resets the selection to
            // the first item.
            if (ALLAccount.Items.Count > 0)
            {
                ALLAccount.SelectedIndex = 0;
            }
        }

        public void SetAccountIndex(string strAccount)
        {
            for (int i = 0; i < ALLAccount.Items.Count; i++)
            {
                // Selects the first item whose text equals strAccount under culture-sensitive
                // CompareTo; if nothing matches, the selection stays as it was.
                if (ALLAccount.Items[i].ToString().CompareTo(strAccount) == 0)
                {
                    ALLAccount.SelectedIndex = i;
                    break;
                }
            }
        }

        public void SetQueryData(string strQueryData)
        {
            txtMIXQueryData.Text = strQueryData;
        }

        void QueryButton_Click(object sender, System.EventArgs e)
        {
            if (txtAPI.Text.Length <= 0)
            {
                MessageBox.Show("輸入API");
                return;
            }

            // The account text must contain a '|' separator. For example, "A|123" splits into two
            // parts and passes, while "A123" gives one part and is rejected.
            if (ALLAccount.Text.Split('|').Length <= 1)
            {
                MessageBox.Show("輸入帳號");
                return;
            }

            m_MainForm.SendQueryRequest(ALLAccount.Text, txtAPI.Text, txtParam.Text);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Hide();
        }
        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                if (components != null)
                    components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ALLAccount = new System.Windows.Forms.ComboBox();
            this.txtMIXQueryData = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtAPI = new System.Windows.Forms.TextBox();
            this.txtParam = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.QueryButton = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ALLAccount
            // 
            this.ALLAccount.FormattingEnabled = true;
            this.ALLAccount.Location = new System.Drawing.Point(9, 9);
            this.ALLAccount.Margin = new System.Windows.Forms.Padding(2);
            this.ALLAccount.Name = "ALLAccount";
            this.ALLAccount.Size = new System.Drawing.Size(212, 20);
            this.ALLAccount.TabIndex = 15;
            // 
            // txtMIXQueryData
            // 
            this.txtMIXQueryData.Location = new System.Drawing.Point(11, 58);
            this.txtMIXQueryData.Margin = new System.Windows.Forms.Padding(2);
            this.txtMIXQueryData.Multiline = true;
            this.txtMIXQueryData.Name = "txtMIXQueryData";
            this.txtMIXQueryData.Size = new System.Drawing.Size(392, 144);
            this.txtMIXQueryData.TabIndex = 16;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 36);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(74, 12);
            this.label1.TabIndex = 17;
            this.label1.Text = "MIXQDataAPI";
            // 
            // txtAPI
            // 
            this.txtAPI.Location = new System.Drawing.Point(89, 33);
            this.txtAPI.Margin = new System.Windows.Forms.Padding(2);
            this.txtAPI.Name = "txtAPI";
            this.txtAPI.Size = new System.Drawing.Size(65, 22);
            this.txtAPI.TabIndex = 18;
            // 
            // txtParam
            // 
            this.txtParam.Location = new System.Drawing.Point(247, 32);
            this.txtParam.Margin = new System.Windows.Forms.Padding(2);
            this.txtParam.Name = "txtParam";
            this.txtParam.Size = new System.Drawing.Size(156, 22);
            this.txtParam.TabIndex = 20;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(158, 36);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(85, 12);
            this.label2.TabIndex = 19;
            this.label2.Text = "MIXQDataParam";
            // 
            // QueryButton
            // 
            this.QueryButton.Location = new System.Drawing.Point(407, 30);
            this.QueryButton.Margin = new System.Windows.Forms.Padding(2);
            this.QueryButton.Name = "QueryButton";
            this.QueryButton.Size = new System.Drawing.Size(40, 24);
            this.QueryButton.TabIndex = 21;
            this.QueryButton.Text = "查詢";
            this.QueryButton.UseVisualStyleBackColor = true;
            this.QueryButton.Click += new System.EventHandler(this.QueryButton_Click);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(407, 177);
            this.btnClose.Margin = new System.Windows.Forms.Padding(2);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(40, 25);
            this.btnClose.TabIndex = 22;
            this.btnClose.Text = "關閉";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // QueryForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.ClientSize = new System.Drawing.Size(453, 209);
            this.ControlBox = false;
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.QueryButton);
            this.Controls.Add(this.txtParam);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtAPI);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtMIXQueryData);
            this.Controls.Add(this.ALLAccount);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "QueryForm";
            this.Text = "資料查詢";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
