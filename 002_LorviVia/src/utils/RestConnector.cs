/*
 * Sends GET and POST calls to one API base address through a single shared RestClient, built in
 * the static constructor, and returns the raw response body as text. Both public methods build a
 * request and pass it to executeRequestWithHeader, which adds the key, version and user id headers
 * and then runs it. A non-OK status is logged and becomes null rather than an exception, while
 * exceptions are logged and rethrown. RequestConnectorFunctionResponse pairs a typed result with a
 * success flag and two callbacks.
 */
using System.Net;
using System.Net.Security;
using log4net;
using Newtonsoft.Json;
using RestSharp;
using OpmDataObjects.Utils;

namespace LorviVia.utils;

public class RequestConnectorFunctionResponse<T> {
    public T    ResponseObject { get; init; }
    public bool Success        { get; init; }
    public string        ErrorMessage   { get; init; } = "";

    public Action<T>? SuccessAction { get; set; }
    public Action<T>? ErrorAction   { get; set; }

    /// <summary>
    /// Runs one of the two callbacks, chosen by Success, and skips it if it is null; ErrorAction
    /// also receives ResponseObject.
    /// </summary>
    public void Process() {
        if (Success) {
            SuccessAction?.Invoke(ResponseObject);
        }
        else {
            ErrorAction?.Invoke(ResponseObject);
        }
    }
}

public static class RestConnector {
    private static readonly ILog       log = LogManager.GetLogger(typeof(RestConnector));
    private static          RestClient _client;

    static RestConnector() {
        _client = new RestClient(SettingsUtil.APIURL);

        // The server certificate is accepted only when the TLS check reported no policy errors at
        // all.
        _client.RemoteCertificateValidationCallback = (_, _, _, errors) => errors == SslPolicyErrors.None;
    }

    public static string PostRequest(string function, object requestObject) {
        try {
            var request = new RestRequest(function, Method.POST);

            // With a null requestObject the POST is sent with no body.
            if (requestObject != null) {
                request.RequestFormat = DataFormat.Json;
                request.AddBody(requestObject);
            }

            return executeRequestWithHeader(request);
        }
        catch (Exception ex) {
            log.Error("Rest Connect Error", ex);
            throw;
        }
    }

    public static string GetRequest(string function) {
        try {
            var request = new RestRequest(function, Method.GET);

            return executeRequestWithHeader(request);
        }
        catch (Exception ex) {
            log.Error("Rest Connect Error", ex);
            throw;
        }
    }

    private static string executeRequestWithHeader(RestRequest request) {
        request.AddHeader(OpmHeaderNames.ApiKey, SettingsUtil.APIKEY);
        request.AddHeader(OpmHeaderNames.Version, SettingsUtil.GetVersion());
        request.AddHeader(OpmHeaderNames.UserId, SettingsUtil.GetUserId().ToString());

        var response = _client.Execute(request);

        // Any status other than 200, including other 2xx codes, is logged and yields null, so
        // callers must check the result for null.
        if (response.StatusCode != HttpStatusCode.OK) log.Error(response.StatusCode + ":" + response.ErrorMessage);

        if (response.StatusCode != HttpStatusCode.OK) return null;

        return response.Content;
    }
}
