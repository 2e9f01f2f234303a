// Stand-in for the AppMetrica analytics service: the scene component with its static Instance,
// user profile attributes, revenue and receipt; every report is printed.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AppMetrica : MonoBehaviour
{
    public static AppMetrica Instance { get; private set; }

    static AppMetrica()
    {
        EngineHost.Resetting += () => Instance = null;
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    public void ReportEvent(string message, Dictionary<string, object> parameters)
    {
        ServiceHost.Print("AppMetrica", "ReportEvent", message, parameters);
    }

    public void ReportUserProfile(YandexAppMetricaUserProfile profile)
    {
        // The queued updates are only printed, as name=value pairs in the order Apply added them;
        // nothing reaches the service.
        ServiceHost.Print("AppMetrica", "ReportUserProfile", profile.Updates.Select(u => u.Name + "=" + ServiceHost.Format(u.Value)).ToArray());
    }

    public void SendEventsBuffer()
    {
        ServiceHost.Print("AppMetrica", "SendEventsBuffer");
    }

    public void ReportRevenue(YandexAppMetricaRevenue revenue)
    {
        YandexAppMetricaReceipt? r = revenue.Receipt;
        // A null Receipt prints as "no receipt"; the revenue is neither validated nor sent.
        ServiceHost.Print("AppMetrica", "ReportRevenue", revenue.Price, revenue.Currency, r.HasValue ? "receipt " + r.Value.Data + " signed " + r.Value.Signature : "no receipt");
    }
}

public class YandexAppMetricaUserProfileUpdate
{
    public readonly string Name;
    public readonly object Value;

    internal YandexAppMetricaUserProfileUpdate(string name, object value)
    {
        Name = name;
        Value = value;
    }
}

public class YandexAppMetricaUserProfile
{
    internal readonly List<YandexAppMetricaUserProfileUpdate> Updates = new List<YandexAppMetricaUserProfileUpdate>();

    public YandexAppMetricaUserProfile Apply(YandexAppMetricaUserProfileUpdate update)
    {
        Updates.Add(update);
        return this;
    }
}

public class YandexAppMetricaNumberAttribute
{
    private readonly string mKey;

    public YandexAppMetricaNumberAttribute(string key)
    {
        mKey = key;
    }

    public YandexAppMetricaUserProfileUpdate WithValue(double value) => new YandexAppMetricaUserProfileUpdate(mKey, value);
}

public class YandexAppMetricaBooleanAttribute
{
    private readonly string mKey;

    public YandexAppMetricaBooleanAttribute(string key)
    {
        mKey = key;
    }

    public YandexAppMetricaUserProfileUpdate WithValue(bool value) => new YandexAppMetricaUserProfileUpdate(mKey, value);
}

public struct YandexAppMetricaReceipt
{
    public string Data;
    public string Signature;
}

public class YandexAppMetricaRevenue
{
    public double Price;
    public string Currency;
    public YandexAppMetricaReceipt? Receipt;

    public YandexAppMetricaRevenue(double price, string currency)
    {
        Price = price;
        Currency = currency;
    }
}

// Named by ConfigUpdateHandler in src/; nothing in src/ reads its members.
public struct YandexAppMetricaConfig
{
}
