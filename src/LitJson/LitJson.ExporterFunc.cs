/*
 * Internal delegate that writes an untyped object through a given JsonWriter.
 */
namespace LitJson {
	internal delegate void ExporterFunc(object obj, JsonWriter writer);
}
