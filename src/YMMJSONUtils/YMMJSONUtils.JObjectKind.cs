using System;

namespace YMMJSONUtils {
	/// <summary>
	/// Object is zero, so a default-valued kind reads as Object.
	/// </summary>
	public enum JObjectKind {
		Object = 0,
		Array = 1,
		String = 2,
		Number = 3,
		Boolean = 4,
		Null = 5
	}
}
