using Mineria;
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

/// <summary>
/// Represents the state of a quest.
/// </summary>
public sealed class QuestStateMessage
{
    #region Fields

    /// <summary>
    /// Single-letter keys are the serialized field names. Renaming a key breaks existing data.
    /// </summary>
    [StringKey("A")]
    public int Id;

    [StringKey("B")]
    public long Timestamp;

    /// <summary>
    /// The amount a milestone needs (Timestamp).
    /// </summary>
    [Singleton]
    public long Threshold { get { return Timestamp; } }

    [StringKey("D")]
    public GiftOffer Category;

    [StringKey("H")]
    public string Name;

    [StringKey("J")]
    public LocalizedStringPhrase TitlePhrase;

    [StringKey("K")]
    public LocalizedStringPhrase DescriptionPhrase;

    #endregion
}
