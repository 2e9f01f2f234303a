using System;

namespace YMMJSONUtils {
	/// <summary>
	/// Double is zero, so an unset value means double precision.
	/// </summary>
	public enum FloatSize {
		Double = 0,
		Single = 1
	}
}
