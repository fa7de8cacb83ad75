/*
 * Wraps lead queries and updates as POST calls under api/lead, each sending userName and password
 * in a JObject through HttpApiClient and returning a DataTable, an int count or a bool. Most reads
 * come as blocking and awaited pairs that share a route and body. The by-sales-person searches add
 * optional filters only when they hold a value, so an unset phone or date is left out of the JSON
 * rather than sent empty.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Threading.Tasks;

namespace AndroidGesture
{
    public class LeadClient
    {
        /// <summary>
        /// Resolves to 0 when the service answers 404, the same value as a real count of zero.
        /// </summary>
        public static async Task<int> GetBySalesPersonCountAsync(string userName, string password)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            return await HttpApiClient.ExecutePostScalerAsync<int>("api/lead/GetBySalesPersonCount",data);
        }

        public static int GetBySalesPersonCount(string userName, string password)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            return HttpApiClient.ExecutePostScaler<int>("api/lead/GetBySalesPersonCount", data);
        }
        public static DataTable GetAgentActions(string userName, string password)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            return HttpApiClient.ExecutePostTable("api/lead/GetAgentActions", data);

        }
        public static async Task<DataTable> GetAgentActionsAsync(string userName, string password)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            return await HttpApiClient.ExecutePostTableAsync("api/lead/GetAgentActions", data);

        }
        /// <summary>
        /// status is always sent; phone only when it is non-empty, and date only when it has a
        /// value.
        /// </summary>
        public static DataTable GetBySalesPerson(string userName, string password, string phone, DateTime? date, int status)
        {
            var data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            data["status"] = status;
            if (!string.IsNullOrEmpty(phone))
            {
                data["phone"] = phone;
            }
            if (date.HasValue)
            {
                // .Date drops the time of day, so 14:30 on a given day is sent as 00:00 of that
                // day, with the original DateTimeKind kept.
                data["date"] = date.Value.Date;
            }
            return HttpApiClient.ExecutePostTable("api/lead/GetBySalesPerson", data);
        }

        /// <summary>
        /// Same optional filters as GetBySalesPerson but without status, sent to the Services
        /// route.
        /// </summary>
        public static DataTable GetBySalesPersonServices(string userName, string password, string phone, DateTime? date)
        {
            var data = new JObject();

            data["userName"] = userName;
            data["password"] = password;
            if (!string.IsNullOrEmpty(phone))
            {
                data["phone"] = phone;
            }
            if (date.HasValue)
            {
                data["date"] = date.Value.Date;
            }
            return HttpApiClient.ExecutePostTable("api/lead/GetBySalesPersonServices", data);
        }
        /// <summary>
        /// Awaited twin of GetBySalesPerson that builds the same body.
        /// </summary>
        public static async Task<DataTable> GetBySalesPersonAsync(string userName, string password, string phone, DateTime? date, int status)
        {
            var data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            data["status"] = status;
            if (!string.IsNullOrEmpty(phone))
            {
                data["phone"] = phone;
            }
            if (date.HasValue)
            {
                data["date"] = date.Value.Date;
            }
            return await HttpApiClient.ExecutePostTableAsync("api/lead/GetBySalesPerson",data);

        }
        /// <summary>
        /// Single lead returned as a DataTable; null on 404.
        /// </summary>
        public static DataTable GetById(string userName, string password, int id)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            data["id"] = id;
            return HttpApiClient.ExecutePostTable("api/lead/GetById", data);

        }
        public static async Task<DataTable> GetByIdAsync(string userName, string password,int id)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            data["id"] = id;
            return await HttpApiClient.ExecutePostTableAsync("api/lead/GetById", data);


        }
        public static bool UpdateWon(string userName, string password, int id)
        {
            var data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            data["id"] = id;
            return HttpApiClient.ExecutePostScaler<bool>("api/lead/UpdateWon", data);

        }

        /// <summary>
        /// status and action are sent as the raw ints given. The result is false on a 404 as well
        /// as on a false reply.
        /// </summary>
        public static bool UpdateStatus(string userName, string password, int id, int status, int action)
        {
            var data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            data["id"] = id;
            data["status"] = status;
            data["action"] = action;
            return HttpApiClient.ExecutePostScaler<bool>("api/lead/UpdateStatus", data);

        }
    }
}
