// Stand-in for the game's payment server: command line wrapper around PaymentServer.Start.
// Usage: PaymentServer <url>   e.g. dotnet run --project stubs/PaymentServer -- http://127.0.0.1:5180/
using System;
using System.Threading;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: PaymentServer <url>");
            return 1;
        }

        string url = args[0].EndsWith("/") ? args[0] : args[0] + "/";
        PaymentServer.Start(url);

        Console.WriteLine("PaymentServer listening on " + url + "Protocol.aspx");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }
}
