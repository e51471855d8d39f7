/*
 * Lets the player build an emblem from a shape, a colour and a symbol. _InitializeDialog, reached
 * through Open, fills three horizontal scroll strips from SymbolTable.Current. It wires each
 * slot's click to change one part of the working selection. Every change goes through
 * UpdateSelection, which slides the three marker objects to the chosen slot and redraws the
 * preview. The confirm button copies selection into result and closes the dialog, and callers read
 * the outcome with GetResult.
 */
using Mineria.GUI;
using SH;
using UnityEngine;

public sealed class EmblemSelectDialog : UIDialog
{
	private GameObject shapeList;

	private GameObject colorList;

	private GameObject symbolList;

	/// <summary>
	/// Handed back by GetResult; only OnConfirm overwrites it, so closing by tapping the blocked
	/// background leaves the opening value.
	/// </summary>
	private Emblem result;

	/// <summary>
	/// Working copy changed by slot clicks and shown in the preview.
	/// </summary>
	private Emblem selection;

	private EmblemView preview;

	public Emblem GetResult()
	{
		return result;
	}

	protected void _InitializeDialog(int dialogIndex)
	{
		_backgroundMode = UIDialog.BackgroundMode.BlockedAndTapToDismiss;
		shapeList = DialogObject.GetChild("ShapePanel", "ShapeList");
		colorList = DialogObject.GetChild("ColorPanel", "ColorList");
		symbolList = DialogObject.GetChild("SymbolPanel", "SymbolList");
		preview = new EmblemView(DialogObject.GetChild("ReplacePanel"));
		UIScrollView child = DialogObject.GetChild<UIScrollView>("ShapePanel", "Scroll View");
		// Slots sit 200 units apart along x, so slot b is at x = 200 * b, the same spacing
		// UpdateSelection uses to place the markers.
		for (byte b = 0; b < SymbolTable.Current.variants.Length; b++)
		{
			// A for loop's variable is shared by all iterations, so each click handler captures
			// its own copy; without it every handler would see the final count.
			byte index2 = b;
			GameObject gameObject = ResourceHelper.AddResourceChild("Prefab_UISlotItem", child.gameObject);
			gameObject.GetComponent<UIDragScrollView>().scrollView = child;
			gameObject.transform.localPosition = new Vector3(200 * b, 192f, 0f);
			UIPrefabLoader component = gameObject.GetComponent<UIPrefabLoader>();
			component.Prefab = SymbolTable.Current.variants[b];
			MineriaExtensions.GetEventListener(gameObject).onClick = delegate
			{
				selection.ShapeIndex = index2;
				UpdateSelection();
			};
		}
		// Strip content width is 200 per slot plus 80, so 5 variants give 1080.
		child.GetChild<UIWidget>("SpringPanel").width = 200 * SymbolTable.Current.variants.Length + 80;
		child = DialogObject.GetChild<UIScrollView>("SymbolPanel", "Scroll View");
		for (byte b2 = 0; b2 < SymbolTable.Current.SymbolsArray.Length; b2++)
		{
			// Symbols are chosen by their stored Index, not their array position, so
			// UpdateSelection has to search for the slot again.
			byte symbolIndex = SymbolTable.Current.SymbolsArray[b2].Index;
			GameObject gameObject2 = ResourceHelper.AddResourceChild("Prefab_UISlotItem", child.gameObject);
			gameObject2.GetComponent<UIDragScrollView>().scrollView = child;
			gameObject2.transform.localPosition = new Vector3(200 * b2, -324f, 0f);
			UIPrefabLoader component2 = gameObject2.GetComponent<UIPrefabLoader>();
			component2.Prefab = SymbolTable.Current.SymbolsArray[b2].Symbol;
			UISprite component3 = gameObject2.GetComponent<UISprite>();
			component3.width = 176;
			component3.height = 176;
			MineriaExtensions.GetEventListener(gameObject2).onClick = delegate
			{
				selection.SymbolIndex = symbolIndex;
				UpdateSelection();
			};
		}
		child.GetChild<UIWidget>("SpringPanel").width = 200 * SymbolTable.Current.symbols.Length + 80;
		child = DialogObject.GetChild<UIScrollView>("ColorPanel", "Scroll View");
		for (byte b3 = 0; b3 < SymbolTable.Current.layers.Length; b3++)
		{
			byte index4 = b3;
			GameObject gameObject3 = ResourceHelper.AddResourceChild("Prefab_UISlotItem", child.gameObject);
			gameObject3.GetComponent<UIDragScrollView>().scrollView = child;
			gameObject3.transform.localPosition = new Vector3(200 * b3, -68f, 0f);
			UISprite component4 = gameObject3.GetComponent<UISprite>();
			component4.spriteName = "Default-255x125-White";
			component4.width = 128;
			component4.height = 128;
			component4.color = new Color32((byte)SymbolTable.Current.layers[b3].Red, (byte)SymbolTable.Current.layers[b3].Green, (byte)SymbolTable.Current.layers[b3].Blue, (byte)SymbolTable.Current.layers[b3].Alpha);
			MineriaExtensions.GetEventListener(gameObject3).onClick = delegate
			{
				selection.ColorIndex = index4;
				UpdateSelection();
			};
		}
		child.GetChild<UIWidget>("SpringPanel").width = 200 * SymbolTable.Current.layers.Length + 80;
		// result and selection both start from the packed value the dialog was opened with.
		result = Emblem.FromPacked(dialogIndex);
		selection = Emblem.FromPacked(dialogIndex);
		UpdateSelection();
		MineriaExtensions.GetEventListener(DialogObject, "ConfirmButton").onClick = OnConfirm;
	}

	private void UpdateSelection()
	{
		Vector3 localPosition = shapeList.transform.localPosition;
		localPosition.x = 200 * selection.ShapeIndex;
		shapeList.transform.localPosition = localPosition;
		localPosition = colorList.transform.localPosition;
		localPosition.x = 200 * selection.ColorIndex;
		colorList.transform.localPosition = localPosition;
		localPosition = symbolList.transform.localPosition;
		// Finds the slot whose stored Index matches, so Index values 3, 7, 9 with 7 chosen put the
		// marker at 200 * 1 = 200; if none matches, the marker keeps its current x.
		for (int i = 0; i < SymbolTable.Current.SymbolsArray.Length; i++)
		{
			if (SymbolTable.Current.SymbolsArray[i].Index == selection.SymbolIndex)
			{
				localPosition.x = 200 * i;
			}
		}
		symbolList.transform.localPosition = localPosition;
		preview.SetEmblem(selection);
	}

	/// <summary>
	/// A_0 is boxed and passed to CreateDialog as the dialog's argument, the packed emblem the
	/// selection starts from.
	/// </summary>
	public static EmblemSelectDialog Open(int A_0)
	{
		return UIDialog.CreateDialog<EmblemSelectDialog>(GameViewHelper.GetRootObject(), "/System/GUI/Profile/UI_BodyCustomPanel", (object)A_0);
	}

	private void OnConfirm(GameObject A_0)
	{
		result = selection;
		CloseDialog();
	}
}
