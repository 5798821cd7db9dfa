/*
 * Drives a native trading DLL through one JSON request channel and one event callback. JsonUtil
 * reads properties from LitJson objects and returns empty or null instead of throwing.
 * XQTradeApiMgr.Init loads the DLL with DllInvok, binds the generic call export and the
 * callback-registration export, and registers a managed handler. The request methods then check
 * that binding, build an Action/Param object with GenerateJsonParam and call the export. Most of
 * them pass the reply through ParseJsonResultOK and IsResultOK or read one property from it.
 * Events pushed by the DLL are decoded by the handler and raised as OnDataResponseEvent.
 */
using LitJson;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace XQTradeAPITest
{
    public class JsonUtil
    {
        /// <summary>
        /// Returns the named property as text: a string value unchanged, and an object value
        /// serialized with ToJson. Numbers, booleans, arrays, JSON null, a missing key and a null
        /// input all give an empty string. For example, {"ResultOK":0} yields "" while
        /// {"ResultOK":"0"} yields "0".
        /// </summary>
        public static string GetJsonDataString(JsonData jsonData, string name)
        {
            string value = string.Empty;

            JsonData result = GetJsonDataJData(jsonData, name);
            if (result != null)
            {
                if (result.IsString)
                    value = result.ToString();
                else if (result.IsObject)
                    value = result.ToJson();
            }

            return value;
        }

        /// <summary>
        /// Returns the child JsonData under name, or null when the input is null or the key is
        /// absent.
        /// </summary>
        public static JsonData GetJsonDataJData(JsonData jsonData, string name)
        {
            JsonData dataSet = null;

            try
            {
                // ContainsKey throws when the data is not a JSON object. That exception is
                // swallowed here, so a non-object input also yields null.
                if (jsonData != null && jsonData.ContainsKey(name))
                {
                    dataSet = jsonData[name];
                }
            }
            catch (Exception)
            {
            }

            return dataSet;
        }

        public JsonUtil()
        {
        }
    }

    public class XQTradeApiMgr
    {
        //C API : XQTradeAPI
        private DllInvok m_XQTradeAPI = null;

        /// <summary>
        /// These two delegates are bound by Init from the DLL exports, and CheckDLLStatus refuses
        /// any call while either is null.
        /// </summary>
        private SetCSharpCallbackFunctionAPI m_apiSetCSharpCallbackFunctionAPI = null;
        private XQTradeAPICallFunction m_apiXQTradeCallFunction = null;
        /// <summary>
        /// Holds the callback delegate handed to native code. Without this field reference the
        /// garbage collector could reclaim the delegate while the DLL still calls its function
        /// pointer.
        /// </summary>
        private CSharpCallBackFunction fnKeepAliveCallBackFunction = null;

        public XQTradeApiMgr()
        {

        }

        /// <summary>
        /// Loads the DLL, binds its two exports and registers the callback; it must run before any
        /// other method, which otherwise fail CheckDLLStatus. It returns false only when the
        /// library fails to load, and it never writes nErrCode or sErrMsg. A missing export makes
        /// Invoke throw instead of returning false.
        /// </summary>
        public bool Init (string sDLLPath, ref int nErrCode, ref string sErrMsg)
        {
            m_XQTradeAPI = new DllInvok(sDLLPath);
            if (m_XQTradeAPI.IsInit() == false)
                return false;

            fnKeepAliveCallBackFunction = CSharpCallBackFunctionImp;
            m_apiXQTradeCallFunction = (XQTradeAPICallFunction)m_XQTradeAPI.Invoke("XQTradeAPICallFunction", typeof(XQTradeAPICallFunction));
            m_apiSetCSharpCallbackFunctionAPI = (SetCSharpCallbackFunctionAPI)m_XQTradeAPI.Invoke("SetCSharpCallbackFunction", typeof(SetCSharpCallbackFunctionAPI));
            // Registration hands the native side a pointer to the delegate stored in
            // fnKeepAliveCallBackFunction; the DLL may call it at any time after this.
            m_apiSetCSharpCallbackFunctionAPI(fnKeepAliveCallBackFunction);

            return true;
        }

        /// <summary>
        /// Callback signature: stdcall, receives the event payload as a BSTR and returns a string
        /// to the native caller.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate string CSharpCallBackFunction([MarshalAs(UnmanagedType.BStr)] string sParam);
        /// <summary>
        /// Handles each event pushed by the DLL: the payload is JSON, and its EventID and Data
        /// properties are forwarded to OnDataResponseEvent subscribers. An unparseable payload
        /// shows a format-error message and is forwarded as event 0 with empty data. An EventID
        /// that is missing, a JSON number or a non-integer string also becomes 0.
        /// </summary>
        private string CSharpCallBackFunctionImp(string sParam)
        {
            JsonData jsData = ParseJsonResultOK(sParam);
            int nRet = 0;
            int.TryParse(JsonUtil.GetJsonDataString(jsData, "EventID"), out nRet);
            string sData = JsonUtil.GetJsonDataString(jsData, "Data");
            if (OnDataResponseEvent != null)
                OnDataResponseEvent(nRet, sData);
            return "";
        }

        /// <summary>
        /// Subscribers receive the event ID and the Data value as text; a Data object arrives
        /// serialized as JSON.
        /// </summary>
        public delegate void OnDataResponse(int nEventID, string sResponseData);
        public event OnDataResponse OnDataResponseEvent;

        /// <summary>
        /// Signature of the DLL's registration export: cdecl, takes the callback as a raw function
        /// pointer and reports success as a bool.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool SetCSharpCallbackFunctionAPI([MarshalAs(UnmanagedType.FunctionPtr)] CSharpCallBackFunction callbackPointer);

        //API : 到DLL裡面去執行另外一個函數
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool XQTradeAPICallFunction(string sParam, [MarshalAs(UnmanagedType.BStr)]out string sResult);

        /// <summary>
        /// Sends the bare string "test" instead of a JSON request and shows whatever reply text
        /// comes back.
        /// </summary>
        public void Test()
        {
            if (CheckDLLStatus() == false)
                return;

            string sRetData = "";
            m_apiXQTradeCallFunction("test", out sRetData);

            MessageBox.Show(sRetData);
        }

        /// <summary>
        /// Lists every missing piece in one message box, so a call made before Init shows all three
        /// messages. After an Init that failed to load the DLL, the loader exists but both
        /// delegates are null, so two messages appear.
        /// </summary>
        private bool CheckDLLStatus()
        {
            string str = "";
            if (m_XQTradeAPI == null)
                str += "m_XQTradeAPI 初始化失敗";
            if (m_apiXQTradeCallFunction == null)
                str += "m_apiXQTradeCallFunction 初始化失敗";
            if (m_apiSetCSharpCallbackFunctionAPI == null)
                str += "m_apiSetCSharpCallbackFunctionAPI 初始化失敗";

            if (str.Length > 0)
            {
                MessageBox.Show(str);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends Init with TradeDas and CID. An empty reply gives false; otherwise the result is
        /// IsResultOK of the parsed reply. nErrCode and sErrMsg are left untouched.
        /// </summary>
        public bool InitDas(string strTradeDas, string strCID, ref int nErrCode, ref string sErrMsg)
        {
            if (CheckDLLStatus() == false)
                return false;

            string sData = string.Empty;
            Dictionary<string, string> param = new Dictionary<string, string>();

            param.Add("TradeDas", strTradeDas);
            param.Add("CID", strCID);

            m_apiXQTradeCallFunction(GenerateJsonParam("Init", param), out sData);
            if (sData == null || sData.Length <= 0)
                return false;

            return IsResultOK(ParseJsonResultOK(sData, "Init"));
        }

        /// <summary>
        /// Sends {"Action":"Fini","Param":{}} and ignores the reply.
        /// </summary>
        public void Fini()
        {
            if (CheckDLLStatus() == false)
                return;

            string sData = string.Empty;
            Dictionary<string, string> param = new Dictionary<string, string>();
            m_apiXQTradeCallFunction(GenerateJsonParam("Fini", param), out sData);            
        }

        /// <summary>
        /// Sends BrokerID, UID and Pwd. On a non-empty reply, nErrCode and sErrMsg are filled from
        /// the ErrCode and ErrorMsg string properties, and int.TryParse sets nErrCode to 0 when
        /// ErrCode is missing, non-numeric or not a string. An empty reply returns false and leaves
        /// both untouched.
        /// </summary>
        public bool Login(string sBrokerID, string sAccountUID, string sPWD, ref int nErrCode, ref string sErrMsg)
        {
            if (CheckDLLStatus() == false)
                return false;

            string sData = string.Empty;
            Dictionary<string, string> param = new Dictionary<string, string>();

            param.Add("BrokerID", sBrokerID);
            param.Add("UID", sAccountUID);
            param.Add("Pwd", sPWD);

            m_apiXQTradeCallFunction(GenerateJsonParam("Login", param), out sData);
            if (sData == null || sData.Length <= 0)
                 return false;

            JsonData jsData = ParseJsonResultOK(sData, "Login");
            int.TryParse(JsonUtil.GetJsonDataString(jsData, "ErrCode"), out nErrCode);
            sErrMsg = JsonUtil.GetJsonDataString(jsData, "ErrorMsg");
            return IsResultOK(jsData);
        }

        /// <summary>
        /// Returns true whenever the status check passes; the Logout reply is not inspected.
        /// </summary>
        public bool Logout(string sAccountUID)
        {
            if (CheckDLLStatus() == false)
                return false;

            string sData = "";
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("UID", sAccountUID);
            m_apiXQTradeCallFunction(GenerateJsonParam("Logout", param), out sData);
            return true;
        }

        /// <summary>
        /// Unlike the other getters, this one reads the reply as a bare integer string, not as
        /// JSON. An empty or non-numeric reply, such as JSON text, yields 0.
        /// </summary>
        public int GetAccountCount(string strUID)
        {
            if (CheckDLLStatus() == false)
                return 0;

            string strResult = string.Empty;
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("UID", strUID);

            m_apiXQTradeCallFunction(GenerateJsonParam("GetAccountCount", param), out strResult);
            int nCnt = 0;
            if (strResult != null && strResult.Length > 0)
                int.TryParse(strResult, out nCnt);

            return nCnt;
        }

        /// <summary>
        /// The index is sent as decimal text, so 2 becomes "2". The Account property comes back
        /// unchanged as a string or serialized as an object; any other type, or a missing reply or
        /// key, gives an empty string.
        /// </summary>
        public string GetAccount(int nIdx, string strUID)
        {
            if (CheckDLLStatus() == false)
                return "";

            string sData = string.Empty;
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("Index", nIdx.ToString());
            param.Add("UID", strUID);
            m_apiXQTradeCallFunction(GenerateJsonParam("GetAccount", param), out sData);

            if (sData == null || sData.Length <= 0)
                return "";

            return JsonUtil.GetJsonDataString(ParseJsonResultOK(sData, "GetAccount"), "Account");
        }

        /// <summary>
        /// Returns the AccountList property. Because GetJsonDataString reads only strings and
        /// objects, a JSON array value comes back as an empty string.
        /// </summary>
        public string GetAccountList(string strUID)
        {
            if (CheckDLLStatus() == false)
                return "";

            string sData = string.Empty;
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("UID", strUID);

            m_apiXQTradeCallFunction(GenerateJsonParam("GetAccountList", param), out sData);
            if (sData == null || sData.Length <= 0)
                return "";

            return JsonUtil.GetJsonDataString(ParseJsonResultOK(sData, "GetAccountList"), "AccountList");
        }

        /// <summary>
        /// This setter and the two after it send their values as strings and return IsResultOK of
        /// the reply, so a reply without a ResultOK string counts as success.
        /// </summary>
        public bool SetLotSizeData(string strLotSizeData)
        {
            if (CheckDLLStatus() == false)
                return false;

            string sData = string.Empty;
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("LotSizeData", strLotSizeData);

            m_apiXQTradeCallFunction(GenerateJsonParam("SetLotSizeData", param), out sData);
            if (sData == null || sData.Length <= 0)
                return false;

            return IsResultOK(ParseJsonResultOK(sData, "SetLotSizeData"));
        }

        /// <summary>
        /// The type is sent as decimal text under ExecOrderType; an empty reply gives false.
        /// </summary>
        public bool SetExecOrderType(int nType)
        {
            if (CheckDLLStatus() == false)
                return false;

            string sData = string.Empty;
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("ExecOrderType",nType.ToString());

            m_apiXQTradeCallFunction(GenerateJsonParam("SetExecOrderType", param), out sData);
            if (sData == null || sData.Length <= 0)
                return false;

            return IsResultOK(ParseJsonResultOK(sData, "SetExecOrderType"));
        }

        /// <summary>
        /// Both integers are sent as decimal text under CmdType and EchoType.
        /// </summary>
        public bool SetEchoType(int nCmdType, int nEchoType)
        {
            if (CheckDLLStatus() == false)
                return false;

            string sData = string.Empty;
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("CmdType", nCmdType.ToString());
            param.Add("EchoType", nEchoType.ToString());

            m_apiXQTradeCallFunction(GenerateJsonParam("SetEchoType", param), out sData);
            if (sData == null || sData.Length <= 0)
                return false;

            return IsResultOK(ParseJsonResultOK(sData, "SetEchoType"));
        }

        /// <summary>
        /// strCASignData receives the whole raw reply, not one property of it, and keeps that text
        /// even when the result is not OK. It is set to empty first so the out value is assigned on
        /// every path.
        /// </summary>
        public bool CASignCheck(string strUID, out string strCASignData)
        {
            strCASignData = "";

            if (CheckDLLStatus() == false)
                return false;
          
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("UID", strUID);
   
            m_apiXQTradeCallFunction(GenerateJsonParam("CASignCheck", param), out strCASignData);
            if (strCASignData == null || strCASignData.Length <= 0)
                return false;

            return IsResultOK(ParseJsonResultOK(strCASignData, "CASignCheck"));
        }

        /// <summary>
        /// Sends GetDasIP with no parameters and returns the DasIP string property, or an empty
        /// string when the reply or the value is missing.
        /// </summary>
        public string GetDasIP()
        {
            if (CheckDLLStatus() == false)
                return "";

            string sData = string.Empty;
            Dictionary<string, string> param = new Dictionary<string, string>();

            m_apiXQTradeCallFunction(GenerateJsonParam("GetDasIP", param), out sData);

            if (sData == null || sData.Length <= 0)
                return "";

            return JsonUtil.GetJsonDataString(ParseJsonResultOK(sData, "GetDasIP"), "DasIP");
        }

        /// <summary>
        /// Sends the two addresses under the keys DJPortal and DJPortalForTrade; the reply is
        /// discarded.
        /// </summary>
        public void SetDJPortalDas(string sTradeDas, string sTradeDasForTrader)
        {
            string sData = string.Empty;

            if (CheckDLLStatus() == false)
                return;

            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("DJPortal", sTradeDas);
            param.Add("DJPortalForTrade", sTradeDasForTrader);

            m_apiXQTradeCallFunction(GenerateJsonParam("SetDJPortalDas", param), out sData);
        }

        /// <summary>
        /// Generic order path: it adds AccountID to the caller's dictionary, which is therefore
        /// modified, and returns the raw reply text unparsed, so no error message box appears for a
        /// failed request. A dictionary that already holds an AccountID key makes Add throw
        /// ArgumentException.
        /// </summary>
        public string SendRequest(string sAction, string sAccountID, Dictionary<string, string> param)
        {
            if (CheckDLLStatus() == false)
                return "";

            if (param == null)
                param = new Dictionary<string, string>();

            param.Add("AccountID", sAccountID);

            string sResult = string.Empty;
            m_apiXQTradeCallFunction(GenerateJsonParam(sAction, param), out sResult);

            return sResult;
        }

        /// <summary>
        /// Every numeric argument is sent as its decimal string, and sPrice goes through unchanged,
        /// so a price such as "12.5" keeps its exact text. The result is SendRequest's raw reply.
        /// </summary>
        public string Stock_NewOrder(string sAccountID, int nTradeDate, int nTT, int nOT, int nBS, string sProductID, int nQty, int nPriceType, string sPrice, string sEmergingBroker, int nPayType, int nCond, int nPreOrder)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("TradeDate", nTradeDate.ToString());
            param.Add("TT", nTT.ToString());
            param.Add("OT", nOT.ToString());
            param.Add("BS", nBS.ToString());
            param.Add("ProductID", sProductID);
            param.Add("Qty", nQty.ToString());
            param.Add("PriceType", nPriceType.ToString());
            param.Add("Price", sPrice);
            param.Add("EmergingBroker", sEmergingBroker);
            param.Add("PayType", nPayType.ToString());
            param.Add("Cond", nCond.ToString());
            param.Add("PreOrder", nPreOrder.ToString());

            return SendRequest("Stock_NewOrder", sAccountID, param);
        }

        /// <summary>
        /// Sends the action FutOptNewOrder, with the first leg under ProductID and BS and the
        /// second leg under ProductID2 and BS2.
        /// </summary>
        public string FutOpt_NewOrder(string sAccountID, int nTradeDate, int nTT, string sProductID1, int nBS1, int nPriceType, string sPrice, int nQty, int nOffset, int nCond, string sProductID2, int nBS2, int nPreOrder)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();

            param.Add("TradeDate", nTradeDate.ToString());
            param.Add("TT", nTT.ToString());
            param.Add("ProductID", sProductID1);
            param.Add("BS", nBS1.ToString());
            param.Add("PriceType", nPriceType.ToString());
            param.Add("Price", sPrice);
            param.Add("Qty", nQty.ToString());
            param.Add("Offset", nOffset.ToString());
            param.Add("Cond", nCond.ToString());
            // sProductID2 must not be null, because ToString is called on it.
            param.Add("ProductID2", sProductID2.ToString());
            param.Add("BS2", nBS2.ToString());
            param.Add("PreOrder", nPreOrder.ToString());

            return SendRequest("FutOptNewOrder", sAccountID, param);
        }

        /// <summary>
        /// Sends GetSymbolTblStockID with the type and copies the SymbolTblID string property into
        /// sSymbolIDs before ResultOK is checked, so it is overwritten even when the call reports
        /// failure. An empty reply leaves it unchanged.
        /// </summary>
        public bool GetSymbolIDsForApi(ref string sSymbolIDs, int nType)
        {
            if (CheckDLLStatus() == false)
                return false;

            Dictionary<string, string> param = new Dictionary<string, string>();

            param.Add("Type", nType.ToString());
            string sData = string.Empty;
   
            m_apiXQTradeCallFunction(GenerateJsonParam("GetSymbolTblStockID", param), out sData);
            if (sData == null || sData.Length <= 0)
                return false;

            JsonData jsData = ParseJsonResultOK(sData, "GetSymbolTblStockID");   
            sSymbolIDs = JsonUtil.GetJsonDataString(jsData, "SymbolTblID");
            return IsResultOK(jsData);
        }

        /// <summary>
        /// Builds the request envelope the DLL reads. For example, the action Logout with UID u1
        /// gives {"Action":"Logout","Param":{"UID":"u1"}}. Every parameter value is written as a
        /// JSON string, in the dictionary's enumeration order.
        /// </summary>
        private string GenerateJsonParam(string sAction, Dictionary<string,string> param)
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            
            writer.WritePropertyName("Action");
            writer.Write(sAction);

            writer.WritePropertyName("Param");
            writer.WriteObjectStart();
            foreach ( KeyValuePair<string, string> obj in param)
            {
                writer.WritePropertyName(obj.Key);
                writer.Write(obj.Value);
            }
            writer.WriteObjectEnd();

            writer.WriteObjectEnd();

            return writer.ToString();
        }

        /// <summary>
        /// Treats the call as failed only when ResultOK is a string holding an integer of 0 or
        /// less; a missing key, a non-string value or a null object counts as success. For example,
        /// "1" gives true, while "0" and "-1" give false. A non-numeric string makes int.Parse
        /// throw FormatException.
        /// </summary>
        private static bool IsResultOK(JsonData jsResult)
        {
            string strResultOK = JsonUtil.GetJsonDataString(jsResult, "ResultOK");
            int nResultOK = 1;
            if (strResultOK.Length > 0)
                nResultOK = int.Parse(strResultOK);

            if (nResultOK <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// Parses a reply and shows a message box for two kinds of problem. When parsing throws,
        /// the box shows the action and raw text, and null is returned. When ResultOK is exactly 0
        /// and ErrorMsg is non-empty, the box shows ErrorMsg. A ResultOK of "-1" with a message
        /// shows nothing here, though IsResultOK still reports failure. Otherwise the parsed object
        /// is returned so callers can read its fields.
        /// </summary>
        private static JsonData ParseJsonResultOK(string sResult, string sAction = "")
        {
            JsonData jsData = null;

            try
            {
                jsData = JsonMapper.ToObject(sResult);
            }
            catch
            {
                MessageBox.Show("資料格式錯誤\r\nAction=[" + sAction + "]\r\nData=[" + sResult + "]");
            }            

            if (jsData == null)
                return null;

            string strResultOK = JsonUtil.GetJsonDataString(jsData, "ResultOK");
            int nResultOK = 1;
            // As in IsResultOK, a non-numeric ResultOK string makes int.Parse throw here.
            if (strResultOK.Length > 0)
                nResultOK = int.Parse(strResultOK);

            string strErrCode = JsonUtil.GetJsonDataString(jsData, "ErrCode");
            string strErrMsg = JsonUtil.GetJsonDataString(jsData, "ErrorMsg");

            if (nResultOK == 0 && strErrMsg.Length > 0)
            {
                string strActionMsg = sAction.Length > 0 ? "\r\nAction=[" + sAction + "]" : "";
                MessageBox.Show("呼叫失敗:" + strActionMsg + "\r\nErrorMsg=[" + strErrMsg + "]");
            }

            return jsData;
        }

        private bool IsJsonContainKey(JsonData jsData, string sKey)
        {
            if (jsData != null
            && jsData.ContainsKey("Result")
            && jsData["Result"] != null)
                return true;

            return false;
        }
    }
}
