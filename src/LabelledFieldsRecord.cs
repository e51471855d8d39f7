/// <summary>
/// Container class for a set of keyed values.
/// </summary>
public sealed class LabelledFieldsRecord
{
    /// <summary>
    /// Each field is stored under the one-letter key in its attribute; renaming a key changes the
    /// stored format.
    /// </summary>
    [StringKey("D")]
    public System.Int32 FirstValue;

    [StringKey("E")]
    public System.Int32 SecondValue;

    [StringKey("F")]
    public System.Int32 ThirdValue;

    [StringKey("G")]
    public System.Int32 FourthValue;

    [StringKey("H")]
    public System.Int32 FifthValue;

    [StringKey("N")]
    public System.Int32 NValue;

    [StringKey("O")]
    public System.Int32 OValue;
}
