/// <summary>
/// Helper class that makes it easier to get/write the shape, symbol and color of an emblem.
/// </summary>
public sealed class Emblem
{
    #region Fields

    private byte mCoABackgroundShape, mCoASymbol, mCoAColor;

    #endregion
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="Emblem" /> class.
    /// </summary>
    /// <param name="back">The back.</param>
    /// <param name="symbol">The emblem.</param>
    /// <param name="color">The color.</param>
    public Emblem(byte back, byte symbol, byte color)
    {
        this.mCoABackgroundShape = back;
        this.mCoASymbol = symbol;
        this.mCoAColor = color;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the shape string.
    /// </summary>
    public string Shape
    {
        get
        {
            string shape = SymbolTable.Current.variants[0];
            // An index past the end of the table falls back to entry 0. The table must hold at
            // least one entry.
            if (this.mCoABackgroundShape >= 0 && (this.mCoABackgroundShape < SymbolTable.Current.variants.Length))
                shape = SymbolTable.Current.variants[(int)this.mCoABackgroundShape];
            return shape;
        }
    }

    public byte ShapeIndex { get { return this.mCoABackgroundShape; } set { this.mCoABackgroundShape = value; } }

    public string Symbol
    {
        get
        {
            string symbol = SymbolTable.Current.symbols[0];
            if (this.mCoASymbol >= 0 && (this.mCoASymbol < SymbolTable.Current.symbols.Length))
                symbol = SymbolTable.Current.symbols[this.mCoASymbol];
            return symbol;
        }
    }

    public byte SymbolIndex { get { return this.mCoASymbol; } set { this.mCoASymbol = value; } }

    public UnityEngine.Color32 Color
    {
        get
        {
            ArgbColor c = SymbolTable.Current.layers[0];
            if (this.mCoAColor >= 0 && (this.mCoAColor < SymbolTable.Current.layers.Length))
                c = SymbolTable.Current.layers[(int)this.mCoAColor];
            return new UnityEngine.Color32((byte)c.Red, (byte)c.Green, (byte)c.Blue, (byte)c.Alpha);
        }
    }

    public byte ColorIndex { get { return this.mCoAColor; } set { this.mCoAColor = value; } }

    #endregion

    #region Methods

    /// <summary>
    /// Packs shape, symbol and color into a single value.
    /// </summary>
    public int ToPacked()
    {
        // Shape takes bits 0 to 7, symbol bits 8 to 15 and color bits 16 to 23. For example, shape
        // 3, symbol 5 and color 2 give 3 + 1280 + 131072 = 132355. Bits 24 to 31 are always zero.
        return this.mCoABackgroundShape + (this.mCoASymbol << 8) + (this.mCoAColor << 16);
    }

    /// <summary>
    /// Creates an emblem from a packed value.
    /// </summary>
    public static Emblem FromPacked(int packed)
    {
        // This is the inverse of ToPacked. Any bits above 23 in the input are ignored.
        return new Emblem((byte)(packed & 0xFF), (byte)((packed & 0xFF00) >> 8), (byte)((packed & 0xFF0000) >> 16));
    }

    #endregion
}
