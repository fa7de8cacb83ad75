/*
 * Sends a user's credentials and an origin value as one JSON object to the AccountMove
 * CreateCostEntry endpoint through HttpApiClient's POST helper, and returns the reply read as a
 * bool.
 */
using AndroidGesture.Classes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AndroidGesture
{
    public class AccountMoveClient
    {
        public static bool CreateCostEntry(string userName, string password, string origin)
        {
            JObject data = new JObject
            {
                ["userName"] = userName,
                ["password"] = password,
                ["origin"] = origin
            };
            return HttpApiClient.ExecutePostScaler<bool>("api/AccountMove/CreateCostEntry", data);
        }
    }
}
