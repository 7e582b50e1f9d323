// Stands in for the Playtomic game-services client SDK that Gaming.PlaytomicGamingImpl calls. A plain working
// client with no server: scores are kept in a local table for the run, and every callback answers success.
using System;
using System.Collections.Generic;
using System.Linq;

public static class Playtomic
{
	private static string publicKey;
	private static string privateKey;
	private static string apiUrl;
	private static readonly PLeaderboards leaderboards = new PLeaderboards();
	private static readonly PAchievements achievements = new PAchievements();

	public static PLeaderboards Leaderboards { get { return leaderboards; } }
	public static PAchievements Achievements { get { return achievements; } }

	public static void Initialize(string publickey, string privatekey, string apiurl)
	{
		publicKey = publickey;
		privateKey = privatekey;
		apiUrl = apiurl;
	}
}

public class PDictionary : Dictionary<string, object>
{
	protected T Get<T>(string key)
	{
		object value;
		return TryGetValue(key, out value) ? (T)value : default(T);
	}
}

public class PLeaderboardOptions : PDictionary
{
	public string table { get { return Get<string>("table"); } set { this["table"] = value; } }
	public string playerid { get { return Get<string>("playerid"); } set { this["playerid"] = value; } }
	public int perpage { get { return Get<int>("perpage"); } set { this["perpage"] = value; } }
	public bool highest { get { return Get<bool>("highest"); } set { this["highest"] = value; } }
	public bool allowduplicates { get { return Get<bool>("allowduplicates"); } set { this["allowduplicates"] = value; } }
	public string mode { get { return Get<string>("mode"); } set { this["mode"] = value; } }
}

public class PlayerScore : PDictionary
{
	public string playerid { get { return Get<string>("playerid"); } set { this["playerid"] = value; } }
	public string playername { get { return Get<string>("playername"); } set { this["playername"] = value; } }
	public long points { get { return Get<long>("points"); } set { this["points"] = value; } }
	public long rank { get { return Get<long>("rank"); } set { this["rank"] = value; } }
	public string table { get { return Get<string>("table"); } set { this["table"] = value; } }
	public bool allowduplicates { get { return Get<bool>("allowduplicates"); } set { this["allowduplicates"] = value; } }
}

public class PlayerAchievement : PDictionary
{
}

public class PResponse
{
	public bool success;
	public string errormessage;
}

public class PLeaderboards
{
	private readonly List<PlayerScore> scores = new List<PlayerScore>();

	/// <summary>
	/// Answers the table named in the options, best first (highest points unless highest is false), one entry
	/// per player unless allowduplicates, ranked from 1, at most perpage entries when perpage is set.
	/// </summary>
	public void List(Dictionary<string, object> options, Action<List<PlayerScore>, int, PResponse> callback)
	{
		var opts = new PLeaderboardOptions();
		foreach (var pair in options) opts[pair.Key] = pair.Value;
		var table = scores.Where(s => s.table == opts.table);
		table = opts.highest ? table.OrderByDescending(s => s.points) : table.OrderBy(s => s.points);
		if (!opts.allowduplicates) table = table.GroupBy(s => s.playerid).Select(g => g.First());
		var all = table.ToList();
		var page = new List<PlayerScore>();
		// Only the first page is ever built, and mode is never read; the Playtomic service pages
		// and filters the table on its server.
		for (int i = 0; i < all.Count && (opts.perpage <= 0 || i < opts.perpage); i++)
		{
			var entry = new PlayerScore();
			foreach (var pair in all[i]) entry[pair.Key] = pair.Value;
			entry.rank = i + 1;
			page.Add(entry);
		}
		callback(page, all.Count, new PResponse { success = true });
	}

	public void Save(PlayerScore score, Action<PResponse> callback)
	{
		var saved = new PlayerScore();
		foreach (var pair in score) saved[pair.Key] = pair.Value;
		scores.Add(saved);
		callback(new PResponse { success = true });
	}
}

public class PAchievements
{
	public void List(Dictionary<string, object> options, Action<List<PlayerAchievement>, PResponse> callback)
	{
		// Always answers an empty list, whatever the options, where the Playtomic service answers
		// the achievements stored on its server.
		callback(new List<PlayerAchievement>(), new PResponse { success = true });
	}
}
