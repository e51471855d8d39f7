/// <summary>
/// Declares a single parameterless Refresh call for objects that can be refreshed.
/// </summary>
public interface IRefreshable2 {
    void Refresh();
}
