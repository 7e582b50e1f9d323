/*
 * Builds the chain of islands ahead of the player. Each frame it adds islands until its X cursor
 * passes the load frontier's x plus LoadDistance. Islands come from the current tutorial while one
 * remains, and after that from a Sequence drawn from the current SequenceTable. AddIsland moves
 * the X/Y cursor to the new island's right edge and end height, and links the previous island's
 * path to it. BeginRound must run first because it sets the frontier; EndRound clears the frontier
 * and resets the cursor and the island link.
 */
using UnityEngine;

public class Composer : MonoBehaviour
{
	public IslandCollection Islands;

	public BaseTutorial CurrentTutorial { get { return (CurrentTutorialIndex >= 0 && CurrentTutorialIndex < Tutorials.Length) ? Tutorials[CurrentTutorialIndex] : null; } }
	private Animal animal;
	public Obstacle CampfirePrefab;
	public Chef ChefPrefab;
	public Fruit[] FruitPrefabs;
	public BiomeConfig[] Biomes;

	public int X { get; set; }
	public int Y { get; set; }
	public ThemeManager ThemeManager;

	public Transform LoadFrontier;
	public float LoadDistance;

	public BaseTutorial[] Tutorials;
	public int CurrentTutorialIndex;

	public int StartX;
	public int StartY;

	public bool HasSpawnedChef;

	public float FruitBridgeChance;

	protected void Awake()
	{
		X = StartX;
		Y = StartY;
	}
	public void BeginRound(Animal animal, bool tutorial)
	{
		this.animal = animal;
		LoadFrontier = animal.transform;
		// In a round without a tutorial the index starts at Tutorials.Length, so CurrentTutorial
		// is null and generation goes straight to sequences.
		CurrentTutorialIndex = tutorial ? 0 : Tutorials.Length;
		if (CurrentTutorial != null)
		{
			CurrentTutorial.Activate(this, animal);
		}
		HasSpawnedChef = false;
		CurrentSequenceTableIndex = 0;
	}
	public void EndRound()
	{
		animal = null;
		LoadFrontier = null;
		lastIsland = null;
		X = StartX;
		Y = StartY;
		if (CurrentTutorial != null)
		{
			CurrentTutorial.Deactivate();
		}
		if (CurrentSequence != null)
		{
			CurrentSequence.Deactivate();
			CurrentSequence = null;
		}
	}
	protected void Update()
	{
		if (LoadFrontier != null)
		{
			InstantiateUntil(LoadFrontier.position.x + LoadDistance);
		}
	}

	public void InstantiateUntil(float xLimit)
	{
		int iterations = 0;
		// The 100-island cap bounds the work in one frame, so the loop stops even when generated
		// islands fail to move X past the limit.
		while (X < xLimit && iterations++ < 100)
		{
			InstantiateNext();
		}
	}

	private void InstantiateNext()
	{
		// Skips every finished tutorial in turn and activates the next one; once the index passes
		// the end, CurrentTutorial turns null and the sequence branch takes over.
		while (CurrentTutorial != null && CurrentTutorial.IsDone)
		{
			CurrentTutorial.Deactivate();
			CurrentTutorialIndex++;
			if (CurrentTutorial != null)
			{
				CurrentTutorial.Activate(this, animal);
			}
		}


		if (CurrentTutorial != null)
		{
			if (ThemeManager == null)
				ThemeManager = FindObjectOfType<ThemeManager>();

			IslandBuilder.Result newIsland = CurrentTutorial.Generate(X, Y);
			ThemeIsland(newIsland);
			AddIsland(newIsland);
		}
		else
		{
			// This loops because a newly drawn sequence may already report done, in which case
			// another one is drawn at once.
			while (CurrentSequence == null || (CurrentSequence != null && CurrentSequence.IsDone()))
			{
				if (CurrentSequence != null)
				{
					CurrentSequence.Deactivate();
					CurrentSequenceTableIndex++;

					// With 3 tables and a loop index of 1, the tables run in the order 0, 1, 2, 1,
					// 2, 1, and so on.
					if (CurrentSequenceTableIndex >= SequenceTables.Length)
					{
						CurrentSequenceTableIndex = SequenceTableLoopIndex;
					}
				}

				SequenceTable currentTable = SequenceTables[CurrentSequenceTableIndex];
				CurrentSequence = currentTable.GetRandomSequence();
				CurrentSequence.Activate();
			}
			IslandBuilder.Result newIsland = CurrentSequence.Generate(Y, new Vector2(X, 0));
			ThemeIsland(newIsland);
			AddIsland(newIsland);
		}
	}

	private void ThemeIsland(IslandBuilder.Result res)
	{
		if (Biomes != null && Biomes.Length > 0)
		{
			res.Island.Biome = Biomes.SelectRandom();
			res.Island.NotifyChanged(Island.ChangedFlags.Biome);
		}
	}
	private Island lastIsland;
	private void AddIsland(IslandBuilder.Result res)
	{
		Island islandObject = res.Island;
		islandObject.transform.parent = Islands.transform;
		Islands.Add(islandObject);

		// The rounded right edge becomes the start X of the next island, and EndY becomes its
		// starting height.
		X = Mathf.RoundToInt(islandObject.RightX);
		Y = res.EndY;

		if (lastIsland != null)
		{
			// This assumes every island has at least one pathing node, because the previous
			// island's last node jumps to the new island's first node.
			PathingNode lastNode = lastIsland.Pathing[lastIsland.Pathing.Length - 1];
			lastNode.Transition = PathingNode.Transitions.Jump;
			lastNode.Next = islandObject.Pathing[0];
		}

		lastIsland = islandObject;
	}

	public SequenceTable[] SequenceTables;
	public int CurrentSequenceTableIndex;
	public int SequenceTableLoopIndex;
	public Sequence CurrentSequence;
}
