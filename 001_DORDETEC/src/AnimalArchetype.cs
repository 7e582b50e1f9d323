using UnityEngine;

/// <summary>
/// What makes one kind of animal: its upgrade paths (indexed like UnlockAnimal.UpgradeLevels),
/// the achievement hooks added to its run stats, and its achievement ids (empty for none).
/// </summary>
public class AnimalArchetype : MonoBehaviour
{
	public UpgradePath[] UpgradePaths;
	public StatAchievementTrigger.Hook[] AdditionalAchievementHooks;
	public string PlayAsAchievement;
	public string NoFruitAchievement;
	public string JumpOverHiveAchievement;
}
