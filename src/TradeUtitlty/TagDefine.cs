using System;

namespace TradeUtitlty
{
    /// <summary>
    /// 資料處理的標誌
    /// </summary>
    public class TagDefine
    {
      
        //========================================================
        //========================================================
        //app type : request
        //========================================================
        //========================================================

        //========================================================
        //request to server :  登入
        //傳入帳號.COOKIE
        //========================================================
        public const string ATTR_COOKIE = "cookie";


        //========================================================
        //Response from server : 回應
        //回傳成功失敗,及失敗訊息
        //========================================================
        public const string ATTR_ERR = "err";
        public const string ATTR_MSG = "msg";


        //========================================================
        //terminal application type : request
        //========================================================
        public const string ATTR_TYPE1_F0 = "F0";//卡號
        /// <summary>
        /// The key strings repeat across groups; "F0" is also ATTR_TYPE2_F0, ATTR_STK_F0 and
        /// ATTR_TFX_F0. The meaning depends on the message the key is used in.
        /// </summary>
        public const string ATTR_TYPE1_F1 = "F1";//身分證號
        public const string ATTR_TYPE1_F2 = "F2";//生日
        public const string ATTR_TYPE1_F3 = "F3";//驗證碼

        public const string ATTR_TYPE2_F0 = "F0";//查詢日期起(yyyy/MM/dd)
        public const string ATTR_TYPE2_F1 = "F1";//查詢日期迄
        public const string ATTR_TYPE2_F2 = "F2";//第幾頁
        public const string ATTR_TYPE2_F3 = "F3";//每頁筆數

        //========================================================
        //terminal application type : response
        //========================================================
        public const string ATTR_ORDERTIME = "OrderTime";//委託時間	
        public const string ATTR_TYPE = "Type";//種類 	S/H/T/F
        public const string ATTR_ACTIONTYPE = "ActionType";//正式/預約 	R/P
        public const string ATTR_USERQCANCEL = "UserQCancel";//狀態 	Q/C
        public const string ATTR_NEWPT = "NewPT";//委託條件
        public const string ATTR_NEWPRICE = "NewPrice";//委託價格  

        public const string ATTR_STK_F0 = "F0"; //分公司 	AC(char)	4 	請填入AccountID
        public const string ATTR_STK_F1 = "F1"; //交易日期 	I(int)	8 	交易日期
        public const string ATTR_STK_F2 = "F2"; //普通T0 	I(int)	1 	0: 普通, 1: 當沖
        public const string ATTR_STK_F3 = "F3"; //現金E0信用C0 	I(int)	1 	0: 現股, 1:融資(資買), 2: 融券(資賣), 9: 自訂
        public const string ATTR_STK_F4 = "F4"; //買或是賣 	I(int)	1 	0: 買, 1: 賣
        public const string ATTR_STK_F5 = "F5"; //商品代號 	AC(char)	20 	商品代號
        public const string ATTR_STK_F6 = "F6"; //交易數量 	I(int)	5 	下單股數
        public const string ATTR_STK_F7 = "F7"; //價格條件 	I(int)	2 	0: 指定價, 2: 範圍市價(Reserved), 3: 限價, 4: 市價, 5: 平盤試搓(盤前)
        public const string ATTR_STK_F8 = "F8"; //價格 	F(float)	8 	價格
        public const string ATTR_STK_F9 = "F9"; //資現沖 	AC(char)	5 	空白
        public const string ATTR_STK_F10 = "F10"; //支付方式 	I(int)	1 	0: T+2, 1: 現金
        public const string ATTR_STK_F11 = "F11"; //DaT 	I(int)	1 	“0:一般股票"，“1:這邊填零股"
        public const string ATTR_STK_F15 = "F15"; //信用沖銷 	AC(char)	20 	沖銷券商
        public const string ATTR_STK_F16 = "F16"; //整零股處理 	I(int)	1 	"0:整股,1:零股"
        public const string ATTR_STK_F18 = "F18"; //委託條件 	I(int)	1 	0:RANDOM, 1:FOK, 2:IOC, 3:ROD, 4:MKT-CROSS
        public const string ATTR_STK_F23 = "F23"; //預約單委託方式 	I(int)	2 	0:申報，1:當日預約，2:永久
        public const string ATTR_STK_F26 = "F26"; //DaD台選期外幣交割 	I(int)	1 	“0:台幣”，”1:外幣”，”2:兩種都可以”
        public const string ATTR_STK_F30 = "F30"; //2:2個預約單條件 	I(int)	1 	范围价格报价时用1:2个预约单条件

        #region 期權下單
        /// <summary>
        /// Futures/options keys use the same strings as the stock keys but have no described
        /// meaning here. Do not reuse a stock key's value list for them.
        /// </summary>
        public const string ATTR_TFX_F0 = "F0";
        public const string ATTR_TFX_F1 = "F1";
        public const string ATTR_TFX_F2 = "F2";
        public const string ATTR_TFX_F3 = "F3";
        public const string ATTR_TFX_F4 = "F4";
        public const string ATTR_TFX_F5 = "F5";
        public const string ATTR_TFX_F7 = "F7";
        public const string ATTR_TFX_F10 = "F10";
        public const string ATTR_TFX_F11 = "F11";
        public const string ATTR_TFX_F12 = "F12";

        public const string ATTR_TFX_F15 = "F15";
        public const string ATTR_TFX_F16 = "F16";
        public const string ATTR_TFX_F17 = "F17";
        public const string ATTR_TFX_F18 = "F18";
        public const string ATTR_TFX_F19 = "F19";
        public const string ATTR_TFX_F20 = "F20";
        public const string ATTR_TFX_F25 = "F25";
        public const string ATTR_TFX_F28 = "F28";


        #endregion
    }
}
