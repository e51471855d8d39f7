using Mineria.GUI;

/// <summary>
/// Small hint popup that belongs to another dialog and is closed with it.
/// </summary>
public class HintDialog : UIDialog
{
}
