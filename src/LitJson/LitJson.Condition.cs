/*
 * Internal enum of five conditions, InArray through Value, numbered 0 to 4.
 */
namespace LitJson {
	internal enum Condition {
		InArray = 0,
		InObject = 1,
		NotAProperty = 2,
		Property = 3,
		Value = 4
	}
}
