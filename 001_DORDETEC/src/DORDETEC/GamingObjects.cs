/*
 * Plain data holders for players, achievements and leaderboards. Their fields are internal and
 * exposed through read-only properties, and OnUpdated raises the Updated event. LeaderboardVariant
 * packs a time scope and a player scope into an index from 0 to 5, which addresses the six-slot
 * standings array of Leaderboard. GamingConfig is a component holding serialized ID mappings for
 * achievements and leaderboards.
 */
using System;
using UnityEngine;

namespace DORDETEC {
public class Player {
	internal string playerId = string.Empty;
	internal string displayName = string.Empty;
	internal string title = string.Empty;

	public event Action Updated;

	public string PlayerId { get { return this.playerId; } }
	public string DisplayName { get { return this.displayName; } }
	public string Title { get { return this.title; } }

	internal void OnUpdated () {
		if (this.Updated != null)
			this.Updated();
	}
}

public class LocalPlayer : Player {
}

public class Achievement {
	internal AchievementTypes achievementType;
	internal string platformId = string.Empty;
	internal string achievementId = string.Empty;
	internal string name = string.Empty;
	internal string description = string.Empty;
	internal AchievementStates state;
	internal int currentValue;
	internal int targetValue = 1;

	public event Action Updated;
	
	public string AchievementId { get { return this.achievementId; } }
	public AchievementTypes AchievementType { get { return this.achievementType; } }
	public string Name { get { return this.name; } }
	public string Description { get { return this.description; } }
	public AchievementStates State { get { return this.state; } }
	public int CurrentValue { get { return this.currentValue; } }
	public int TargetValue { get { return this.targetValue; } }
	
	internal void OnUpdated () {
		if (this.Updated != null)
			this.Updated();
	}
}

public struct LeaderboardVariant {
	public const int CombinationCount = 6;

	public LeaderboardTimeScopes TimeScope;
	public LeaderboardPlayerScopes PlayerScope;
	
	public LeaderboardVariant (LeaderboardTimeScopes timeScope, LeaderboardPlayerScopes playerScope) {
		this.TimeScope = timeScope;
		this.PlayerScope = playerScope;
	}

	public int Index {
		// Time scope is the low digit and player scope the high digit in base 3. Time scope 2 with
		// player scope 1 gives 2 + 3 = 5. With time values 0–2 and player values 0–1 this covers
		// the slots 0–5 one to one, and the modulo folds larger values back into six.
		get { return ((int)this.TimeScope + ((int)this.PlayerScope*3))%CombinationCount; }
	}

	public static LeaderboardVariant GetCombination (int index) {
		// Reverses Index: 5 gives time scope 5 % 3 = 2 and player scope 5 / 3 = 1. The first
		// modulo wraps, so 7 gives the same result as 1.
		index = index % CombinationCount;
		return new LeaderboardVariant() {
			TimeScope = (LeaderboardTimeScopes)(index % 3),
			PlayerScope = (LeaderboardPlayerScopes)(index / 3)
		};
	}
}

public struct LeaderboardStanding {
	internal long rank;
	internal long score;

	public long Rank { get { return this.rank; } }
	public long Score { get { return this.score; } }
}

public class Leaderboard {
	/// <summary>
	/// Updated is static, so subscribers hear from every Leaderboard, and the event carries nothing
	/// to say which one changed.
	/// </summary>
	public static event Action Updated;

	internal LeaderboardOrders order;
	internal string platformId = string.Empty;
	internal string leaderboardId = string.Empty;
	internal string name = string.Empty;
	/// <summary>
	/// Holds one slot per LeaderboardVariant, addressed by its Index.
	/// </summary>
	internal LeaderboardStanding[] standings = new LeaderboardStanding[LeaderboardVariant.CombinationCount];

	public string LeaderboardId { get { return this.leaderboardId; } }
	public string Name { get { return name; } }
	public LeaderboardOrders Order { get { return order; } }

	/// <summary>
	/// Unfilled slots hold the default struct with rank 0, so they count as having no standing.
	/// </summary>
	public bool HasStanding (LeaderboardVariant variant) { return this.GetStanding(variant).Rank > 0; }
	public LeaderboardStanding GetStanding (LeaderboardVariant variant) { return this.standings[variant.Index]; }
	public LeaderboardStanding GetStanding (LeaderboardTimeScopes timeScope, LeaderboardPlayerScopes playerScope) { return this.GetStanding(new LeaderboardVariant(timeScope, playerScope)); }
	
	internal void OnUpdated () {
		if (Leaderboard.Updated != null)
			Leaderboard.Updated();
	}
}

[AddComponentMenu("")]
public class GamingConfig : MonoBehaviour {
	/// <summary>
	/// Inside GamingConfig these nested types hide the outer Achievement and Leaderboard classes.
	/// Each entry maps one ID to the platform ID fields listed.
	/// </summary>
	[Serializable] public class Achievement {
		public string AchievementId;
		public int TargetValue;
		public string IOSGameCenterId;
		public string GooglePlayId;
	}

	[Serializable] public class Leaderboard {
		public string LeaderboardId;
		public string IOSGameCenterId;
		public string GooglePlayId;
	}
	
	public Achievement[] Achievements;
	public Leaderboard[] Leaderboards;
}
}
