// The start: loads SceneLogo and reads typed commands (see Commands) from standard input, one a line.
// The engine's log goes to standard error, the commands' output to standard output.
using System;

public static class Program
{
    public static int Main()
    {
        PaymentServer server = null;
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PAYMENT_SERVER_URL")))
            server = StartPaymentServer();

        // SEED=n deals the same boards every run (the engine's Random is otherwise unseeded).
        if (int.TryParse(Environment.GetEnvironmentVariable("SEED"), out int seed))
            UnityEngine.Random.InitState(seed);
        // DEVICE_MODEL=iPhone10,3 runs the notched-phone layout.
        if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DEVICE_MODEL")))
            UnityEngine.SystemInfo.deviceModel = Environment.GetEnvironmentVariable("DEVICE_MODEL");
        Scenes.Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "quit") break;
            if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
            Console.WriteLine("> " + line.Trim());
            Console.Write(Commands.Run(line));
        }
        server?.Dispose();
        return 0;
    }

    /// <summary>
    /// The payment server stand-in on a free loopback port; IAPManager.Init reads its url from PAYMENT_SERVER_URL.
    /// </summary>
    public static PaymentServer StartPaymentServer()
    {
        string url = PaymentServer.FreeLoopbackUrl();
        PaymentServer server = PaymentServer.Start(url);
        Environment.SetEnvironmentVariable("PAYMENT_SERVER_URL", url + "Protocol.aspx");
        // One request before the game's first, so the server's first answer is not slow.
        try { new System.Net.Http.HttpClient().GetAsync(url + "Protocol.aspx").Wait(5000); } catch (Exception) { }
        Console.Error.WriteLine("payment server stand-in on " + url);
        return server;
    }
}
