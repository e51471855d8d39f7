/*
 * Popup for one quest that shows its description and a single button: submit for a completed
 * quest, calling OnAccept, or change for an unfinished one, calling OnDecline. Either button
 * passes the quest index to its callback and then closes the popup.
 */
using Mineria;
using Mineria.GUI;
using SH;
using System;
using UnityEngine;

public sealed class QuestActionDialog : AnchoredPopupDialog
{
	public Action<int> OnAccept;

	public Action<int> OnDecline;

	private int questIndex;

	private static ValueCallback<GameObject> replaceButtonCallback;

	private void Accept()
	{
		if (OnAccept != null)
		{
			OnAccept(questIndex);
		}
		CloseDialog();
	}

	private void Decline()
	{
		if (OnDecline != null)
		{
			OnDecline(questIndex);
		}
		CloseDialog();
	}

	protected void _InitializeDialog(Rect panelArea, int questIndex)
	{
		_backgroundMode = UIDialog.BackgroundMode.LightDismiss;
		_fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
		_animation = UIDialog.AnimationType.Expand;
		this.questIndex = questIndex;
		ButtonSpec[] buttonsArray = null;
		QuestProgress quest = Player.Current.Quests.Quests[questIndex];
		if (quest.IsCompleted)
		{
			buttonsArray = new ButtonSpec[]
			{
				new ButtonSpec
				{
					ObjectPath = "/System/GUI/Quest/QuestUI_Button_txt_submit",
					OnPressed = Accept
				}
			};
		}
		else
		{
			ButtonSpec[] array = new ButtonSpec[1];
			ButtonSpec[] array2 = array;
			int num = 0;
			ButtonSpec obj = new ButtonSpec();
			obj.ObjectPath = "/System/GUI/Quest/QuestUI_Button_txt_change";
			obj.OnPressed = Decline;
			ValueCallback<GameObject> onFound;
			// The delegate for UpdateReplaceButton is made once and kept in a static field for
			// later dialogs.
			if ((onFound = replaceButtonCallback) == null)
			{
				onFound = (replaceButtonCallback = UpdateReplaceButton);
			}
			obj.OnFound = onFound;
			array2[num] = obj;
			buttonsArray = array;
		}
		this.SetMessage(quest.Description);
		this.LayoutPopup(panelArea, AnchoredPopupDialog.CreateButtons(DialogObject, buttonsArray), 16f, 12f, 20f, 6f, default(ArrowSide));
	}

	public static QuestActionDialog Create(Rect A_0, int A_1)
	{
		return UIDialog.CreateDialog<QuestActionDialog>(GameViewHelper.GetRootObject(), "/System/GUI/Quest/UI_Quest_Description", (object)A_0, (object)A_1);
	}

	private static void UpdateReplaceButton(GameObject A_0)
	{
		// The change button is grayed whenever the player cannot replace a quest now.
		A_0.Grayscale(Player.Current.Quests.CanReplaceQuest ? false : true);
	}
}
