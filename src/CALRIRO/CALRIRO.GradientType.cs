/*
 * Enum of five gradient layouts, from horizontal and vertical to radial variants.
 */
namespace CALRIRO {
	public enum GradientType {
		Horizontal = 0,
		Vertical = 1,
		Radial = 2,
		RadialAspectFitWidth = 3,
		RadialAspectFitHeight = 4
	}
}
