/*
 * Enum of gender values: Undefined, male and female, numbered 0 to 2.
 */
namespace GameAnalyticsSDK {
	public enum GAGender {
		Undefined = 0,
		male = 1,
		female = 2
	}
}
