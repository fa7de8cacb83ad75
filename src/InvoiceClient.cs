/*
 * Maps invoice operations onto POST calls under api/Invoice, each packing the caller's userName
 * and password plus the operation's fields into a fresh JObject and passing it to HttpApiClient.
 * Reads return DataTables, which are null on a 404. Writes return a bool read from the response
 * body, which is false on a 404. Other failure statuses surface as exceptions from HttpApiClient.
 * JSON keys are case-sensitive and are sent exactly as spelled, including "ProductIds" with its
 * capital P.
 */
using Newtonsoft.Json.Linq;
using System.Data;
using System.Threading.Tasks;

namespace AndroidGesture
{
    public class InvoiceClient
    {
        /// <summary>
        /// Awaited query for invoices whose origin matches the given string; resolves to null when
        /// the service answers 404.
        /// </summary>
        public static async Task<DataTable> GetByOriginAsync(string userName, string password, string origin)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            data["origin"] = origin;
            return await HttpApiClient.ExecutePostTableAsync("api/Invoice/GetByOrigin", data);

        }

        /// <summary>
        /// Awaited query with only credentials in the body; null on 404.
        /// </summary>
        public static async Task<DataTable> GetNotPaidAsync(string userName, string password)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            return await HttpApiClient.ExecutePostTableAsync("api/Invoice/GetNotPaid", data);

        }
        /// <summary>
        /// Same body shape as GetNotPaidAsync, sent to the GetPaid route.
        /// </summary>
        public static async Task<DataTable> GetPaidAsync(string userName, string password)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            return await HttpApiClient.ExecutePostTableAsync("api/Invoice/GetPaid", data);

        }
        /// <summary>
        /// Blocking twin of GetSalesStatsBySalesPersonAsync, using the same route and body.
        /// </summary>
        public static DataTable GetSalesStatsBySalesPerson(string userName, string password)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            return HttpApiClient.ExecutePostTable("api/Invoice/GetSalesStatsBySalesPerson", data);
        }
        public static async Task<DataTable> GetSalesStatsBySalesPersonAsync(string userName, string password)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            return await HttpApiClient.ExecutePostTableAsync("api/Invoice/GetSalesStatsBySalesPerson", data);

        }
        /// <summary>
        /// discount is a decimal here, while the create and update methods below take a double;
        /// both are written as JSON numbers. Returns the service's bool answer, or false on 404.
        /// </summary>
        public static bool UpdateDiscount(string userName, string password, int id, decimal discount)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            data["id"] = id;
            data["discount"] = discount;
            return HttpApiClient.ExecutePostScaler<bool>("api/Invoice/UpdateDiscount", data);
        }

        public static bool UpdateCustomer(string userName, string password, int id, int pId)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            data["id"] = id;
            data["pId"] = pId;
            return HttpApiClient.ExecutePostScaler<bool>("api/Invoice/UpdateCustomer", data);
        }

        /// <summary>
        /// Sends every field of a new invoice, including lotId. The other overload is identical
        /// except that it leaves the "lotId" key out of the body entirely rather than sending a
        /// default value.
        /// </summary>
        public static bool CreateInvoice(string userName, string password, int warehouseId, int[] ProductIds,
            int qId, string origin, int leadId, int partnerId,int lotId, double discount)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            data["warehouseId"] = warehouseId;
            // The id array goes through Serializer<int[]>.Serialize, and whatever that returns is
            // stored under "ProductIds", instead of being added as a JArray.
            data["ProductIds"] = Serializer<int[]>.Serialize(ProductIds);
            data["qId"] = qId;
            data["origin"] = origin;
            data["leadId"] = leadId;
            data["partnerId"] = partnerId;
            data["lotId"] = lotId;
            data["discount"] = discount;
            return HttpApiClient.ExecutePostScaler<bool>("api/Invoice/CreateInvoice", data);
        }

        /// <summary>
        /// Overload without a lot: same route and keys, minus "lotId".
        /// </summary>
        public static bool CreateInvoice(string userName, string password, int warehouseId, int[] ProductIds,
          int qId, string origin, int leadId, int partnerId, double discount)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            data["warehouseId"] = warehouseId;
            data["ProductIds"] = Serializer<int[]>.Serialize(ProductIds);
            data["qId"] = qId;
            data["origin"] = origin;
            data["leadId"] = leadId;
            data["partnerId"] = partnerId;
            data["discount"] = discount;
            return HttpApiClient.ExecutePostScaler<bool>("api/Invoice/CreateInvoice", data);
        }

        /// <summary>
        /// Like CreateInvoice but without a warehouse, product list or lot, and posted to its own
        /// CreateInvoiceSetup route.
        /// </summary>
        public static bool CreateInvoiceSetup(string userName, string password,
            int qId, string origin, int leadId, int partnerId, double discount)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            data["qId"] = qId;
            data["origin"] = origin;
            data["leadId"] = leadId;
            data["partnerId"] = partnerId;
            data["discount"] = discount;
            return HttpApiClient.ExecutePostScaler<bool>("api/Invoice/CreateInvoiceSetup", data);
        }

        /// <summary>
        /// Identifies the source by orgSOId instead of by origin and leadId.
        /// </summary>
        public static bool CreateInvoiceSetupAfterSale(string userName, string password,
             int qId, int orgSOId, int partnerId, double discount)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            data["qId"] = qId;
            data["orgSOId"] = orgSOId;
            data["partnerId"] = partnerId;
            data["discount"] = discount;
            return HttpApiClient.ExecutePostScaler<bool>("api/Invoice/CreateInvoiceSetupAfterSale", data);
        }

        /// <summary>
        /// Sends only qId, leadId and partnerId with the credentials; no discount or origin goes in
        /// the body.
        /// </summary>
        public static bool ConfirmSale(string userName, string password, int qId, int leadId, int partnerId)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            data["qId"] = qId;
            data["leadId"] = leadId;
            data["partnerId"] = partnerId;
            return HttpApiClient.ExecutePostScaler<bool>("api/Invoice/ConfirmSale", data);
        }
        /// <summary>
        /// Identifies the invoice to update by its origin string rather than by a numeric id; false
        /// on 404.
        /// </summary>
        public static bool UpdateInvoiceData(string userName, string password, string origin, int partnerId, double discount)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            data["origin"] = origin;
            data["partnerId"] = partnerId;
            data["discount"] = discount;
            return HttpApiClient.ExecutePostScaler<bool>("api/Invoice/UpdateInvoiceData", data);
        }

    }
}
