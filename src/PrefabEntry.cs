/*
 * Serialized prefab description whose fields travel under short StringKey names. Read-only aliases
 * expose the same few fields under other names. PrefabForCurrentVersion returns BasePrefab, or
 * GameVersion's choice among BasePrefab and the two version strings when both are set.
 */
using System;
using Mineria.Data;

public sealed class PrefabEntry : CloneableObject
{
    // Fields
    [StringKey("A")]public string BasePrefab;
    [StringKey("B")]public string Variant;
    [StringKey("C")]public float Scale;
    [StringKey("D")]public string Suffix;
    [StringKey("F")]public int RequiredLevel;
    [StringKey("G")]public int Tier;
    [StringKey("H")]public string AltPrefab;
    [StringKey("I")]public string VersionSuffix;
    [StringKey("J")]public string VersionPrefix;
    [StringKey("K")]public string IconName;
    [StringKey("L")]public float Weight;

    /// <summary>
    /// Name is the version-resolved prefab, not BasePrefab read directly.
    /// </summary>
    [Singleton] public string Name { get { return PrefabForCurrentVersion; } }
    /// <summary>
    /// portraitPrefab and Name_2 both read AltPrefab; aliases of one field always return the same
    /// value.
    /// </summary>
    [Singleton] public string portraitPrefab { get { return AltPrefab; } }
    [Singleton] public string Name_2 { get { return AltPrefab; } }
    /// <summary>
    /// OffsetY returns the Weight field.
    /// </summary>
    [Singleton] public float OffsetY { get { return Weight; } }
    /// <summary>
    /// spriteDirection and DirectionMode both read RequiredLevel.
    /// </summary>
    [Singleton] public int spriteDirection { get { return RequiredLevel; } }
    /// <summary>The sound of selecting or deploying it (B).</summary>
    [Singleton] public string SelectSound { get { return Variant; } }
    [Singleton] public string SoundName { get { return Variant; } }
    [Singleton] public string deploySound { get { return Variant; } }
    /// <summary>How the model follows its direction: -1 as is, 0 or 1 mirrored (F).</summary>
    [Singleton] public int DirectionMode { get { return RequiredLevel; } }

    // Methods
    [Singleton]
    public string PrefabForCurrentVersion
    {
        get
        {
            string h = this.BasePrefab;
            // If either version string is null or empty, BasePrefab is returned unchanged.
            if (!String.IsNullOrEmpty(this.VersionSuffix) && !String.IsNullOrEmpty(this.VersionPrefix))
            {
                h = GameVersion.SelectByVersion(this.BasePrefab, this.VersionPrefix, this.VersionSuffix);
            }
            return h;
        }
    }
}
