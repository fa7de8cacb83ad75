/*
 * Wraps the web service in static helpers that each send one HTTP request, blocking or awaited,
 * and turn the answer into a JObject, DataTable, List<T>, scalar, string or nothing. Every call
 * builds its own HttpClient, points it at the base address read from the Android string resources,
 * sends a GET, POST or PUT to a relative path, and disposes the client when its using block ends,
 * so calls share no connection state. Request bodies are the JObject's JSON text. On a failure
 * status the methods throw an Exception whose message is the response body, except where a method
 * maps 404 to null or default(T).
 */
using Android.App;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;

namespace AndroidGesture
{
    public class HttpApiClient
    {
        /// <summary>
        /// Read from the BaseUri string resource through the application-wide context on every
        /// access. Relative paths are resolved against it by standard URI rules: if the value does
        /// not end in a slash, its last path segment is replaced by the relative path rather than
        /// extended.
        /// </summary>
        private static string BaseURI { get { return Application.Context.Resources.GetString(Resource.String.BaseUri); } }

        #region GetObject

        /// <summary>
        /// Sends a GET to url with id appended and parses the body as a JSON object. The two are
        /// joined with no separator, so url must carry its own trailing slash: "api/Item/" and 7
        /// give "api/Item/7", while "api/Item" and 7 give "api/Item7". Returns null on 404 and
        /// throws on any other failure status.
        /// </summary>
        public static JObject ExecuteGetObject(string url, int id)
        {
            JObject jObj = null;
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(BaseURI);
                // Blocking on .Result means a transport failure surfaces here as an
                // AggregateException rather than as the plain Exception thrown below.
                HttpResponseMessage response = httpClient.GetAsync(string.Format("{0}{1}", url, id)).Result;
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = response.Content;
                    string responseString = responseContent.ReadAsStringAsync().Result;
                    // JObject.Parse accepts only a JSON object, so a success body that is an
                    // array, a bare value or empty makes it throw.
                    jObj = JObject.Parse(responseString);
                    return jObj;
                }
                else
                {
                    // A 404 is not raised: the still-null jObj is returned, so callers must check
                    // for null.
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        return jObj;
                    }
                    else
                    {
                        // Any other failure status becomes a plain Exception with the response
                        // body as its message; the status code is not kept.
                        throw new Exception(response.Content.ReadAsStringAsync().Result);
                    }
                }
            }
        }
        /// <summary>
        /// Same flow as the id overload, with url used as given; 404 again yields null.
        /// </summary>
        public static JObject ExecuteGetObject(string url)
        {
            JObject jObj = null;
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(BaseURI);
                HttpResponseMessage response = httpClient.GetAsync(url).Result;
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = response.Content;
                    string responseString = responseContent.ReadAsStringAsync().Result;
                    jObj = JObject.Parse(responseString);
                    return jObj;
                }
                else
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        return jObj;
                    }
                    else
                    {
                        throw new Exception(response.Content.ReadAsStringAsync().Result);
                    }
                }
            }
        }

        #endregion

        #region GetTable

        /// <summary>
        /// Unlike the object getters, this has no 404 branch, so every non-success status throws,
        /// 404 included. On success the body goes to Serializer&lt;DataTable&gt;.Desrialize and its
        /// result is returned as is.
        /// </summary>
        public static DataTable ExecuteGetTable(string url, int id)
        {
            DataTable dt = null;
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(BaseURI);
                HttpResponseMessage response = httpClient.GetAsync(string.Format("{0}{1}", url, id)).Result;
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = response.Content;
                    string responseString = responseContent.ReadAsStringAsync().Result;
                    dt = Serializer<DataTable>.Desrialize(responseString);
                    return dt;
                }
                else
                {
                    throw new Exception(response.Content.ReadAsStringAsync().Result);
                }
            }
        }
        public static DataTable ExecuteGetTable(string url)
        {
            DataTable dt = null;
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(BaseURI);
                HttpResponseMessage response = httpClient.GetAsync(url).Result;
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = response.Content;
                    string responseString = responseContent.ReadAsStringAsync().Result;
                    dt = Serializer<DataTable>.Desrialize(responseString);
                    return dt;
                }
                else
                {
                    throw new Exception(response.Content.ReadAsStringAsync().Result);
                }
            }
        }
        #endregion

        #region GetList

        /// <summary>
        /// Fetches url with id appended, using the same no-separator rule as ExecuteGetObject, and
        /// builds a List&lt;T&gt; through Serializer&lt;List&lt;T&gt;&gt;.Desrialize. Every
        /// non-success status throws, 404 included.
        /// </summary>
        public static List<T> ExecuteGetList<T>(string url, int id)
        {
            List<T> list = null;
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(BaseURI);
                HttpResponseMessage response = httpClient.GetAsync(string.Format("{0}{1}", url, id)).Result;
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = response.Content;
                    string responseString = responseContent.ReadAsStringAsync().Result;
                    list = Serializer<List<T>>.Desrialize(responseString);
                    return list;
                }
                else
                {
                    throw new Exception(response.Content.ReadAsStringAsync().Result);
                }
            }
        }

        public static List<T> ExecuteGetList<T>(string url)
        {
            List<T> list = null;
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(BaseURI);
                HttpResponseMessage response = httpClient.GetAsync(url).Result;
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = response.Content;
                    string responseString = responseContent.ReadAsStringAsync().Result;
                    list = Serializer<List<T>>.Desrialize(responseString);
                    return list;
                }
                else
                {
                    throw new Exception(response.Content.ReadAsStringAsync().Result);
                }
            }
        }
        #endregion

        #region GetScaler

        /// <summary>
        /// Reads a single value with ReadAsAsync&lt;T&gt;, which chooses a media-type formatter
        /// from the response Content-Type, so a JSON number or true/false body maps to int or bool.
        /// There is no 404 branch here, unlike ExecutePostScaler.
        /// </summary>
        public static T ExecuteGetScaler<T>(string url)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(BaseURI);
                HttpResponseMessage response = httpClient.GetAsync(url).Result;
                if (response.IsSuccessStatusCode)
                {
                    return response.Content.ReadAsAsync<T>().Result;
                }
                else
                {
                    throw new Exception(response.Content.ReadAsStringAsync().Result);
                }
            }
        }


        #endregion

        #region Post

        /// <summary>
        /// Returns nothing on success and throws with the body text otherwise. data must not be
        /// null, because its ToString() forms the request body.
        /// </summary>
        public static void ExecutePost(string url, JObject data)
        {
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(BaseURI);
                    // The explicit media type and encoding produce a Content-Type of
                    // application/json with charset utf-8.
                    HttpResponseMessage response = httpClient.PostAsync(url, new StringContent(data.ToString(), Encoding.UTF8, "application/json")).Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception(response.Content.ReadAsStringAsync().Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows the same exception object, so callers get the same Exception or
                // AggregateException as they would without this block.
                throw ex;
            }
        }
        /// <summary>
        /// Awaits the POST itself, so the calling thread is not held while the request is in
        /// flight; only the error body is read with .Result.
        /// </summary>
        public static async Task ExecutePostAsync(string url, JObject data)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(BaseURI);
                HttpResponseMessage response = await httpClient.PostAsync(url, new StringContent(data.ToString(), Encoding.UTF8, "application/json"));
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception(response.Content.ReadAsStringAsync().Result);
                }
            }
        }
        /// <summary>
        /// Returns the success body as raw text with no parsing. Any failure status throws, 404
        /// included.
        /// </summary>
        public static string ExecutePostOutput(string url, JObject data)
        {
            string outputValue = null;
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(BaseURI);
                HttpResponseMessage response = httpClient.PostAsync(url, new StringContent(data.ToString(), Encoding.UTF8, "application/json")).Result;
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = response.Content;
                    string responseString = responseContent.ReadAsStringAsync().Result;
                    outputValue = responseString;
                    return outputValue;
                }
                else
                {
                    throw new Exception(response.Content.ReadAsStringAsync().Result);
                }
            }
        }

        /// <summary>
        /// POST counterpart of ExecuteGetTable with a 404 branch: a missing resource returns null
        /// instead of throwing. On success the body goes through
        /// Serializer&lt;DataTable&gt;.Desrialize, and the result is returned after the using block
        /// has disposed the client.
        /// </summary>
        public static DataTable ExecutePostTable(string url, JObject data)
        {
            DataTable outputValue = null;
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(BaseURI);
                    HttpResponseMessage response = httpClient.PostAsync(url, new StringContent(data.ToString(), Encoding.UTF8, "application/json")).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        var responseContent = response.Content;
                        string responseString = responseContent.ReadAsStringAsync().Result;
                        outputValue = Serializer<DataTable>.Desrialize(responseString);
                    }
                    else
                    {
                        if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            return null;
                        }
                        else
                        {
                            throw new Exception(response.Content.ReadAsStringAsync().Result);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Reached only on success, since the 404 path returns early and the other failure
            // statuses throw.
            return outputValue;
        }
        /// <summary>
        /// Awaited version of ExecutePostTable with the same results: a DataTable on success, null
        /// on 404, and an Exception carrying the body text otherwise.
        /// </summary>
        public static async Task<DataTable> ExecutePostTableAsync(string url, JObject data)
        {
            DataTable outputValue = null;
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(BaseURI);
                    HttpResponseMessage response = await httpClient.PostAsync(url, new StringContent(data.ToString(), Encoding.UTF8, "application/json"));
                    if (response.IsSuccessStatusCode)
                    {
                        var responseContent = response.Content;
                        string responseString = responseContent.ReadAsStringAsync().Result;
                        outputValue = Serializer<DataTable>.Desrialize(responseString);
                        return outputValue;
                    }
                    else
                    {
                        if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            return null;
                        }
                        else
                        {
                            throw new Exception(response.Content.ReadAsStringAsync().Result);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Same status handling as ExecutePostTable, but the body is deserialized into a
        /// List&lt;T&gt;: null on 404 and a thrown Exception on other failures.
        /// </summary>
        public static List<T> ExecutePostList<T>(string url, JObject data)
        {
            List<T> list = null;
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(BaseURI);
                    HttpResponseMessage response = httpClient.PostAsync(url, new StringContent(data.ToString(), Encoding.UTF8, "application/json")).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        var responseContent = response.Content;
                        string responseString = responseContent.ReadAsStringAsync().Result;
                        list = Serializer<List<T>>.Desrialize(responseString);
                    }
                    else
                    {
                        if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            return null;
                        }
                        else
                        {
                            throw new Exception(response.Content.ReadAsStringAsync().Result);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }

        /// <summary>
        /// Posts data and reads one value of type T from the body with ReadAsAsync&lt;T&gt;. A 404
        /// yields default(T), which is false for bool and 0 for int, so those callers get the same
        /// value for a 404 as for a real false or zero answer.
        /// </summary>
        public static T ExecutePostScaler<T>(string url, JObject data)
        {
            T outputValue = default(T);
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(BaseURI);
                    HttpResponseMessage response = httpClient.PostAsync(url, new StringContent(data.ToString(), Encoding.UTF8, "application/json")).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        outputValue = response.Content.ReadAsAsync<T>().Result;
                    }
                    else
                    {
                        if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            return default(T);
                        }
                        else
                        {
                            throw new Exception(response.Content.ReadAsStringAsync().Result);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return outputValue;
        }

        /// <summary>
        /// Awaited form of ExecutePostScaler with the same results: the value read on success,
        /// default(T) on 404, and an Exception otherwise.
        /// </summary>
        public static async Task<T> ExecutePostScalerAsync<T>(string url, JObject data)
        {
            T outputValue = default(T);
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(BaseURI);
                    HttpResponseMessage response = await httpClient.PostAsync(url, new StringContent(data.ToString(), Encoding.UTF8, "application/json"));
                    if (response.IsSuccessStatusCode)
                    {
                        outputValue = response.Content.ReadAsAsync<T>().Result;
                        return outputValue;
                    }
                    else
                    {
                        if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            return default(T);
                        }
                        else
                        {
                            throw new Exception(response.Content.ReadAsStringAsync().Result);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Put

        /// <summary>
        /// PUTs data as JSON to url with id appended, joined with no separator as in the GET
        /// overloads. Returns nothing and throws on any failure status, 404 included.
        /// </summary>
        public static void ExecutePut(string url, int id, JObject data)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(BaseURI);
                HttpResponseMessage response = httpClient.PutAsync(string.Format("{0}{1}", url, id), new StringContent(data.ToString(), Encoding.UTF8, "application/json")).Result;
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception(response.Content.ReadAsStringAsync().Result);
                }
            }
        }

        #endregion
    }
}
