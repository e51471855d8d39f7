/*
 * Dialog that shows a report's sender, subject and shortened content and lets the player type a
 * text to send with it. The typed draft is loaded from PlayerPrefs when the dialog opens and
 * written back on every close, and only a successful submit response empties it. Idle detection is
 * switched on while the dialog exists and off when it is destroyed. Three buttons close the
 * dialog, open the mail dialog for the report, or submit the text.
 */
using Mineria.GUI;
using SH.Model;
using UnityEngine;

public sealed class ReportDialog : UIDialog
{
	private ArmyData m_report;
	private UIInput m_chatTextInput;
	private GameObject m_chatTextPanel;
	private UILabel m_nameLabel;
	private UILabel m_countLabel;
	private UILabel m_messageLabel;
	private LordNameplate m_lordNameplate;

	protected void _InitializeDialog(ArmyData report)
	{
		ManagedSocket.SetIdleDetectionEnabled(true);
		_backgroundMode = BackgroundMode.Blocked;
		_fullScreenEffect = FullScreenEffect.Disabled;
		MessageDialog3.AdjustBottomAnchor(DialogObject);
		m_report = report;

		m_nameLabel = DialogObject.GetChild<UILabel>("pc_text", "pc_text_0");
		m_countLabel = DialogObject.GetChild<UILabel>("pc_message", "input_area_text_count");
		m_messageLabel = DialogObject.GetChild<UILabel>("pc_text", "Label");
		m_lordNameplate = new LordNameplate(DialogObject.GetChild("pc_message", "pc_guild_info_icon"));
		m_chatTextPanel = DialogObject.GetChild("pc_message");
		m_chatTextInput = m_chatTextPanel.GetChild<UIInput>("input_field_4");
		// The counter shows current length against characterLimit and is refreshed by
		// OnLengthCutted on each change of the input.
		m_countLabel.text = string.Format(StringTable.Get(-474635017), m_chatTextInput.value.Length, m_chatTextInput.characterLimit);
		// The subject gets the localized prefix and is cut to 40 characters; the content is cut to
		// 50 with carriage returns and line feeds turned into spaces.
		m_nameLabel.text = FormatSubject(report.Title).LimitLengthTo(40);
		m_messageLabel.text = string.Format(StringTable.Get(-474670309), Localization.Get(StringTable.Get(-474648261)), m_report.Content.LimitLengthTo(50).Replace('\r', ' ').Replace('\n', ' '));
		m_lordNameplate.SetLordInfo(m_report.Sender);
		m_chatTextInput.value = UnityEngine.PlayerPrefs.GetString("chatSayingText", string.Empty);

		m_chatTextPanel.GetEventListener().onClick = OnChatTextPanelClick;
		m_chatTextInput.GetEventListener().onSelect = OnSelectInput;
		m_chatTextInput.onChange.Add(new EventDelegate(OnLengthCutted));

		DialogObject.GetEventListener("pc_deleteButton/NGUIBUTTON").onClick = OnCancel;
		DialogObject.GetEventListener("pc_message/NGUIBUTTON").onClick = OnConfirm;
		DialogObject.GetEventListener("NGUIBUTTON_1").onClick = OnConfirmButtonClicked;
	}
	protected override void _DestroyDialog()
	{
		ManagedSocket.SetIdleDetectionEnabled(false);
		// The draft is saved on every close, including after a submit; OnReportSubmitted empties it
		// later.
		UnityEngine.PlayerPrefs.SetString("chatSayingText", m_chatTextInput.value);
		base._DestroyDialog();
	}
	private void CloseMe()
	{
		CloseDialog();
	}
	private void ShowMailDialog()
	{
		CloseDialog();
		MailDialog2.Show(m_report);
	}
	private void ConfirmMyChoice()
	{
		// Empty text shows a notice and keeps the dialog open; otherwise the request is sent and
		// the dialog closes without waiting for the reply.
		if(!string.IsNullOrEmpty(m_chatTextInput.value))
			{
			// The title passes through FormatSubject, so it carries the prefix exactly once.
			var request = new ReportSubmitRequest().WithRequest(new MailActionRequest()
				{
					Target = new ArmyData()
					{
						Title = FormatSubject(m_report.Title),
						Content = m_chatTextInput.value,
						Sender = m_report.Sender
					}
				});
			request.SetDeferredHandler(OnReportSubmitted);
			CloseDialog();
		}
		else
		{
			MessageDialog2.ShowNotice(Localization.Get("chat_channel_text_null"));
		}
	}
	private string FormatSubject(string subject)
	{
		string result;
		// A subject that already starts with the localized prefix is kept as it is, so formatting
		// twice does not add the prefix twice.
		if (subject.StartsWith(Localization.Get(StringTable.Get(-474648261))))
		{
			result = subject;
		}
		else
		{
			result = string.Format(StringTable.Get(-474641738), Localization.Get(StringTable.Get(-474648261)), subject);
		}
		return result;
	}
	public static ReportDialog ShowReportDialog(ArmyData report)
	{
		return UIDialog.CreateDialog<ReportDialog> (GameViewHelper.GetRootObject(), "ConfirmPublicChatDialog", report);
	}

	private void OnChatTextPanelClick(GameObject sender)
	{
		// Clicking the panel enables and focuses the input; OnSelectInput disables it again when
		// focus is lost.
		m_chatTextInput.enabled = true;
		m_chatTextInput.isSelected = true;
	}
	private void OnSelectInput(GameObject go, bool state)
	{
		if(!state)
		{
			m_chatTextInput.enabled = false;
		}
		// Idle handling is suspended while the input has focus and resumed when focus leaves.
		SH.Controller.ApplicationEvent.SetIdleSuspended(state);
	}
	private void OnLengthCutted()
	{
		m_countLabel.text = string.Format(StringTable.Get(-474635017), m_chatTextInput.value.Length, m_chatTextInput.characterLimit);
	}
	void OnCancel(GameObject sender)
	{
		CloseMe();
	}
	void OnConfirm(GameObject sender)
	{
		ShowMailDialog();
	}
	void OnConfirmButtonClicked(GameObject sender)
	{
		ConfirmMyChoice();
	}
	/// <summary>
	/// Static and touching no dialog fields, since the dialog closes right after sending; only a
	/// successful response clears the saved draft.
	/// </summary>
	private static void OnReportSubmitted(Mineria.Network.BaseResponse response, ManagedSocket socket)
	{
		if (Mineria.Network.BaseResponse.SUCCESS(response))
		{
			MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474655035)));
			UnityEngine.PlayerPrefs.SetString("chatSayingText", string.Empty);
		}
	}
}
