/// <summary>
/// Web view orientations; the next enum lists transition edges, with None as zero.
/// </summary>
public enum UniWebViewOrientation : int {
    Portrait = 0,
    LandScape = 1,
}

public enum UniWebViewTransitionEdge : int {
    None = 0,
    Top = 1,
    Left = 2,
    Bottom = 3,
    Right = 4,
}
