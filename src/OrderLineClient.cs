/*
 * Fetches the lines of one order as a DataTable by posting the credentials and orderId to
 * api/OrderLine/GetByOrderId; a 404 yields null.
 */
using Newtonsoft.Json.Linq;
using System.Data;

namespace AndroidGesture
{
    public class OrderLineClient
    {
        public static DataTable GetByOrderId(string userName, string password, int orderId)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            data["orderId"] = orderId;
            return HttpApiClient.ExecutePostTable("api/OrderLine/GetByOrderId", data);

        }

    }
}
