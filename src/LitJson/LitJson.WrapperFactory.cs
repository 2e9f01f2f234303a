/*
 * Delegate that takes no arguments and returns a new IJsonWrapper instance.
 */
namespace LitJson {
	public delegate IJsonWrapper WrapperFactory();
}
