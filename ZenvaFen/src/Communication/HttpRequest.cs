using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ZenvaFen.Communication
{
    /// <summary>
    /// Class provides wrapper for streamlines http requests built with xml or json media converted to a c# class.
    /// 
    /// This can be used for smart phone development, web requests, M2M communication etc
    /// 
    /// It also needs:
    ///     System
    ///     System.Net
    ///     System.Net.Http
    ///     System.Security.Cryptography
    ///     System.Linq
    ///     System.IO
    /// </summary>
    public class HttpRequest
    {
        #region Networking

        /// <summary>
        /// Generically handles a non-header response for all and any response, be it a regular web request
        /// or even a service request
        /// </summary>
        /// <param name="path">the relative uri from the base Uri in a RestClient or the full uri in a HttpClient</param>
        /// <param name="operation">GET, PUT, DELETE or POST</param>
        /// <param name="requestMessage">the string formatted request</param>
        /// <param name="contentType">The Accepted media Request: it is recomended to create this from the Responce message or contract media</param>
        /// <param name="customHeaders">additional headers to add to the request</param>
        /// <param name="success">The responce was a success or expected service error</param>
        /// <param name="failed">The responce was not a success or also an expected service error</param>
        /// <returns>the response body if successful, else null</returns>
        public async Task<string> Send(string path, string operation, string requestMessage,
             string contentType = "application/json",
             NameValueCollection customHeaders = null,
             AsyncSend success = null, AsyncSend failed = null)
        {
            // GetMethod maps any verb it doesn't know to GET.
            HttpRequestMessage message = new HttpRequestMessage(GetMethod(operation), path);

            // An empty token is treated like no token, and no Authorization header is added.
            if(UserToken is object && UserToken.Length > 0)
            {
                message.Headers.Add("Authorization", UserToken);
            }
            
            // Headers.Add throws on content headers such as Content-Type, so those cannot go
            // through customHeaders.
            if(customHeaders != null)
            {
                foreach(var header in customHeaders.AllKeys)
                    message.Headers.Add(header, customHeaders[header]);
            }

            if (requestMessage is object)
            {
                byte[] requestData = Encoding.UTF8.GetBytes(requestMessage);
                message.Content = new ByteArrayContent(requestData);
                // Content-Length is the UTF-8 byte count, not the character count: "é" is 1 char
                // but 2 bytes.
                message.Content.Headers.Add("Content-Length", requestData.Length.ToString());

                // PATCH always goes as a JSON patch, whatever contentType says.
                message.Content.Headers.Add("Content-Type", 
                            operation == "PATCH" ? "application/json-patch+json" : contentType);
            }

            HttpResponseMessage response = await _client.SendAsync(message);
            string responseMessage = string.Empty;

            if (response.Content is object)
            {
                using (Stream dataStream = await response.Content.ReadAsStreamAsync())
                {
                    using (StreamReader reader = new StreamReader(dataStream))
                    {
                        responseMessage = reader.ReadToEnd();
                    }
                }
            }

            // Conflict (409) and NotModified (304) count as success here, so the body goes to
            // success and is returned.
            if (response.StatusCode == HttpStatusCode.OK ||
                        response.StatusCode == HttpStatusCode.Accepted ||
                        response.StatusCode == HttpStatusCode.Created ||
                        response.StatusCode == HttpStatusCode.NoContent ||
                        response.StatusCode == HttpStatusCode.NotModified ||
                        response.StatusCode == HttpStatusCode.Processing ||
                        response.StatusCode == HttpStatusCode.Conflict)
            {
                if (success is object)
                    success(responseMessage);

                return responseMessage;
            }
            else
            {
                // Not found is not an error: success gets null and the method returns null.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    if (success is object)
                        success(null);

                    return null;
                }

                if (response.StatusCode == HttpStatusCode.Forbidden ||
                   response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // With a failed callback no exception is thrown; the method then returns null.
                    if (failed is object)
                        failed(responseMessage);
                    else
                        throw new UnauthorizedAccessException(responseMessage);
                }
                else if (failed is object)
                    failed(responseMessage);
                else
                    throw new HttpRequestFailedException(responseMessage, response.StatusCode);

                return null;
            }
        }

        /// <summary>
        /// Generically handles a non-header response for all and any response, be it a regular web request
        /// or even a service request
        /// </summary>
        /// <param name="path">the relative uri from the base Uri in a RestClient or the full uri in a HttpClient</param>
        /// <param name="operation">GET, PUT, DELETE or POST</param>
        /// <param name="requestMessage">the binary request</param>
        /// <param name="contentType">The Accepted media Request: it is recomended to create this from the Responce message or contract media</param>
        /// <returns>the response body if successful, null if not found</returns>
        public async Task<string> Send(string path, string operation, byte[] requestMessage,
             string contentType = "application/octet-stream")
        {
            // Uses the instance's UserToken with the static binary overload.
            return await Send(path, operation, requestMessage, UserToken, contentType);
        }

        /// <summary>
        /// Generically handles a header response for all and any response, be it a regular web request
        /// or even a service request that requires special user handling
        /// </summary>
        /// <param name="path">the relative uri from the base Uri in a RestClient or the full uri in a HttpClient</param>
        /// <param name="operation">GET, PUT, DELETE or POST</param>
        /// <param name="requestMessage">the binary request</param>
        /// <param name="userToken">the authorization header value</param>
        /// <param name="contentType">The Accepted media Request: it is recomended to create this from the Responce message or contract media</param>
        /// <param name="customHeaders">additional headers to add to the request</param>
        /// <returns>the response body if successful, null if not found</returns>
        public static async Task<string> Send(string path, string operation, byte[] requestMessage,
             string userToken = null,
             string contentType = "application/octet-stream",
             NameValueCollection customHeaders = null)
        {
            HttpRequestMessage message = new HttpRequestMessage(GetMethod(operation), path);

            if (userToken is object && userToken.Length > 0)
            {
                message.Headers.Add("Authorization", userToken);
            }

            if (customHeaders != null)
            {
                foreach (var header in customHeaders.AllKeys)
                    message.Headers.Add(header, customHeaders[header]);
            }

            if (requestMessage is object)
            {
                message.Content = new ByteArrayContent(requestMessage);
                message.Content.Headers.Add("Content-Length", requestMessage.Length.ToString());

                message.Content.Headers.Add("Content-Type", 
                            operation == "PATCH" ? "application/json-patch+json" : contentType);
            }

            HttpResponseMessage response = await _client.SendAsync(message);
            string responseMessage = string.Empty;

            if (response.Content is object)
            {
                using (Stream dataStream = await response.Content.ReadAsStreamAsync())
                {
                    using (StreamReader reader = new StreamReader(dataStream))
                    {
                        responseMessage = reader.ReadToEnd();
                    }
                }
            }

            // Same status rules as the string overload, but with no callbacks: failures always
            // throw.
            if (response.StatusCode == HttpStatusCode.OK ||
                        response.StatusCode == HttpStatusCode.Accepted ||
                        response.StatusCode == HttpStatusCode.Created ||
                        response.StatusCode == HttpStatusCode.NoContent ||
                        response.StatusCode == HttpStatusCode.NotModified ||
                        response.StatusCode == HttpStatusCode.Processing ||
                        response.StatusCode == HttpStatusCode.Conflict)
                return responseMessage;
            else
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                    return null;

                if (response.StatusCode == HttpStatusCode.Forbidden ||
                   response.StatusCode == HttpStatusCode.Unauthorized)
                    throw new UnauthorizedAccessException(responseMessage);
                else
                    throw new HttpRequestFailedException(responseMessage, response.StatusCode);
            }
        }

        /// <summary>
        /// Generically handles a header response for all and any response, be it a regular web request
        /// or even a service request that requires special user handling
        /// </summary>
        /// <param name="path">the relative uri from the base Uri in a RestClient or the full uri in a HttpClient</param>
        /// <param name="operation">GET, PUT, DELETE or POST</param>
        /// <param name="requestMessage">the binary request</param>
        /// <param name="userToken">the authorization header value</param>
        /// <param name="contentType">The Accepted media Request: it is recomended to create this from the Responce message or contract media</param>
        /// <param name="customHeaders">additional headers to add to the request</param>
        /// <returns>the raw response body if successful, null if not found</returns>
        public static async Task<byte[]> SendRaw(string path, 
             string operation, 
             byte[] requestMessage,
             string userToken = null,
             string contentType = "application/octet-stream",
             NameValueCollection customHeaders = null)
        {
            HttpRequestMessage message = new HttpRequestMessage(GetMethod(operation), path);

            if (userToken is object && userToken.Length > 0)
            {
                message.Headers.Add("Authorization", userToken);
            }

            if (customHeaders != null)
            {
                foreach (var header in customHeaders.AllKeys)
                    message.Headers.Add(header, customHeaders[header]);
            }

            if (requestMessage is object)
            {
                message.Content = new ByteArrayContent(requestMessage);
                message.Content.Headers.Add("Content-Length", requestMessage.Length.ToString());

                message.Content.Headers.Add("Content-Type", 
                            operation == "PATCH" ? "application/json-patch+json" : contentType);
            }

            HttpResponseMessage response = await _client.SendAsync(message);
            // Starts empty, so a missing body gives an empty array rather than null; only NotFound
            // returns null.
            byte[] responseMessage = new byte[0];

            if (response.Content is object)
                responseMessage = await response.Content.ReadAsByteArrayAsync();

            if (response.StatusCode == HttpStatusCode.OK ||
                        response.StatusCode == HttpStatusCode.Accepted ||
                        response.StatusCode == HttpStatusCode.Created ||
                        response.StatusCode == HttpStatusCode.NoContent ||
                        response.StatusCode == HttpStatusCode.NotModified ||
                        response.StatusCode == HttpStatusCode.Processing ||
                        response.StatusCode == HttpStatusCode.Conflict)
                return responseMessage;
            else
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                    return null;

                if (response.StatusCode == HttpStatusCode.Forbidden ||
                   response.StatusCode == HttpStatusCode.Unauthorized)
                    throw new UnauthorizedAccessException(Encoding.UTF8.GetString(responseMessage));
                else
                    throw new HttpRequestFailedException(Encoding.UTF8.GetString(responseMessage), response.StatusCode);
            }
        }

        /// <summary>
        /// Posts multipart form data, be it a regular web request
        /// or even a service request that requires special user handling
        /// </summary>
        /// <param name="path">the relative uri from the base Uri in a RestClient or the full uri in a HttpClient</param>
        /// <param name="requestContent">the multipart form content</param>
        /// <param name="userToken">the authorization header value</param>
        /// <param name="customHeaders">additional headers to add to the request</param>
        /// <returns>the raw response body if successful, null if not found</returns>
        public static async Task<byte[]> Send(string path,
             MultipartFormDataContent requestContent,
             string userToken = null,
             NameValueCollection customHeaders = null)
        {
            // Always a POST; the multipart content supplies its own Content-Type and boundary.
            HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, path);

            if (userToken is object && userToken.Length > 0)
            {
                message.Headers.Add("Authorization", userToken);
            }

            if (customHeaders != null)
            {
                foreach (var header in customHeaders.AllKeys)
                    message.Headers.Add(header, customHeaders[header]);
            }

            if (requestContent is object)
            {
                message.Content = requestContent;
            }

            HttpResponseMessage response = await _client.SendAsync(message);
            byte[] responseMessage = new byte[0];

            if (response.Content is object)
                responseMessage = await response.Content.ReadAsByteArrayAsync();

            if (response.StatusCode == HttpStatusCode.OK ||
                        response.StatusCode == HttpStatusCode.Accepted ||
                        response.StatusCode == HttpStatusCode.Created ||
                        response.StatusCode == HttpStatusCode.NoContent ||
                        response.StatusCode == HttpStatusCode.NotModified ||
                        response.StatusCode == HttpStatusCode.Processing ||
                        response.StatusCode == HttpStatusCode.Conflict)
                return responseMessage;
            else
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                    return null;

                if (response.StatusCode == HttpStatusCode.Forbidden ||
                   response.StatusCode == HttpStatusCode.Unauthorized)
                    throw new UnauthorizedAccessException(Encoding.UTF8.GetString(responseMessage));
                else
                    throw new HttpRequestFailedException(Encoding.UTF8.GetString(responseMessage), response.StatusCode);
            }
        }
        #endregion

        #region Json Functions
        /// <summary>
        /// XML Serializes an object
        /// </summary>
        public string XmlSerialize<T>(T value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // Writes UTF-8 XML with a declaration; the bytes are decoded back to a string.
                XmlSerializer ser = new XmlSerializer(typeof(T));

                ser.Serialize(stream, value);

                byte[] jsonMessage = stream.ToArray();
                stream.Close();

                return Encoding.UTF8.GetString(jsonMessage, 0, jsonMessage.Length);
            }
        }

        /// <summary>
        /// JSON Serializes an object
        /// </summary>
        public string JsonSerialize<T>(T value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // Uses DataContractJsonSerializer, so data-contract attributes control the JSON
                // names.
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));

                ser.WriteObject(stream, value);

                byte[] jsonMessage = stream.ToArray();
                stream.Close();

                return Encoding.UTF8.GetString(jsonMessage, 0, jsonMessage.Length);
            }
        }

        /// <summary>
        /// Decodes an XML object serialization,
        /// Note that many response messages have # tall null attributes// this is 
        /// esspecialy true for objects with alot of memebers generated by XSDs
        /// these attributes stuff up seriously in deserialization WARNING!!!!
        /// </summary>
        public T XmlDeserialize<T>(string value)
        {
            // Deserialize throws on a null value, so a NotFound null response cannot reach a
            // result here.
            T response = default(T);
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(value)))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                response = (T)serializer.Deserialize(stream);
                stream.Close();
            }

            return response;
        }
        /// <summary>
        /// Decodes as Json object serialization,
        /// Note that many response messages have # tall null attributes// this is 
        /// esspecialy true for objects with alot of memebers generated by XSDs
        /// these attributes stuff up seriously in deserialization WARNING!!!!
        /// </summary>
        public T JsonDeserialize<T>(string value)
        {
            T response = default(T);
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(value)))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                response = (T)serializer.ReadObject(stream);
                stream.Close();
            }

            return response;
        }

        #endregion

        #region Authentication
        /// <summary>
        /// Translates a configured authentication mode to the name of its authorization scheme
        /// </summary>
        /// <param name="authMode">BASIC or SIFHMAC</param>
        /// <returns>the authorization scheme name</returns>
        public static string TranslateMode(string authMode)
        {
            // Maps the configured mode to the scheme name; SIFHMAC becomes "SIF_HMACSHA256".
            switch (authMode)
            {
                case "BASIC":
                    return "BASIC";
                case "SIFHMAC":
                    return "SIF_HMACSHA256";
                default:
                    throw new Exception("Unrecognised authentication mode");
            }
        }

        /// <summary>
        /// Create an authentication based on the basic type
        /// </summary>
        public static string CreateAuth(string authMode, string username, string password, string timeStamp = null)
        {
            switch (authMode)
            {
                case "BASIC":
                    return CreateBasicAuth(username, password);
                case "SIFHMAC":
                    return CreateSIFHmacAuth(username, password, timeStamp);
                default:
                    throw new Exception("Unrecognised authentication mode");
            }
        }

        /// <summary>
        /// Create a basic authentication token
        /// </summary>
        public static string CreateBasicAuth(string username, string password)
        {
            // For example, "user" and "pw" give "Basic " + base64 of "user:pw".
            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
        }

        /// <summary>
        /// on request is made with the incoming time stamp, that instance sets the 
        /// time stamp and returns the authorization string for all messages
        /// to the server
        /// </summary>
        public static string CreateSIFHmacAuth(string username, string password, string timeStamp = null)
        {
            string hashString = "";
            // The "HH" in the format is a 24-hour clock, so 13:05 UTC gives "13:05".
            timeStamp = timeStamp ?? $"{DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss.FFFZ}";

            // The password is the HMAC key and "username:timestamp" is the signed text; the server
            // has to use the same timestamp.
            using (HMACSHA256 hmacsha256 = new HMACSHA256(Encoding.UTF8.GetBytes(password)))
            {
                hashString = Convert.ToBase64String(hmacsha256.ComputeHash(Encoding.UTF8.GetBytes(username + ":" + timeStamp)));
            }

            // The header value is the scheme name followed by base64 of "username:base64hash".
            return "SIF_HMACSHA256 " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + hashString));
        }

        /// <summary>
        /// Wrapper method that sets the basic token according to username and password provided
        /// this is so we don't display the username and password in the browser
        /// </summary>
        public void SetUser(string username, string password)
        {
            UserToken = CreateBasicAuth(username, password);
        }

        /// <summary>
        /// Wrapper method that sets the token to basic if no mode is available
        /// this is so we don't display the base64 token in the browser
        /// </summary>
        /// <param name="token">the credentials to encode</param>
        public void SetUser(string token)
        {
            // The token is base64-encoded as given, so it has to be "user:password" already.
            UserToken = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(token));
        }
        #endregion

        #region CRUD Functions
        /// <summary>
        /// Get an object from the path
        /// </summary>
        /// <param name="path">the path of the object</param>
        /// <returns>the object</returns>
        public async Task<T> Get<T>(string path)
        {
            return await Send<T>(path, "GET");
        }

        public async Task Get<T>(string path, AsyncSend<T> success, AsyncSend failed)
        {
            await Send<T>(path, "GET", success, failed);
        }

        /// <summary>
        /// Insert an object and get back an object
        /// </summary>
        /// <param name="path">the path to post to</param>
        /// <returns>the returned object</returns>
        public async Task<U> Insert<T,U>(string path, T value)
        {
            return await Send<T, U>(path, "POST", value);
        }

        public async Task Insert<T, U>(string path, T value, AsyncSend<U> success, AsyncSend failed)
        {
            await Send(path, "POST", value, success, failed);
        }

        /// <summary>
        /// Insert binary data and get back an object
        /// </summary>
        /// <param name="path">the path to post to</param>
        /// <returns>the returned object</returns>
        public async Task<T> Insert<T>(string path, byte[] value)
        {
            return await Send<T>(path, "POST", value);
        }

        /// <summary>
        /// Replace an object and return updated object
        /// </summary>
        /// <param name="path">the path of the object</param>
        /// <returns>the updated object</returns>
        public async Task<U> Update<T,U>(string path, T value)
        {
            return await Send<T, U>(path, "PUT", value);
        }

        public async Task Update<T, U>(string path, T value, AsyncSend<U> success, AsyncSend failed)
        {
            await Send(path, "PUT", value, success, failed);
        }

        /// <summary>
        /// Delete the object at the path
        /// </summary>
        /// <param name="path">the path of the object</param>
        public async Task Delete(string path)
        {
            // A null body is serialized before sending, so a DELETE still carries a body.
            await Send<string>(path, "DELETE", default(string));
        }
        #endregion

        #region Many CRUD
        /// <summary>
        /// Get a collection of objects from the path
        /// </summary>
        /// <param name="path">the path of the objects</param>
        /// <returns>the objects</returns>
        public async Task<ICollection<T>> GetMany<T>(string path)
        {
            return await Send<ICollection<T>>(path, "GET");
        }

        /// <summary>
        /// Insert a collection of objects and get back the objects
        /// </summary>
        /// <param name="path">the path to post to</param>
        /// <returns>the returned objects</returns>
        public async Task<ICollection<U>> InsertMany<T,U>(string path, ICollection<T> values)
        {
            return await Send<ICollection<T>, ICollection<U>>(path, "POST", values);
        }

        /// <summary>
        /// Replace a collection of objects and return the updated objects
        /// </summary>
        /// <param name="path">the path of the objects</param>
        /// <returns>the updated objects</returns>
        public async Task<ICollection<U>> UpdateMany<T, U>(string path, ICollection<T> values)
        {
            return await Send<ICollection<T>, ICollection<U>>(path, "PUT", values);
        }

        /// <summary>
        /// Delete the objects at the path and return the deleted objects
        /// </summary>
        /// <param name="path">the path of the objects</param>
        /// <returns>the deleted objects</returns>
        public async Task<ICollection<T>> DeleteMany<T>(string path)
        {
            return await Send<ICollection<T>>(path, "DELETE");
        }
        #endregion

        #region HttpClient Wrappers to Json/Xml Conversion
        /// <summary>
        /// Handles properly serialized messages for the caller
        /// </summary>
        /// <typeparam name="T">The type of the value sent</typeparam>
        /// <typeparam name="U">The return type expected</typeparam>
        /// <param name="path">The path of the request</param>
        /// <param name="operation">The http operation</param>
        /// <returns>The deserialized response, *Note Could Throw Exception</returns>
        public async Task<U> Send<T, U>(string path, string operation, T value)
        {
            // A NotFound response is null, and deserializing it throws.
            if (SerializationMode == SerializationModes.Json)
                return JsonDeserialize<U>(await Send<T>(path, operation, value));
            else
                return XmlDeserialize<U>(await Send<T>(path, operation, value));
        }

        /// <summary>
        /// Handles properly serialized messages for the caller
        /// </summary>
        /// <typeparam name="T">The type of the value sent</typeparam>
        /// <typeparam name="U">The return type expected</typeparam>
        /// <param name="path">The path of the request</param>
        /// <param name="operation">The http operation</param>
        public async Task Send<T,U>(string path, string operation, T value, AsyncSend<U> success, AsyncSend failed)
        {
            await Send<T>(path, operation, value,
                response =>
                    success(SerializationMode == SerializationModes.Json ? JsonDeserialize<U>(response) : XmlDeserialize<U>(response)),
                response => failed(response));
        }

        /// <summary>
        /// Handles properly serialized messages for the caller
        /// </summary>
        /// <typeparam name="T">The return type expected</typeparam>
        /// <param name="path">The path of the request</param>
        /// <param name="operation">The http operation</param>
        /// <returns>The deserialized response, *Note Could Throw Exception</returns>
        public async Task<T> Send<T>(string path, string operation)
        {
            // The Accept media type is only passed as the content type, which isn't used because
            // there is no body.
            return SerializationMode == SerializationModes.Json ?
                JsonDeserialize<T>(await Send(path, operation, (string)null, "application/json")) :
                XmlDeserialize<T>(await Send(path, operation, (string)null, "application/xml"));
        }

        /// <summary>
        /// Handles properly serialized messages for the caller
        /// </summary>
        /// <typeparam name="T">The return type expected</typeparam>
        /// <param name="path">The path of the request</param>
        /// <param name="operation">The http operation</param>
        public async Task Send<T>(string path, string operation, AsyncSend<T> success, AsyncSend failed)
        {
            // Sends "application/json" even in Xml mode, but no body goes with it, so it has no
            // effect.
            await Send(path, operation, null, "application/json",null,
                response =>
                    success(SerializationMode == SerializationModes.Json ? JsonDeserialize<T>(response) : XmlDeserialize<T>(response)),
                response => failed(response));
        }

        /// <summary>
        /// Handles properly serialized messages for the caller
        /// </summary>
        /// <typeparam name="T">The return type expected</typeparam>
        /// <param name="path">The path of the request</param>
        /// <param name="operation">The http operation</param>
        /// <returns>The deserialized response, *Note Could Throw Exception</returns>
        public async Task<T> Send<T>(string path, string operation, byte[] value)
        {
            // Always parses the response as JSON, even in Xml mode.
            return JsonDeserialize<T>(await Send(path, operation, value, "application/octet-stream"));
        }

        /// <summary>
        /// Handles properly serialized messages for the caller
        /// </summary>
        /// <typeparam name="T">The type of the value sent</typeparam>
        /// <param name="path">The path of the request</param>
        /// <param name="operation">The http operation</param>
        /// <returns>The response body, *Note Could Throw Exception</returns>
        public async Task<string> Send<T>(string path, string operation, T value)
        {
            return await Send(path, operation,
                SerializationMode == SerializationModes.Json ? JsonSerialize<T>(value) : XmlSerialize<T>(value),
                "application/" + (SerializationMode == SerializationModes.Json ? "json" : "xml"));
        }

        /// <summary>
        /// Handles properly serialized messages for the caller
        /// </summary>
        /// <typeparam name="T">The type of the value sent</typeparam>
        /// <param name="path">The path of the request</param>
        /// <param name="operation">The http operation</param>
        /// <returns>The response body, *Note Could Throw Exception</returns>
        public async Task<string> Send<T>(string path, string operation, T value, AsyncSend success, AsyncSend failed)
        {
            return await Send(path, operation,
                SerializationMode == SerializationModes.Json ? JsonSerialize<T>(value) : XmlSerialize<T>(value),
                "application/" + (SerializationMode == SerializationModes.Json ? "json" : "xml"), null, success, failed);
        }
        /// <summary>
        /// Sends form values url form encoded
        /// </summary>
        /// <param name="path">The path of the request</param>
        /// <param name="operation">The http operation</param>
        /// <returns>The response body, *Note Could Throw Exception</returns>
        public async Task<string> Send(string path, string operation, NameValueCollection formValues)
        {
            StringBuilder requestMessage = new StringBuilder();
            foreach (string key in formValues.AllKeys)
            {
                // Keys and values are URL-encoded, so '&' or '=' in a value keeps the form intact.
                requestMessage.AppendFormat("{0}{1}={2}",
                    Array.IndexOf(formValues.AllKeys, key) > 0 ? "&" : "", WebUtility.UrlEncode(key), WebUtility.UrlEncode(formValues[key]));
            }
            return await Send(path, operation,
                requestMessage.ToString(),
                "application/x-www-form-urlencoded");
        }
        #endregion

        /// <summary>
        /// the response callback
        /// </summary>
        /// <param name="response"></param>
        public delegate void AsyncSend(string response);

        /// <summary>
        /// the deserialized response callback
        /// </summary>
        /// <param name="response"></param>
        public delegate void AsyncSend<T>(T response);

        /// <summary>
        /// One HttpClient is shared by all instances and static calls, so sockets are reused;
        /// requests time out after 5 minutes.
        /// </summary>
        static HttpClient _client = new HttpClient { Timeout = new TimeSpan(0, 5, 0) };
        public enum SerializationModes
        {
            Json,
            Xml
        }

        public SerializationModes SerializationMode { get; set; }

        public string UserToken { get; set; }

        public HttpRequest() : this(SerializationModes.Json)
        {

        }

        public HttpRequest(SerializationModes mode)
        {
            SerializationMode = mode;
        }

        static HttpMethod GetMethod(string operation)
        {
            // Matching ignores case, but the PATCH content-type check elsewhere compares "PATCH"
            // exactly.
            switch (operation.ToUpper())
            {
                case "POST":
                    return HttpMethod.Post;
                case "PUT":
                    return HttpMethod.Put;
                case "DELETE":
                    return HttpMethod.Delete;
                case "PATCH":
                    return HttpMethod.Patch;
                case "OPTIONS":
                    return HttpMethod.Options;
                default:
                    return HttpMethod.Get;
            }
        }
    }

    /// <summary>
    /// Carries the HTTP status code of a failed response along with its body text.
    /// </summary>
    public class HttpRequestFailedException : HttpRequestException
    {
        /// <summary>
        /// the connection request failed and records the responce coming back
        /// </summary>
        /// <param name="message">the responce body</param>
        /// <param name="status">the status header</param>
        public HttpRequestFailedException(string message, HttpStatusCode status) : base(message, null, status)
        { }

        /// <summary>
        /// the connection request failed and records the responce coming back
        /// </summary>
        /// <param name="message">the responce body</param>
        /// <param name="status">the status header</param>
        /// <param name="inner">the inner exception</param>
        public HttpRequestFailedException(string message, HttpStatusCode status, Exception inner) : base(message, inner, status)
        { }
    }
}
