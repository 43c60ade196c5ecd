// Stand-in for the game's saved meta progress: MetaManager (the cosmetic tax tokens kept between
// runs, and their save) and CosmeticTokenUI (the token counts shown to the player).
using System.Collections.Generic;
using UnityEngine;

public class MetaManager : MonoBehaviour
{
    public static MetaManager instance;

    /// <summary>
    /// One entry per token: its SemiFunc.Rarity as an int.
    /// </summary>
    public List<int> cosmeticTokens = new List<int>();

    /// <summary>
    /// How many times Save has run.
    /// </summary>
    public int saveCount;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Saves the tokens; the stand-in writes no file and only counts the saves.
    /// </summary>
    public void Save()
    {
        saveCount++;
    }
}

public class CosmeticTokenUI : MonoBehaviour
{
    public static CosmeticTokenUI instance;

    /// <summary>
    /// The shown number of tokens of each rarity, indexed by SemiFunc.Rarity.
    /// </summary>
    public int[] shownCounts = new int[4];

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Counts the meta manager's tokens by rarity into shownCounts; values outside the rarities
    /// are not shown.
    /// </summary>
    public void Setup()
    {
        int[] counts = new int[4];
        MetaManager meta = MetaManager.instance;
        if (meta && meta.cosmeticTokens != null)
        {
            foreach (int token in meta.cosmeticTokens)
            {
                if (token >= 0 && token < counts.Length)
                {
                    counts[token]++;
                }
            }
        }
        shownCounts = counts;
    }
}
