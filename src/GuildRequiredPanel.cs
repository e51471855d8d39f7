/// <summary>
/// Declares no members of its own, so all behaviour comes from UIControl.
/// </summary>
public sealed class GuildRequiredPanel : Mineria.GUI.UIControl
{
}
