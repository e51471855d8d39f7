/// <summary>
/// Members quest result.
/// </summary>
public sealed class QuestProgress
{
	/// <summary>
	/// The task.
	/// </summary>
	[StringKey("A")]
	public ServerRecord2 definition;

	/// <summary>
	/// The current value.
	/// </summary>
	[StringKey("B")]
	public int progress;

	/// <summary>
	/// The required value.
	/// </summary>
	[StringKey("C")]
	public int target;

	/// <summary>
	/// The required member count.
	/// </summary>
	[StringKey("D")]
	public int bonus;

	/// <summary>
	/// The previous task.
	/// </summary>
	[StringKey("F")]
	public int rank;

	/// <summary>
	/// The reward item key.
	/// </summary>
	[StringKey("G")]
	public string itemRewardId;

	/// <summary>
	/// Gets a value indicating whether this <see cref="QuestProgress"/> is completed.
	/// </summary>
	/// <value><c>true</c> if is completed; otherwise, <c>false</c>.</value>
	[Singleton]
	public bool IsCompleted
	{
		get
		{
			// A target of zero or less counts as complete at once.
			return this.progress >= this.target;
		}
	}

	/// <summary>
	/// Gets the title.
	/// </summary>
	/// <value>The title.</value>
	[Singleton]
	public string Title
	{
		get
		{
			return Localization.Get(this.definition.code);
		}
	}

	/// <summary>
	/// Gets the description.
	/// </summary>
	/// <value>The description.</value>
	[Singleton]
	public string Description
	{
		get
		{
			string wKey = this.definition.title;
			object[] wObjects = new object[3];
			// The localized format receives the target at {0}, the note text or "" at {1} and the
			// bonus at {2}.
			wObjects[0] = this.target;

			if (string.IsNullOrEmpty(this.definition.note))
			{
				wObjects[1] = string.Empty;
			}
			else
			{
				wObjects[1] = Localization.Get(this.definition.note);
			}
			wObjects[2] = this.bonus;
			return TextHelper.FormatLocalized(wKey, wObjects);
		}
	}

	/// <summary>
	/// Gets the name of the item reward.
	/// </summary>
	/// <value>The name of the item reward.</value>
	[Singleton]
	public string ItemRewardName { get { return string.IsNullOrEmpty(this.itemRewardId) ? string.Empty : Localization.Get(this.itemRewardId); } }
}
