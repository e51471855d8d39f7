using Mineria.GUI;
using SH.GUI.Dialog;
using SH.Model;

/// <summary>
/// A battle report seen by one user: the outcome from that user's side and the two armies'
/// power. Hosted in a full-screen dialog.
/// </summary>
public sealed class ArmyCompareDialog : UIDialog, IHostedDialog
{
	private BattleReport m_report;
	private MailMessage m_message;
	private string m_userId;

	public UIDialog Dialog { get { return this; } }

	public IHostedDialogBackAction BackAction
	{
		get
		{
			// The values are copied so the back action reopens this report.
			BattleReport report = m_report;
			MailMessage message = m_message;
			string userId = m_userId;
			return new SimpleGoBackAction(() => { return ArmyCompareDialog.OpenInDialog(null, report, message, userId); }, GetType());
		}
	}

	public bool OnBack(IHostingDialog host)
	{
		return false;
	}

	public void OnRemoved(IHostingDialog host, IHostedDialog dialog)
	{
		Dispose();
	}

	protected void _InitializeDialog(BattleReport report, MailMessage message, string userId)
	{
		m_report = report;
		m_message = message;
		m_userId = userId;
		int outcome = report.OutcomeForUser(userId);
		UILabel result = DialogObject.GetChild<UILabel>("Result");
		result.text = BattleReport.GetResultText(outcome);
		result.color = BattleReport.GetResultColor(outcome);
		DialogObject.GetChild<UILabel>("AttackerPower").text = report.AttackerArmyPower.ToString("N0");
		DialogObject.GetChild<UILabel>("DefenderPower").text = report.DefenderArmyPower.ToString("N0");
		// Opening a report from the inbox reads it.
		if (message != null)
		{
			message.IsRead = true;
		}
	}

	public static ArmyCompareDialog ShowFullScreen(BattleReport report, MailMessage message, string userId)
	{
		return OpenInDialog(FullScreenDialog.ShowBlue(), report, message, userId);
	}

	/// <summary>
	/// Without a host an open full-screen host is reused, or a new one is shown.
	/// </summary>
	public static ArmyCompareDialog OpenInDialog(IHostingDialog host, BattleReport report, MailMessage message, string userId)
	{
		if (host == null)
		{
			host = UIDialog.GetFirstDialogOfType(typeof(FullScreenDialog)) as IHostingDialog;
			if (host == null)
			{
				host = FullScreenDialog.ShowBlue();
			}
		}
		ArmyCompareDialog dialog = UIDialog.CreateDialog<ArmyCompareDialog>(host, "ArmyCompareDialog", report, message, userId);
		host.HostDialog(dialog);
		return dialog;
	}
}
