/*
 * Collects order-event rows, each a string dictionary, and exports them as a Big5-encoded CSV file
 * in a folder the user picks. Rows are added through AddTradeCourse and kept in memory until
 * clear; SaveCSVFile writes one header line and then one line per row, in the order the rows were
 * added. FormatRowInfo picks the field keys by the row's Type value (1 or 2) and turns coded
 * values into Chinese labels through the Get…String helpers. Every line is built through
 * FormatString, which puts commas between columns and writes "--" for empty cells. Lookups go
 * through Utility.GetDictionaryValue, so a missing key reads as an empty string.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Text;
using TradeUtitlty;

namespace TradeObjTradeCourse
{
    public class TradeCourse
    {
        /// <summary>
        /// Codes of a row's ActionType field. GetActionTypeString compares the parsed field against
        /// these values, so a new code needs both an entry here and a case there.
        /// </summary>
        public enum TradeType : ushort
        {
            NewOrder    = 0,         //新單
            ModifyVol   = 1,         //改量
            ModifyPrice = 2,         //改價
            DeleteOrder = 3,         //刪單
        };

        /// <summary>
        /// Rows in the order they were added, which is the order SaveCSVFile writes them. Each
        /// entry is a copy made in AddTradeCourse.
        /// </summary>
        private List<Dictionary<string, string>> m_arTradeCourse = new List<Dictionary<string, string>>();
        private Utility m_Utility = new Utility();

        public TradeCourse()
        {
        }

        // clear
        public void clear()
        {
            m_arTradeCourse.Clear();
        }

        public void AddTradeCourse(Dictionary<string, string> arInfo)
        {
            // The dictionary is copied, so later changes to the caller's dictionary do not alter
            // the stored row.
            m_arTradeCourse.Add(new Dictionary<string, string>(arInfo));
        }

        // 存檔
        public bool SaveCSVFile(string strFileName)
        {
            // Only the text before the first dot is kept, so the extension is always .csv; for
            // example "report.v2.txt" becomes "report".
            if (strFileName.Contains("."))
            {
                strFileName = strFileName.Substring(0, strFileName.IndexOf('.'));
            }

            FolderBrowserDialog Dialog = new FolderBrowserDialog();
            // The folder dialog opens at the process's current directory.
            Dialog.SelectedPath = System.Environment.CurrentDirectory;
            // On cancel nothing is written.
            if (Dialog.ShowDialog() != DialogResult.OK)
                return false;

            // With append set to false, any file of the same name in that folder is replaced;
            // labels and values are written in the Big5 code page.
            using (StreamWriter sw = new StreamWriter(Dialog.SelectedPath + "\\" + strFileName + ".csv", false, Encoding.GetEncoding("big5")))
            {
                // A failure while writing is printed to the console and returned as false; the
                // rows written before it stay in the file.
                try
                {
                    // Title
                    sw.WriteLine(FormatTitleInfo());
                    // 內容
                    for (int cnt = 0; cnt < m_arTradeCourse.Count; cnt++)
                    {
                        // A row whose Type, ActionType or code fields are not numeric makes
                        // Convert throw here, which ends the loop through the catch below.
                        sw.WriteLine(FormatRowInfo(m_arTradeCourse[cnt]));
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception: " + e.Message);
                    return false;
                }
                finally
                {
                    // Runs on both success and failure, after the catch has already chosen false
                    // as the return value.
                    Console.WriteLine("Executing finally block.");
                }
            }

            return true;
        }

        // 格式標題
        private string FormatTitleInfo()
        {
            string strOutput = string.Empty;

            // These eleven titles match, in order, the eleven cells FormatRowInfo writes for both
            // Type 1 and Type 2 rows, so adding a column means changing all three lists.
            FormatString(ref strOutput, "動作");
            FormatString(ref strOutput, "帳號");
            FormatString(ref strOutput, "時間");
            FormatString(ref strOutput, "委託書號");
            FormatString(ref strOutput, "委託單號");
            FormatString(ref strOutput, "商品名稱");
            FormatString(ref strOutput, "買賣別");
            FormatString(ref strOutput, "有效數量");
            FormatString(ref strOutput, "價格");
            FormatString(ref strOutput, "修改數量");
            FormatString(ref strOutput, "修改價格");

            return strOutput;
        }

        // 格式內容
        private string FormatRowInfo(Dictionary<string, string> RowInfo)
        {
            string strOutput = string.Empty;

            // Type selects the key set. Type 1 reads order numbers from F9/F15, side from F4 and
            // price from F7/F6. Type 2 reads them from F3/F2, F7 and F12/F11. An empty Type makes
            // Convert.ToInt32 throw a FormatException.
            if (Convert.ToInt32(m_Utility.GetDictionaryValue(RowInfo, "Type")) == 1)                          //1 ConfirmMessage (Type:1)
            {
                FormatString(ref strOutput, GetActionTypeString(m_Utility.GetDictionaryValue(RowInfo, "ActionType")));         //動作
                FormatString(ref strOutput, m_Utility.GetDictionaryValue(RowInfo, "F0"));    //帳號
                FormatString(ref strOutput, m_Utility.GetDictionaryValue(RowInfo, "OrderTime"));         //狀態從字典檔中讀取時間
                FormatString(ref strOutput, m_Utility.GetDictionaryValue(RowInfo, "F9"));    //委託書號
                FormatString(ref strOutput, m_Utility.GetDictionaryValue(RowInfo, "F15"));   //委託單號
                FormatString(ref strOutput, m_Utility.GetDictionaryValue(RowInfo, "F5"));    //商品
                FormatString(ref strOutput, GetBSString(m_Utility.GetDictionaryValue(RowInfo, "F4")));//買賣別
                // Volumes above 1000 are divided by 1000 with integer division: 2500 becomes 2,
                // while 1000 itself is written unchanged.
                int iVol = Convert.ToInt32(m_Utility.GetDictionaryValue(RowInfo, "F18"));            //數量單位
                if (iVol > 1000)
                    FormatString(ref strOutput, (iVol / 1000).ToString());       //數量 
                else
                    FormatString(ref strOutput, iVol.ToString());       //數量 
                // A nonempty, nonzero F7 is written as the price. Otherwise the condition code in
                // F6 is written as its label; for example, F7 "0" with F6 "4" gives 市價.
                if (m_Utility.GetDictionaryValue(RowInfo, "F7").Length > 0 && Convert.ToDouble(m_Utility.GetDictionaryValue(RowInfo, "F7")) != 0)
                    FormatString(ref strOutput, m_Utility.GetDictionaryValue(RowInfo, "F7"));    //市價
                else
                    FormatString(ref strOutput, GetPTString(m_Utility.GetDictionaryValue(RowInfo, "F6")));    //市價

                FormatString(ref strOutput, m_Utility.GetDictionaryValue(RowInfo, "UserQCancel"));	            //修改量
                //※1.改量、改價、刪單時。選市價時，委回-價格欄位有存資料，此時需檢查市價是否有值來判斷
                if (m_Utility.GetDictionaryValue(RowInfo, "NewPT").Length > 0 && Convert.ToInt32(m_Utility.GetDictionaryValue(RowInfo, "NewPT")) != 0)
                    FormatString(ref strOutput, GetPTString(m_Utility.GetDictionaryValue(RowInfo, "NewPT")));    //修改價
                else
                    FormatString(ref strOutput, m_Utility.GetDictionaryValue(RowInfo, "NewPrice"));      //價格 
            }
            else if (Convert.ToInt32(m_Utility.GetDictionaryValue(RowInfo, "Type")) == 2)                           //2 RtnOrder指令(Type:2)
            {
                FormatString(ref strOutput, GetActionTypeString(m_Utility.GetDictionaryValue(RowInfo, "ActionType")));               //動作
                FormatString(ref strOutput, m_Utility.GetDictionaryValue(RowInfo, "F0"));          //帳號
                FormatString(ref strOutput, m_Utility.GetDictionaryValue(RowInfo, "OrderTime"));               //狀態從字典檔中讀取時間
                FormatString(ref strOutput, m_Utility.GetDictionaryValue(RowInfo, "F3"));          //委託書號
                FormatString(ref strOutput, m_Utility.GetDictionaryValue(RowInfo, "F2"));          //委託單號
                FormatString(ref strOutput, m_Utility.GetDictionaryValue(RowInfo, "F5"));          //商品
                FormatString(ref strOutput, GetBSString(m_Utility.GetDictionaryValue(RowInfo, "F7")));               //買賣別
                // Unlike Type 1, F18 is written exactly as received, without the division by 1000.
                FormatString(ref strOutput, m_Utility.GetDictionaryValue(RowInfo, "F18"));         //數量
                if (m_Utility.GetDictionaryValue(RowInfo, "F12").Length > 0 && Convert.ToDouble(m_Utility.GetDictionaryValue(RowInfo, "F12")) != 0)
                    FormatString(ref strOutput, m_Utility.GetDictionaryValue(RowInfo, "F12"));         //市價
                else
                    FormatString(ref strOutput, GetPTString(m_Utility.GetDictionaryValue(RowInfo, "F11")));         //市價
                FormatString(ref strOutput, m_Utility.GetDictionaryValue(RowInfo, "UserQCancel"));	                     //修改量
                //※1.改量、改價、刪單時。選市價時，委回-價格欄位有存資料，此時需檢查市價是否有值來判斷
                if (m_Utility.GetDictionaryValue(RowInfo, "NewPT").Length > 0 && Convert.ToInt32(m_Utility.GetDictionaryValue(RowInfo, "NewPT")) != 0)
                    FormatString(ref strOutput, GetPTString(m_Utility.GetDictionaryValue(RowInfo, "NewPT")));    //修改價
                else
                    FormatString(ref strOutput, m_Utility.GetDictionaryValue(RowInfo, "NewPrice"));                 //價格     
            }
            // A Type other than 1 or 2 returns an empty string, which SaveCSVFile writes as an
            // empty line.
            return strOutput;
        }

        // 格式化ActionType狀態
        private string GetActionTypeString(string strType)
        {
            string strOutput = string.Empty;

            // Empty input gives an empty label. An integer outside 0–3 also gives an empty label,
            // which FormatString then writes as "--".
            if (strType.Length <= 0)
            {
                return strOutput;
            }

            switch (Convert.ToInt32(strType))
            {
                case (int)TradeType.NewOrder: //0
                    strOutput = "新單";
                    break;
                case (int)TradeType.ModifyVol: //1
                    strOutput = "改量";
                    break;
                case (int)TradeType.ModifyPrice: //2
                    strOutput = "改價";
                    break;
                case (int)TradeType.DeleteOrder: //3
                    strOutput = "刪單";
                    break;
            }

            return strOutput;
        }

        // 格式化臨停條件
        private string GetPTString(string strType)
        {
            string strOutput = string.Empty;

            if (strType.Length <= 0)
            {
                return strOutput;
            }

            // Codes 1 to 4 map to labels; any other integer, including 0, returns empty, and
            // non-numeric text throws a FormatException.
            switch (Convert.ToInt32(strType))
            {
                case 1:
                    strOutput = "漲停";
                    break;
                case 2:
                    strOutput = "跌停";
                    break;
                case 3:
                    strOutput = "平盤";
                    break;
                case 4:
                    strOutput = "市價";
                    break;
            }
            return strOutput;
        }

        // 格式化買賣別
        private string GetBSString(string strType)
        {
            string strOutput = string.Empty;

            if (strType.Length <= 0)
            {
                return strOutput;
            }

            // Only 1 and 2 have labels; other integers return empty, and non-numeric text throws a
            // FormatException.
            switch (Convert.ToInt32(strType))
            {
                case 1:
                    strOutput = "買進";
                    break;
                case 2:
                    strOutput = "賣出";
                    break;
            }
            return strOutput;
        }

        // 格式化csv
        private void FormatString(ref string strLine, string strContent)
        {
            // The first column has no separator before it; when empty, it is "--" like the others.
            if (strLine.Length <= 0)
            {
                // Trace: "" with "A" gives "A"; then "" gives "A,--"; then "B" gives "A,--,B".
                // Content is not quoted, so a comma inside a value adds a column.
                strLine = strContent.Length > 0 ? strContent : "--";
                return;
            }
            if (strContent.Length > 0)
            {
                strLine += ",";
                strLine += strContent;
                return;
            }
            strLine += ",--";
        }
    }
}
