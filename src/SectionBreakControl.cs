/// <summary>
/// A grid control that may take a whole row of a ControlGridDialog.
/// </summary>
public interface SectionBreakControl
{
	bool AdditionalWidth();
}
