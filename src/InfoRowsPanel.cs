/// <summary>
/// Holds a stack of title/description rows inside a hit-area widget. SetRows destroys the previous
/// rows and creates one row per dictionary pair, in enumeration order. Rows stack downward from y
/// -98, each centred on its own background height, and the hit area height becomes 32 minus the
/// final top. For example, two 50-high rows end at -198 and give a height of 230. Disposal destroys
/// the rows.
/// </summary>
public class InfoRowsPanel : Mineria.Data.DisposableObject
{
	private System.Collections.Generic.List<TeleportCostPanel> _labels;
	private UIWidget _hitArea;

	public InfoRowsPanel(UIWidget hitArea) {
		_hitArea = hitArea;
		_labels = new System.Collections.Generic.List<TeleportCostPanel>();
	}

	public System.Collections.Generic.List<TeleportCostPanel> GetRows() {
		return _labels;
	}

	public UIWidget GetContainer() {
		return _hitArea;
	}

	public void SetRows(System.Collections.Generic.Dictionary<string, string> text) {
		clearUILabelsData();
		foreach (System.Collections.Generic.KeyValuePair<string, string> pair in text) {
			TeleportCostPanel k = new TeleportCostPanel(_hitArea.gameObject);
			k.SetTitle(pair.Key);
			k.SetDescription(pair.Value);
			_labels.Add(k);
		}
		int top = -98;
		for (int i = 0; i < _labels.Count; i++) {
			_labels[i].UIObject.transform.localPosition = new UnityEngine.Vector3(0, top - (_labels[i].GetBackground().height / 2), 0);
			top -= _labels[i].GetBackground().height;
		}
		_hitArea.height = 32 - top;
	}

	protected override void _DisposeInternal()
	{
		clearUILabelsData();
	}

	private void clearUILabelsData() {
		for (int i = 0; i < _labels.Count; i++) {
			ResourceHelper.DestroyObject<TeleportCostPanel>(_labels[i]);
		}
		_labels.Clear();
	}
}
