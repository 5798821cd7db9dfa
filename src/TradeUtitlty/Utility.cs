/*
 * Provides helper routines: string-dictionary lookup and upsert, parsing a pipe-delimited
 * key=value string into a dictionary, reading a product's install folder from the current user's
 * Uninstall registry key, and writing a text file in Big5. The methods share no fields and do not
 * call each other, so each can be used on its own in any order.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TradeUtitlty
{
    public class Utility
    {
        public Utility() { }

        /* input:dictionary                                                */
        /* output:return string                                            */
        /* description:use key get value                                   */
        /* If key doesn't exist,or data is empty, will return Empty string */
        public string GetDictionaryValue(Dictionary<string, string> RowInfo, string strKey)
        {
            // An empty key and a key absent from the dictionary both give "", so callers cannot
            // tell a missing key from an empty stored value.
            string strOutput = "";

            if (strKey.Length <= 0)
            {
                return strOutput;
            }

            if (RowInfo.ContainsKey(strKey) == true)
            {
                strOutput = RowInfo[strKey];
            }

            return strOutput;
        }

        /* input:dictionary ref,string,string                          */
        /* output:return void                                          */
        /* description:use dictionary ref、key and data to set data    */
        public void SetDictionaryValue(ref Dictionary<string, string> RowInfo, string strKey, string strValue)
        {
            // Adds the key when it is absent and overwrites its value when present, so repeated
            // keys never throw here.
            if (RowInfo.ContainsKey(strKey) == true)
            {
                RowInfo[strKey] = strValue;
            }
            else
            {
                RowInfo.Add(strKey, strValue);
            }
        }

        /* input:xml string、dictionary ref                            */
        /* output:return void                                          */
        /* description:有了xmlstring將其轉換為dictionary走送委託路徑    */
        public void ParserXmlDataToDictionary(string strXmlData, ref Dictionary<string, string> arInfo)
        {
            if (strXmlData.Length <= 0)
            {
                return;
            }
            // Angle brackets are removed anywhere in the text, not only at the ends; for example
            // "<F0=123|F4=1>" becomes "F0=123|F4=1" and yields F0="123" and F4="1".
            strXmlData = strXmlData.Replace("<", "");
            strXmlData = strXmlData.Replace(">", "");
            // | is a separator
            string[] sep1 = { "|" };
            string[] strSplit = strXmlData.Split(sep1, StringSplitOptions.RemoveEmptyEntries);
            foreach (string strItem in strSplit)
            {
                if (strItem.Length > 0)
                {
                    //= is a separator
                    string[] sep2 = { "=" };
                    string[] strTmp = strItem.Split(sep2, StringSplitOptions.RemoveEmptyEntries);
                    // Only items with exactly one nonempty key and one nonempty value are kept.
                    // "A=" and "A=B=C" are skipped, because empty parts are dropped and a value
                    // containing '=' splits into three.
                    if (strTmp.Length == 2)
                    {
                        // Add throws ArgumentException if the key is already in arInfo, including
                        // keys that were there before this call.
                        arInfo.Add(strTmp[0], strTmp[1]);
                    }
                }
            }
        }

        // 取得登錄檔下安裝XQ路徑
        public bool GetRegXQTokenPath(string sProd, ref string sPath)
        {
            const string USER_ROOT = "HKEY_CURRENT_USER";
            string Key = String.Format("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{0}\\", sProd);

            // GetValue returns null when the registry key is missing and the default "" when
            // InstallLocation is missing; in both cases sPath keeps its incoming value.
            string Value = (string)Microsoft.Win32.Registry.GetValue(USER_ROOT + "\\" + Key, "InstallLocation", "");

            if (Value != null && Value.Length > 0)
            {
                sPath = Value + "\\token";
            }
            // Returns true whether or not a path was found, so callers can detect a hit only by a
            // change in sPath.
            return true;
        }
        // 寫入Token到XQ路徑
        public bool SaveTokenToXQ(string sFilePath, string sFileName, string sTextContent)
        {
            if (sFilePath.Length <= 0 || sFileName.Length <= 0)
            {
                return false;
            }
            // 檢查資料夾是否存在
            if (!System.IO.Directory.Exists(sFilePath))
            {
                // Folder creation sits outside the try, so its exceptions reach the caller instead
                // of turning into a false result.
                System.IO.Directory.CreateDirectory(sFilePath);
            }

            try
            {
                // Any existing file is overwritten, and WriteLine adds a line break after the
                // content.
                using (StreamWriter sw = new StreamWriter(sFilePath + "\\" + sFileName, false, Encoding.GetEncoding("big5")))
                {
                    sw.WriteLine(sTextContent);
                    sw.Close();
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
