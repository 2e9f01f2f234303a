// Stand-ins for the Facebook and AppsFlyer attribution services: each call is printed.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public static class FB
    {
        public static void Init()
        {
            ServiceHost.Print("Facebook", "Init");
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            ServiceHost.Print("Facebook", "LogAppEvent", logEvent, valueToSum, parameters);
        }
    }
}

public static class AppsFlyer
{
    public static void setAppsFlyerKey(string key)
    {
        ServiceHost.Print("AppsFlyer", "setAppsFlyerKey", key);
    }

    public static void setAppID(string appId)
    {
        ServiceHost.Print("AppsFlyer", "setAppID", appId);
    }

    public static void init(string devKey, string callbackObject)
    {
        // Only printed; no conversion data ever reaches the named callbackObject.
        ServiceHost.Print("AppsFlyer", "init", devKey, callbackObject);
    }
}
