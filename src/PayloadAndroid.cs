/*
 * Serializable struct that pairs a JSON string with a signature string.
 */
using System;

[Serializable]
public struct PayloadAndroid {
	public string Json;
	public string Signature;
}
