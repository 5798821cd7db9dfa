/*
 * Declares an empty class and a class holding two integer properties, nMarket and nStatus.
 */
namespace XQTradeAPITest
{    
    class XQTradeData
    {
    }

    public class XQTradeApiConnectStatus
    {
        public int nMarket { get; set; }
        public int nStatus { get; set; }
    }
}
