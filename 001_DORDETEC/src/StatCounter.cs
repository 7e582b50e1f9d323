/*
 * Holds named integer stats with case-insensitive lookup, change events and PlayerPrefs
 * persistence. Awake indexes the stats, OnEnable loads them and OnDisable saves them. Changes made
 * through the counter schedule a save that Update runs once its timer runs out. Pausing or
 * quitting the app saves at once if a save is pending.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StatCounter : MonoBehaviour {
	public Stat[] Stats;

	public bool SerializationEnabled;
	public string SerializationKey;
	public float SerializationDelay;
	/// <summary>
	/// Because lookup ignores case, two stats whose identifiers differ only by case make Awake's
	/// Add throw.
	/// </summary>
	private readonly Dictionary<string, Stat> statsByName = new Dictionary<string, Stat>(StringComparer.OrdinalIgnoreCase);
	private float saveTimer;
	private bool isSavePending;

	public delegate void StatChangedDelegate(Stat stat, int lastValue, int currentValue);

	#region Internal Classes

	[Serializable]
	public class Stat {
		public string Identifier;
		public int Value;

		public Stat(string identifier) {
			this.Identifier = identifier;
		}
		public event StatChangedDelegate Changed;

		/// <summary>
		/// Setting the current value again does nothing and fires no event; handlers receive the
		/// old and the new value.
		/// </summary>
		public void Change(int value) {
			if( Value == value ) { return; }

			var old = Value;
			Value = value;
			if( Changed != null ) {
				Changed( this, old, value );
			}
		}

		public void Increment(int amount = 1) {
			Change( Value + amount );
		}

		internal void Load(string serializationKey) {
			Value = PlayerPrefs.GetInt( GetKey(serializationKey) );
		}

		internal void Save(string serializationKey, bool flush) {
			PlayerPrefs.SetInt( GetKey(serializationKey), Value );
			if( flush ) { PlayerPrefs.Save(); }
		}

		/// <summary>
		/// A counter key "Totals" and identifier "Jumps" give the PlayerPrefs key "Totals.Jumps".
		/// </summary>
		internal string GetKey(string serializationKey) {
			return serializationKey + "." + Identifier;
		}

		internal void Reset() {
			Value = 0;
		}
	}

	#endregion

	#region MonoBehaviour Implementation

	protected void Awake() {
		for( int i = 0; i < Stats.Length; i++ ) {
			var s = Stats[i];
			statsByName.Add( s.Identifier, s );
		}
	}

	protected void OnEnable() {
		Load();
	}

	protected void OnDisable() {
		Save();
	}

	#endregion

	#region Serialization

	private void Load() {
		if( SerializationEnabled ) {
			for( int i = 0; i < Stats.Length; i++ ) {
				var s = Stats[i];
				s.Load( SerializationKey );
			}
		}
	}

	/// <summary>
	/// Each call restarts the timer, so a burst of changes saves once: with a delay of 2, changes
	/// at t=0 and t=1.5 save at about t=3.5.
	/// </summary>
	public void DelayedSave() {
		saveTimer = SerializationDelay;
		isSavePending = true;
	}

	/// <summary>
	/// The pending flag is cleared even when serialization is off; stats are written unflushed,
	/// then flushed once together.
	/// </summary>
	public void Save() {
		saveTimer = 0f;
		isSavePending = false;
		if( SerializationEnabled ) {
			for( int i = 0; i < Stats.Length; i++ ) {
				var s = Stats[i];
				s.Save(SerializationKey, false);
			}
			PlayerPrefs.Save();
		}
	}

	#endregion

	#region Public Interface

	/// <summary>
	/// Unknown identifiers throw instead of returning null.
	/// </summary>
	private Stat Get(string identifier) {
		if( !statsByName.ContainsKey( identifier ) ) {
			throw new ArgumentOutOfRangeException("identifier", "No stat with name " + identifier + " in stat counter " + name);
		}
		return statsByName[identifier];
	}

	public int GetValue(string identifier) {
		return Get(identifier).Value;
	}

	public void Change(string identifier, int value) {
		var s = Get(identifier);
		if( s.Value != value ) {
			s.Change(value);
			if( SerializationEnabled ) {
				DelayedSave();
			}
		}
	}

	/// <summary>
	/// Only raises a stat; equal or lower values change nothing and schedule no save.
	/// </summary>
	public void ChangeMax(string identifier, int value) {
		var s = Get(identifier);
		if( s.Value < value ) {
			s.Change(value);
			if( SerializationEnabled ) {
				DelayedSave();
			}
		}
	}

	public void Increment(string identifier, int amount = 1) {
		Get(identifier).Increment(amount);
		if( SerializationEnabled ) {
			DelayedSave();
		}
	}

	/// <summary>
	/// Adds each matching stat of the other counter to this one, for example Jumps 5 plus 3 gives
	/// 8; identifiers this counter lacks are skipped.
	/// </summary>
	public void IncrementFromCounter(StatCounter other) {
		for( int i = 0; i < other.Stats.Length; i++ ) {
			var s = other.Stats[i];
			Stat stat = null;
			if( statsByName.TryGetValue(s.Identifier, out stat ) ) {
				stat.Increment( s.Value );
			}
		}
		if( SerializationEnabled ) {
			DelayedSave();
		}
	}

	public void BestFromCounter(StatCounter other) {
		for( int i = 0; i < other.Stats.Length; i++ ) {
			var s = other.Stats[i];
			Stat stat = null;
			if( statsByName.TryGetValue(s.Identifier, out stat ) && s.Value > stat.Value ) {
				stat.Change( s.Value );
			}
		}
		if( SerializationEnabled ) {
			DelayedSave();
		}
	}

	/// <summary>
	/// Writes zero directly, so no Changed events fire and no save is scheduled.
	/// </summary>
	public void Reset() {
		for( int i = 0; i < Stats.Length; i++ ) {
			Stats[i].Reset();
		}
	}

	#endregion

	#region MonoBehaviour Implementation

	protected void Update() {
		if( isSavePending ) {
			saveTimer -= Time.deltaTime;
			if( saveTimer <= 0f ) { Save(); }
		}
	}

	protected void OnApplicationPause() {
		if( isSavePending ) { Save(); }
	}

	protected void OnApplicationQuit() {
		if( isSavePending ) { Save(); }
	}

	#endregion

	/// <summary>
	/// The returned action unsubscribes the callback, so callers keep it to detach later.
	/// </summary>
	public Action OnChange(string identifier, StatChangedDelegate callback) {
		var stat = Get( identifier );
		stat.Changed += callback;
		return () => stat.Changed -= callback;
	}
}
