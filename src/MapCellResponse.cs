/*
 * Server reply describing one map cell: the cell and its level, building, army and resource data,
 * bounding rectangles, tooltip, label and report IDs. Each field is stored under a single-letter
 * key.
 */
using Mineria;
using Mineria.GUI;
using Mineria.Data;
using Mineria.Network;
using SH.Model;
public sealed class MapCellResponse : BaseResponse
{
    [StringKey("A")]
    public MapCell Cell;
    [StringKey("B")]
    public int Level;
    [StringKey("C")]
    public ContinentMap2 Building;
    [StringKey("D")]
    public MapCellInfo Army;
    [StringKey("E")]
    public ContinentDetails Resources;
    [StringKey("F")]
    public Rectangle[] Bounds;
    [StringKey("G")]
    public string Tooltip;
    [StringKey("H")]
    public LocalizedStringPhrase Label;
    [StringKey("I")]
    public string[] ReportIDs;
}
