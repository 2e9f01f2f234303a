/*
 * Enum of resource flow directions: Undefined, Source and Sink, numbered 0 to 2.
 */
namespace GameAnalyticsSDK {
	public enum GAResourceFlowType {
		Undefined = 0,
		Source = 1,
		Sink = 2
	}
}
