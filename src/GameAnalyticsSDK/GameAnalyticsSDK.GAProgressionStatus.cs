/*
 * Enum of progression states: Undefined, Start, Complete and Fail, numbered 0 to 3.
 */
namespace GameAnalyticsSDK {
	public enum GAProgressionStatus {
		Undefined = 0,
		Start = 1,
		Complete = 2,
		Fail = 3
	}
}
