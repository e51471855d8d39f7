/// <summary>
/// Plain data holder with text fields, three localized phrases, creation and expiry times, a
/// duration stored as a long, a priority and a level, each tagged with a one-letter StringKey.
/// </summary>
public sealed class ChatMessageData
{
	[StringKey("A")]
	public string Title;

	[StringKey("B")]
	public string Subtitle;

	[StringKey("C")]
	public Mineria.GUI.LocalizedStringPhrase HeadlinePhrase;

	[StringKey("D")]
	public Mineria.GUI.LocalizedStringPhrase BodyPhrase;

	[StringKey("E")]
	public Mineria.GUI.LocalizedStringPhrase FooterPhrase;

	[StringKey("F")]
	public string Code;

	[StringKey("G")]
	public string Description;

	[StringKey("H")]
	public System.DateTime CreatedAt;

	[StringKey("I")]
	public long DurationTicks;

	[StringKey("J")]
	public int Priority;

	[StringKey("K")]
	public int Level;

	[StringKey("M")]
	public System.DateTime ExpiresAt;

	[StringKey("N")]
	public string Reference;
}
