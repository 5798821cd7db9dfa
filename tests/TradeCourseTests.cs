/*
 * Feeds hand-made event dictionaries straight into a TradeCourse and checks the CSV lines it
 * saves, with no library involved. Save writes through Window.ExportCsv, so the folder dialog is
 * answered and the file is read back as Big5.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TradeObjTradeCourse;
using Xunit;

namespace TradeObjTest.Tests
{
    /// <summary>The rules that TradeCourse.SaveCSVFile writes into the CSV.</summary>
    public class TradeCourseTests
    {
        private static Dictionary<string, string> Row(string sFields)
        {
            // Turns "K=V|K=V" into a dictionary: each piece is split at '=' and only its first two
            // parts are used; a repeated key makes ToDictionary throw.
            return sFields.Split('|').Select(s => s.Split('=')).ToDictionary(s => s[0], s => s[1]);
        }

        private static string[] Save(params string[] rows)
        {
            TradeCourse course = new TradeCourse();
            foreach (string sRow in rows)
                course.AddTradeCourse(Row(sRow));
            using (Window window = new Window())
                return window.ExportCsv(() => course.SaveCSVFile("course.x.csv"));
        }

        [Fact]
        public void Csv_HasTheTitle_AndEachRowTypeReadsItsOwnFieldNumbers_InBig5()
        {
            // A Type 1 row takes its order numbers from F9 and F15 and its side from F4, while a
            // Type 2 row takes them from F3, F2 and F7; both take the product from F5 and the
            // quantity from F18.
            string[] lines = Save(
                "Type=1|ActionType=0|F0=A1|OrderTime=09:00:00|F9=B1|F15=N1|F5=2330|F4=1|F18=1000|F7=580|F6=0",
                "Type=2|ActionType=3|F0=A1|OrderTime=09:00:01|F3=B1|F2=N1|F5=TXF|F7=2|F18=2500|F12=17000|F11=0|UserQCancel=1|NewPT=0|NewPrice=16990");
            // The heading comes first, then one line per added row in order; the last two columns
            // come from UserQCancel and NewPrice, or "--" when these are absent.
            Assert.Equal(new[]
            {
                "動作,帳號,時間,委託書號,委託單號,商品名稱,買賣別,有效數量,價格,修改數量,修改價格",
                "新單,A1,09:00:00,B1,N1,2330,買進,1000,580,--,--",
                "刪單,A1,09:00:01,B1,N1,TXF,賣出,2500,17000,1,16990",
            }, lines);
        }

        [Fact]
        public void Csv_ConfirmedVolumeInThousands_PriceLabelsForZeroOrEmptyPrices()
        {
            string[] lines = Save(
                "Type=1|ActionType=1|F0=A1|OrderTime=t|F9=B|F15=N|F5=P|F4=2|F18=2500|F7=0|F6=4|NewPT=1",
                "Type=2|ActionType=2|F0=A1|OrderTime=t|F3=B|F2=N|F5=P|F7=1|F18=2500|F11=2|NewPT=3");
            // On the Type 1 row, 2500 in F18 is written as 2, with the remainder of the thousands
            // dropped. A zero price in F7 is written as a label instead of 0, and with no
            // NewPrice, NewPT=1 puts a label in the last column.
            Assert.Equal("改量,A1,t,B,N,P,賣出,2,市價,--,漲停", lines[1]);
            // The Type 2 row keeps 2500 as it is. With F12 absent, the price column is a label,
            // and NewPT=3 gives another label in the last column.
            Assert.Equal("改價,A1,t,B,N,P,買進,2500,跌停,--,平盤", lines[2]);
        }
    }
}
