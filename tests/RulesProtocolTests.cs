using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using ApiProtocol;
using ApiProtocol.Client;
using UnityEngine;
using Xunit;

/// <summary>The payment protocol through the real client, against the payment server on a loopback port.</summary>
public class RulesProtocolTests : World
{
    class Runner : MonoBehaviour { }

    readonly string url = PaymentServer.FreeLoopbackUrl();

    // Set up as IAPManager.Init does, pointed at this test's server.
    ApiMessageHandler Client(string page = "Protocol.aspx")
    {
        var handler = new ApiMessageHandler();
        handler.SetAppKey(PaymentServer.DefaultAppId, PaymentServer.DefaultAppKey);
        handler.SetServerUrl(url + page);
        return handler;
    }

    // Runs the request's coroutine on a behaviour, frame by frame, until its callback comes.
    static (ApiResult result, N notify) Run<N>(Func<Action<ApiResult, N>, IEnumerator> request) where N : BaseNotify
    {
        (ApiResult, N)? answer = null;
        new GameObject("runner").AddComponent<Runner>().StartCoroutine(request((r, n) => answer = (r, n)));
        var clock = Stopwatch.StartNew();
        while (answer == null && clock.Elapsed < TimeSpan.FromSeconds(20))
        {
            Engine.Frame();
            Thread.Sleep(2);
        }
        Assert.True(answer.HasValue, "no answer within 20 s");
        return answer.Value;
    }

    [Fact]
    public void ErrorAnswersReachTheCallbackAsFailures()
    {
        using (PaymentServer.Start(url))
        {
            // The server's own error code comes through.
            var unknown = Run<ApiPayCompleteNotify>(cb => Client().ApiPayComplete(
                new ApiPayCompleteRequest { order_id = "no-such-order" }, cb));
            Assert.False(unknown.result.success);
            Assert.Equal(PaymentServer.ErrorUnknownOrder, unknown.result.code);
            Assert.Null(unknown.notify);

            // An HTTP error (no protocol page there) comes through with its status.
            var garbled = Run<ApiPayOrderNotify>(cb => Client(page: "Other.aspx").ApiPayOrder(
                new ApiPayOrderRequest { product_id = "coin_pack" }, cb));
            Assert.False(garbled.result.success);
            Assert.Equal(404, garbled.result.code);
            Assert.Null(garbled.notify);
        }
    }

    [Fact]
    public void NetworkErrorGivesTimeOutCode()
    {
        PaymentServer.Start(url).Dispose(); // stopped: nothing listens there now
        var answer = Run<ApiPayOrderNotify>(cb => Client().ApiPayOrder(new ApiPayOrderRequest { product_id = "coin_pack" }, cb));
        Assert.False(answer.result.success);
        Assert.Equal((int)ErrorType.WebRequest_TimeOut, answer.result.code);
        Assert.Null(answer.notify);
    }
}
