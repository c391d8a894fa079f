// The start: loads SceneLogo and reads typed commands (see Commands) from standard input, one a line.
// The engine's log goes to standard error, the commands' output to standard output.
using System;
using System.Net;
using System.Net.Sockets;

public static class Program
{
    public static int Main()
    {
        PaymentServer server = null;
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PAYMENT_SERVER_URL")))
        {
            // The payment server stand-in on a free loopback port; IAPManager.Init reads the url.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = "http://127.0.0.1:" + port + "/";
            server = PaymentServer.Start(url);
            Environment.SetEnvironmentVariable("PAYMENT_SERVER_URL", url + "Protocol.aspx");
            // One request before the game's first, so the server's first answer is not slow.
            try { new System.Net.Http.HttpClient().GetAsync(url + "Protocol.aspx").Wait(5000); } catch (Exception) { }
            Console.Error.WriteLine("payment server stand-in on " + url);
        }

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
}
