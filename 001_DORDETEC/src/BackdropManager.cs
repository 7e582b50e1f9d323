/*
 * Tints every material used by the backdrop prefabs with one colour taken from a theme. Clear and
 * SetTheme both go through SetColor, which gathers the materials on first use and does nothing
 * when the colour has not changed.
 */
using UnityEngine;
using System.Linq;

public class BackdropManager : SpawnHorizontal
{
    public BackdropConfig Config;
    [System.Serializable]
    public class BackdropConfig
    {
        public Color Diffuse = Color.white;
    }

    /// <summary>
    /// Last colour applied; starting at clear means the first SetColor with any other colour goes
    /// through.
    /// </summary>
    Color curColor = Color.clear;
    public Color CurrentColor;

    [System.NonSerialized]
    Material[] allMaterials;
    public override void Clear()
    {
        base.Clear ();

        if (Config != null)
        {
            SetColor(Config.Diffuse);
        }
    }
    public void SetColor(Color color)
    {
        if (curColor == color) return;

        if (allMaterials==null || allMaterials.Length == 0)
        {
            // figure out the materials
            allMaterials = Prefabs.SelectMany(p=>p.Object.GetComponentsInChildren<Renderer>(true).SelectMany(r=>r.sharedMaterials)).Distinct().ToArray();
        }

        curColor = color;
        if (allMaterials != null)
        {
            for (var i = 0; i < allMaterials.Length; i++)
            {
                allMaterials[i].SetColor("_Color", color);
            }
        }
    }

    public void SetTheme(BackdropConfig backdropConfig)
    {
        Config = backdropConfig;
        SetColor(Config.Diffuse);
    }
}
