/*
 * Routes text messages of the form "handle:payload" to callbacks registered under a handle. The
 * static Register, RegisterNext and Unregister calls go through the singleton Instance, which
 * stores each callback in a dictionary keyed by handle. OnNativeMessage splits a message at its
 * first colon, looks up the handle, and passes the rest on as the payload. A callback registered
 * as not repeatable is removed when its first message arrives.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SimpleJson;

namespace DORDETEC {
[AddComponentMenu("")]
public class Dispatch : Singleton<Dispatch> {
	private class CallbackInfo {
		public bool IsRepeatable;
		public NativeMessageCallback Callback;
	}
	
	public class CallbackReference {
		internal string handle;
		internal CallbackReference (string handle) { this.handle = handle; }
		public string Handle { get { return this.handle; } }
	}
	
	public delegate void NativeMessageCallback(string payload);

	public const char Split = ':';
	/// <summary>
	/// "{0}" takes the shared counter, so generated handles hold no ':' and pass the handle check.
	/// </summary>
	public const string NextFormat = "DORDETEC.Callback.{0}";
	
	private Dictionary<string,CallbackInfo> callbacks = new Dictionary<string, CallbackInfo>();

	/// <summary>
	/// The counter is shared by every registration, so handles run "DORDETEC.Callback.1", ".2", and
	/// so on.
	/// </summary>
	private static int nextIndex = 1;
	
	private CallbackReference RegisterNextInternal(bool isRepeatable, NativeMessageCallback callback) { return this.RegisterInternal(String.Format(NextFormat, nextIndex++), isRepeatable, callback); }
	private CallbackReference RegisterInternal (string handle, bool isRepeatable, NativeMessageCallback callback) {
		if (handle == null) throw new ArgumentNullException("handle");
		// OnNativeMessage looks up only the text before the first colon, so a handle that contains
		// ':' could never be matched.
		if (handle.Contains(":")) throw new ArgumentException("Cannot contain ':'", "handle");
		if (callback == null) throw new ArgumentNullException("callback");
		// Dictionary.Add throws on a duplicate key, so registering a handle that is already in use
		// fails.
		this.callbacks.Add(handle, new CallbackInfo() {
     		IsRepeatable = isRepeatable,
			Callback = callback
		});
		return new CallbackReference(handle);
	}
	
	private void UnregisterInternal (CallbackReference reference) {
		if (reference == null) throw new ArgumentNullException("reference");
		
		// Dictionary.Remove returns false for an absent key. Unregistering a one-shot callback
		// that has already fired therefore does nothing.
		this.callbacks.Remove(reference.handle);
	}
	
	protected void OnNativeMessage (string message) {
		// A count of 2 splits only at the first colon, so payloads may hold colons:
		// "DORDETEC.Callback.3:a:b" gives handle "DORDETEC.Callback.3" and payload "a:b". A
		// message with no colon yields one part and throws.
		var split = message.Split(new char[]{Split}, 2);
		if (split.Length != 2) throw new InvalidOperationException("Malformed native message");
		
		var name = split[0];
		var payload = split[1];

		CallbackInfo callback = null;

		if (!this.callbacks.TryGetValue(name, out callback)) throw new InvalidOperationException("No callback found for destination handle '" + name + "'");
		// The entry is removed before the callback runs. It is gone even if the callback throws,
		// and the callback may register the same handle again without a duplicate-key error.
		if (!callback.IsRepeatable) {
			this.callbacks.Remove(name);
		}
		
		try {
			if (callback.Callback != null)
				callback.Callback(payload);
		} catch (Exception) {
			throw;
		}
	}
	
	#region Dispatch
	public static CallbackReference RegisterNext (bool isRepeatable = false, NativeMessageCallback callback = null) { return Instance.RegisterNextInternal(isRepeatable, callback); }
	public static CallbackReference Register (string handle = null, bool isRepeatable = false, NativeMessageCallback callback = null) { return Instance.RegisterInternal(handle, isRepeatable, callback); }
	public static void Unregister (CallbackReference reference) { Instance.UnregisterInternal(reference); }
	#endregion
}
}
