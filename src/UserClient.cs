/*
 * Wraps the user endpoints. Authenticate returns the reply as a table, while the token update and
 * sign-out calls post the credentials and ignore any reply.
 */
using AndroidGesture.Classes;
using Newtonsoft.Json.Linq;
using System.Data;

namespace AndroidGesture
{
    public class UserClient
    {
        /// <summary>
        /// The token is read once by the static initializer. A token stored in prefs after that
        /// point is not picked up unless fbtoken is assigned again.
        /// </summary>
        public static string fbtoken = LocalData.prefs.GetString("fbtoken", null);

        public static DataTable Authenticate(string userName, string password)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            return HttpApiClient.ExecutePostTable("api/User/Authenticate", data);
        }

        public static void UpdateMobileToken(string userName, string password)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            // This sends whatever fbtoken currently holds, so the call that stores or assigns the
            // token has to come first.
            data["token"] = fbtoken;
            HttpApiClient.ExecutePost("api/User/UpdateMobileToken", data);
        }

        public static void Signout(string userName, string password)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            HttpApiClient.ExecutePost("api/User/Signout", data);
        }
    }
}
