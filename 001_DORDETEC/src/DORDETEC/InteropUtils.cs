/*
 * Links Dispatch callbacks to Android Java calls, decoding JSON with SimpleJson. The
 * Create*Callback and CallbackHandleFromJson helpers register a Dispatch callback that decodes its
 * payload, then return the handle to hand to Java. The Query helpers register a one-shot callback
 * in the same way and append its handle to a Java call. Call and CallNative invoke Java and return
 * its result at once.
 */
using UnityEngine;
using SimpleJson;
using System;

namespace DORDETEC {
public static class InteropUtils {
	public class Response<CodeTy, BodyTy> {
		public CodeTy code;
		public BodyTy body;
	}

	/// <summary>
	/// Converts first to the enum's underlying type, because unboxing a boxed number of another
	/// integer type straight to the enum would throw InvalidCastException.
	/// </summary>
	public static EnumTy ToEnum<EnumTy> (this object obj) { return (EnumTy)Convert.ChangeType(obj, Enum.GetUnderlyingType(typeof(EnumTy))); }

	public static string ToJson (object obj) { return SimpleJson.SimpleJson.SerializeObject(obj); }
	public static Ty FromJson<Ty> (string str) {
		// Because C# returns a boxed int from SimpleJSON and we don't need fancy enum types.
		if (NetFXShim.IsEnum(typeof(Ty)))
			return (Ty)(object)int.Parse(str);

		// Any non-enum type goes through SimpleJson's generic deserializer.
		return SimpleJson.SimpleJson.DeserializeObject<Ty>(str);
	}

	public static string CallbackHandleFromJson<ResponseTy> (Action<ResponseTy> callback, bool repeat = false)
	{
		var refr = Dispatch.RegisterNext(repeat,
			str => { if (callback != null) callback(FromJson<ResponseTy>(str)); }
		);
		return refr.Handle;
	}

	public static string CreateObjectCallback<ObjectTy> (Action<ObjectTy> callback, bool repeat = false) {
		var refr = Dispatch.RegisterNext(repeat,
			str => { if (callback != null) callback(FromJson<ObjectTy>(str)); }
		);
		return refr.Handle;
	}

	public static string CreateCodeCallback<CodeTy> (Action<CodeTy> callback, bool repeat = false) {
		// An enum code takes FromJson's integer path, so the payload must be a bare number such as
		// "2".
		return CreateObjectCallback(callback, repeat);
	}

	public static string CreateResponseCallback<CodeTy, BodyTy> (Action<CodeTy,BodyTy> callback, bool repeat = false) {
		var refr = Dispatch.RegisterNext(repeat,
			str => {
				// The payload must be a JSON object with a "code" member and an optional "body",
				// e.g. {"code":0,"body":{"x":1}}.
				var obj = (JsonObject)SimpleJson.SimpleJson.DeserializeObject(str);
				var code = ToEnum<CodeTy>(obj["code"]);
				var rawbody = obj.ContainsKey("body") ? obj["body"] : null;
				BodyTy body;
				// An absent or null body gives default(BodyTy). JsonArray and JsonObject bodies
				// pass through unchanged, and any other type is mapped by SimpleJson's POCO
				// strategy.
				if (rawbody == null) {
					body = default(BodyTy);
				} else if (typeof(BodyTy) == typeof(JsonArray) || typeof(BodyTy) == typeof(JsonObject)) {
					body = (BodyTy)rawbody;
				} else {
					body = (BodyTy)SimpleJson.SimpleJson.PocoJsonSerializerStrategy.DeserializeObject(rawbody, typeof(BodyTy));
				}
				if (callback != null) callback(code, body);
			}
		);
		return refr.Handle;
	}

	public static void Call (AndroidJavaObject javaInstance, string method, params object[] args) {
		javaInstance.Call(method, args);
	}

	public static ResponseTy Call<ResponseTy> (AndroidJavaObject javaInstance, string method, params object[] args) {
		// The Java method must return a JSON string.
		var retn = javaInstance.Call<string>(method, args);
		return FromJson<ResponseTy>(retn);
	}

	public static ResponseTy CallNative<ResponseTy> (AndroidJavaObject javaInstance, string method, params object[] args) {
		// The result comes back through Unity's Java marshalling, with no JSON step.
		return javaInstance.Call<ResponseTy>(method, args);
	}

	public static void Query (AndroidJavaObject javaInstance, string method, Action callback, params object[] args) {
		var refr = Dispatch.RegisterNext(
			false,
			str => { if (callback != null) callback(); }
		);

		// The Java method gets the caller's arguments followed by the handle: ("a", 5) becomes
		// ("a", 5, "DORDETEC.Callback.7"). Its reply must be sent to that handle to reach the
		// callback.
		var oargs = new object[args.Length + 1];
		Array.Copy(args, oargs, args.Length);
		oargs[oargs.Length - 1] = refr.Handle;

		javaInstance.Call(method, oargs);
	}

	public static void Query<ResponseTy> (AndroidJavaObject javaInstance, string method, Action<ResponseTy> callback, params object[] args) {
		var refr = Dispatch.RegisterNext(
			false,
			str => { if (callback != null) callback(FromJson<ResponseTy>(str)); }
		);

		var oargs = new object[args.Length + 1];
		Array.Copy(args, oargs, args.Length);
		oargs[oargs.Length - 1] = refr.Handle;

		javaInstance.Call(method, oargs);
	}

	public static void QueryString (AndroidJavaObject javaInstance, string method, Action<string> callback, params object[] args) {
		var refr = Dispatch.RegisterNext(
			false,
			str => { if (callback != null) callback(str); }
		);

		var oargs = new object[args.Length + 1];
		Array.Copy(args, oargs, args.Length);
		oargs[oargs.Length - 1] = refr.Handle;

		javaInstance.Call(method, oargs);
	}
}
}
