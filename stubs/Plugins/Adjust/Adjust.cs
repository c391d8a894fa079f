// Stand-in for the Adjust tracking SDK (com.adjust.sdk), not the real SDK: nothing is sent anywhere;
// trackEvent records the events in Adjust.TrackedEvents for tests to read.
using System.Collections.Generic;

namespace com.adjust.sdk
{
    public class Adjust
    {
        public static readonly List<AdjustEvent> TrackedEvents = new List<AdjustEvent>();

        public static void trackEvent(AdjustEvent adjustEvent)
        {
            TrackedEvents.Add(adjustEvent);
        }
    }

    public class AdjustEvent
    {
        public string eventToken { get; private set; }
        public double? revenue { get; private set; }
        public string currency { get; private set; }

        public AdjustEvent(string eventToken)
        {
            this.eventToken = eventToken;
        }

        public void setRevenue(double amount, string currency)
        {
            revenue = amount;
            this.currency = currency;
        }
    }
}
