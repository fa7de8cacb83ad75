/*
 * Static wrappers for the quotation endpoints. Each one builds a JSON body from the caller's
 * userName and password, plus any id or setup value. It posts the body through HttpApiClient and
 * returns the reply as a table, a boolean, a list of dictionaries or, in the async methods, a task
 * of a table.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace AndroidGesture
{
    public class QuotationClient
    {
        public static DataTable GetOrdersForSetup(string userName, string password)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            return HttpApiClient.ExecutePostTable("api/Quotation/GetOrdersForSetup", data);
        }

        public static bool UpdateSetup(string userName, string password, int id, int setup)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            data["id"] = id;
            data["setup"] = setup;
            // For example, UpdateSetup(u, p, 5, 1) posts {userName, password, id: 5, setup: 1} and
            // reads the reply as a single bool.
            return HttpApiClient.ExecutePostScaler<bool>("api/Quotation/UpdateSetup", data);
        }

        public static List<IDictionary<string, object>> GetByIdDtl(string userName, string password, int id)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            data["id"] = id;
            // Each detail row comes back as a name-to-value dictionary, so column names are only
            // checked when a caller reads them.
            return HttpApiClient.ExecutePostList<IDictionary<string, object>>("api/Quotation/GetByIdDtl", data);
        }

        public static async Task<DataTable> GetSetUpBySalesPersonAsync(string userName, string password)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            return await HttpApiClient.ExecutePostTableAsync("api/Quotation/GetSetUpBySalesPerson", data);
        }

        public static async Task<DataTable> GetDraftBySalesPersonAsync(string userName, string password)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            return await HttpApiClient.ExecutePostTableAsync("api/Quotation/GetDraftBySalesPerson", data);
        }
    }
}
