/// <summary>
/// Server-defined gift template; each field is bound to a short serialized key.
/// </summary>
public sealed class GiftTemplate
{
	[StringKey("A")] public int Priority;
	[StringKey("B")] public int Quantity;
	[StringKey("D")] public GiftOffer Reward;
	[StringKey("H")] public string Key;
	[StringKey("J")] public Mineria.GUI.LocalizedStringPhrase TitleText;
	[StringKey("K")] public Mineria.GUI.LocalizedStringPhrase DescriptionText;
	/// <summary>The lord level range (A to B) the rule applies to.</summary>
	[Singleton] public int MinLevel { get { return Priority; } }
	[Singleton] public int MaxLevel { get { return Quantity; } }
}
