// Stand-in for the game's payment server (Protocol.aspx): a plain HttpListener on a loopback url that
// reads requests and writes answers with the client's own ApiCommon and ApiProtocol code.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using UnityEngine;
using ApiCommon;
using ApiProtocol;

public sealed class PaymentServer : IDisposable
{
    // The app id and key IAPManager.Init hands to SetAppKey.
    public const string DefaultAppId = "YOUR_APP_ID";
    public const string DefaultAppKey = "YOUR_APP_KEY";

    // Error codes of this server (ApiResult.code).
    public const int ErrorUnknownApp = 100;
    public const int ErrorBadRequest = 101;
    public const int ErrorUnknownOrder = 102;

    private readonly HttpListener listener = new HttpListener();
    private readonly HashSet<string> orders = new HashSet<string>();
    private readonly string appIV = Encryptor.GetMD5HashString(DefaultAppId).Substring(0, 16);

    /// <summary>
    /// Listens on url (e.g. http://127.0.0.1:5180/) and answers url + "Protocol.aspx". Dispose stops it.
    /// </summary>
    public static PaymentServer Start(string url)
    {
        PaymentServer server = new PaymentServer();
        server.listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
        server.listener.Start();
        Task.Run(server.Run);
        return server;
    }

    /// <summary>
    /// A url on a free loopback port, e.g. http://127.0.0.1:40123/.
    /// </summary>
    public static string FreeLoopbackUrl()
    {
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return "http://127.0.0.1:" + port + "/";
    }

    public void Dispose()
    {
        listener.Close();
    }

    private async Task Run()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return; // stopped
            }

            try
            {
                Respond(context);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("PaymentServer: " + e.Message);
            }
        }
    }

    private void Respond(HttpListenerContext context)
    {
        HttpListenerResponse response = context.Response;
        if (!context.Request.Url.AbsolutePath.EndsWith("/Protocol.aspx"))
        {
            response.StatusCode = 404;
            response.Close();
            return;
        }

        string body;
        using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
        {
            body = reader.ReadToEnd();
        }

        byte[] answer = Encoding.UTF8.GetBytes(Handle(HttpUtility.ParseQueryString(body)));
        response.ContentType = "text/plain";
        response.ContentLength64 = answer.Length;
        response.OutputStream.Write(answer, 0, answer.Length);
        response.Close();
    }

    // Form fields app_id, session_id, seed, command, data (see ApiMessageHandler.GetRequestData).
    private string Handle(NameValueCollection form)
    {
        if (form["app_id"] != DefaultAppId)
            return Answer(new ApiResult(ErrorUnknownApp, "unknown app id"), null);

        try
        {
            string json = Encryptor.AesDecryptBase64(form["data"], DefaultAppKey, appIV);

            switch (form["command"])
            {
                case "PayOrder":
                {
                    ApiPayOrderRequest request = JsonUtility.FromJson<ApiPayOrderRequest>(json);
                    ApiPayOrderNotify notify = new ApiPayOrderNotify();
                    notify.order_id = Guid.NewGuid().ToString("N");
                    orders.Add(notify.order_id);
                    return Answer(new ApiResult(ErrorType.NoError, null), notify);
                }
                case "PayCancel":
                {
                    ApiPayCancelRequest request = JsonUtility.FromJson<ApiPayCancelRequest>(json);
                    if (request.order_id == null || !orders.Remove(request.order_id))
                        return Answer(new ApiResult(ErrorUnknownOrder, "unknown order id"), null);
                    return Answer(new ApiResult(ErrorType.NoError, null), new ApiPayCancelNotify());
                }
                case "PayComplete":
                {
                    ApiPayCompleteRequest request = JsonUtility.FromJson<ApiPayCompleteRequest>(json);
                    if (request.order_id == null || !orders.Contains(request.order_id))
                        return Answer(new ApiResult(ErrorUnknownOrder, "unknown order id"), null);
                    return Answer(new ApiResult(ErrorType.NoError, null), new ApiPayCompleteNotify());
                }
                default:
                    return Answer(new ApiResult(ErrorBadRequest, "unknown command"), null);
            }
        }
        catch (Exception)
        {
            return Answer(new ApiResult(ErrorBadRequest, "request does not decrypt with the app key"), null);
        }
    }

    // base64 of the deflated, default-key-encrypted ApiResult JSON; data is the notify's JSON under the app key.
    private string Answer(ApiResult result, BaseNotify notify)
    {
        if (notify != null)
            result.data = Encryptor.AesEncryptBase64(JsonUtility.ToJson(notify), DefaultAppKey, appIV);

        byte[] json = Encoding.UTF8.GetBytes(JsonUtility.ToJson(result));
        return Convert.ToBase64String(Compressor.DeflateCompress(Encryptor.AesEncryptDefault(json)));
    }
}
