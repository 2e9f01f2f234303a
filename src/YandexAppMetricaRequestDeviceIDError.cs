/// <summary>
/// Enum of three device ID request errors: UNKNOWN, NETWORK and INVALID_RESPONSE.
/// </summary>
public enum YandexAppMetricaRequestDeviceIDError {
    UNKNOWN,
    NETWORK,
    INVALID_RESPONSE
}
