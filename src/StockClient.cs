/*
 * Posts the user's credentials to the warehouse report endpoint through HttpApiClient and returns
 * the reply as a DataTable.
 */
using Newtonsoft.Json.Linq;
using System.Data;

namespace AndroidGesture
{
    public class StockClient
    {
        public static DataTable WarehouseReport(string userName, string password)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            return HttpApiClient.ExecutePostTable("api/Stock/WarehouseReport", data);
        }
    }
}
