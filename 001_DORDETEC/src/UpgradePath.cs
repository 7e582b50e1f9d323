using UnityEngine;

/// <summary>
/// Raises one AnimalFeatures field, named by Feature, by AmountPerLevel for each level; int
/// fields are rounded.
/// </summary>
public class UpgradePath : MonoBehaviour
{
	public string Identifier;
	public string DisplayName;
	public string Description;
	public Texture2D Icon;
	public int MaxLevel;

	public string Feature;
	public float AmountPerLevel;

	public void Apply(AnimalFeatures features, int level)
	{
		var field = typeof(AnimalFeatures).GetField(Feature);
		if (field.FieldType == typeof(int))
		{
			field.SetValue(features, (int)field.GetValue(features) + Mathf.RoundToInt(AmountPerLevel * level));
		}
		else
		{
			field.SetValue(features, (float)field.GetValue(features) + AmountPerLevel * level);
		}
	}
}
