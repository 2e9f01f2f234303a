/// <summary>
/// Delegate that receives a YandexAppMetricaConfig instance, returning nothing.
/// </summary>
public delegate void ConfigUpdateHandler(YandexAppMetricaConfig config);
