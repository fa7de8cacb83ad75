/*
 * Reads and posts messages attached to a document through api/Message via HttpApiClient, sending
 * the caller's credentials in each JSON body.
 */
using Newtonsoft.Json.Linq;
using System.Data;

namespace AndroidGesture
{
    class MessageClient
    {

        public static DataTable GetByDoc(string userName, string password, int docId)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            // GetByDoc always fixes model to this literal, whereas Create takes model from its
            // caller.
            data["model"] = @"crm.lead";
            data["docId"] = docId;
            return HttpApiClient.ExecutePostTable("api/Message/GetByDoc", data);

        }

        public static void Create(string userName, string password,string model,
            int docId, string subject, string body)
        {
            JObject data = new JObject();
            data["userName"] = userName;
            data["password"] = password;
            data["model"] = model;
            data["docId"] = docId;
            data["subject"] = subject;
            data["body"] = body;
            // Returns nothing; a failure status arrives as an exception thrown by ExecutePost.
            HttpApiClient.ExecutePost("api/Message/Create", data);

        }


    }
}
