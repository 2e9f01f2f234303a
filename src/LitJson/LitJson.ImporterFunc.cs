/*
 * Internal delegate that turns one untyped input object into another object.
 */
namespace LitJson {
	internal delegate object ImporterFunc(object input);
}
