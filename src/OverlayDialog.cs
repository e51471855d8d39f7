using Mineria.GUI;

/// <summary>
/// Secondary dialog shown over another one and closed with it.
/// </summary>
public class OverlayDialog : UIDialog
{
}
