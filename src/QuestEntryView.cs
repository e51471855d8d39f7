/*
 * Shows one quest in a list row. The constructor caches labels and marker objects found under the
 * row's UI object. SetQuest stores a QuestProgress, and UpdateUi copies its title, description,
 * code, progress, tracking state and reward into those objects. The row does not refresh itself:
 * callers push a new or changed quest through SetQuest. GetQuest and GetCompletedObject hand back
 * the stored quest and the completed marker.
 */
using Mineria.GUI;
using UnityEngine;

/// <summary>
/// Represents a user interface element that represents a quest.
/// </summary>
public sealed class QuestEntryView : PrefabLabelControl
{
    #region Fields

    private UILabel mValue;
    private UILabel mTitle;
    private UILabel mInfoValue;
    private UILabel mRewardValue;
    private UIWidget mTrackReachedIcon;
    private UILocalize mTrackReachedTitle;
    private GameObject mItemRewardTitle;
    private GameObject mItemRewardAbsentTitle;
    private GameObject mCompletedTitle;
    private QuestProgress mLogiclObject;

    #endregion

    #region Constructors

    public QuestEntryView(GameObject root)
        : base( StringTable.Get(-474635188), root)
    {
        mValue = UIObject.GetChild<UILabel>( StringTable.Get(-474622701), StringTable.Get(-474635918));
        mTitle = UIObject.GetChild<UILabel>( StringTable.Get(-474624496));
        mRewardValue = UIObject.GetChild<UILabel>( StringTable.Get(-474635224));
        mInfoValue = UIObject.GetChild<UILabel>( StringTable.Get(-474635488));
        mTrackReachedIcon = UIObject.GetChild<UIWidget>( StringTable.Get(-474635225));
        // This title is looked up under the tracking icon rather than the row, so hiding the icon
        // also hides the title.
        mTrackReachedTitle = mTrackReachedIcon.GetChild<UILocalize>( StringTable.Get(-474624448));
        mCompletedTitle = UIObject.GetChild( StringTable.Get(-474635209));
        mItemRewardTitle = UIObject.GetChild( StringTable.Get(-474635239));
        mItemRewardAbsentTitle = UIObject.GetChild( StringTable.Get(-474635038));
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Gets the completed marker.
    /// </summary>
    public GameObject GetCompletedObject()
    {
        return mCompletedTitle;
    }

    /// <summary>
    /// Gets the quest item.
    /// </summary>
    /// <returns>The quest object.</returns>
    public QuestProgress GetQuest()
    {
        return mLogiclObject;
    }

    /// <summary>
    /// Sets the quest item.
    /// </summary>
    /// <param name="quest">The quest object.</param>
    public void SetQuest(QuestProgress quest)
    {
        mLogiclObject = quest;
        // A null quest is stored, but UpdateUi then changes nothing, so the row keeps showing the
        // previous quest's text.
        UpdateUi();
    }

    /// <summary>
    /// Updates the UI elements.
    /// </summary>
    private void UpdateUi()
    {
        // Check for a valid quest.
        if (mLogiclObject != null)
        {
            // Update the user interface with quest information.
            SetLabelText(mLogiclObject.Title);
            mInfoValue.text = mLogiclObject.Description;
            mValue.text = mLogiclObject.definition.ActionCode.ToString( StringTable.Get(-474631807));
            // Progress and target fill the same format string. For example, progress 3 and target
            // 10 fill its first and second placeholders.
            mTitle.text = string.Format( StringTable.Get(-474635017), mLogiclObject.progress, mLogiclObject.target);

            // Check for the tracking state.
            if (mLogiclObject.IsCompleted)
            {
                // Completion is checked before availability: a completed quest shows the icon with
                // the first key even if IsQuestAvailable would also be true.
                mTrackReachedIcon.gameObject.SetActive(true);
                mTrackReachedTitle.key =  StringTable.Get(-474635045);
                // The key is assigned before the message is sent, so whatever the component does
                // on that message sees the new key.
                mTrackReachedTitle.SendMessage( StringTable.Get(-474635095));
            }
            else if (QuestProgress2.Current.IsQuestAvailable(mLogiclObject))
            {
                mTrackReachedIcon.gameObject.SetActive(true);
                mTrackReachedTitle.key =  StringTable.Get(-474635074);
                mTrackReachedTitle.SendMessage( StringTable.Get(-474635095));
            }
            else
            {
                // When the quest is neither completed nor available, the icon and its title are
                // hidden together.
                mTrackReachedIcon.gameObject.SetActive(false);
            }

            // Update the user interface with reward information.
            mRewardValue.text = mLogiclObject.ItemRewardName;
            // A null or empty reward name means there is no item reward. Either way, exactly one
            // of the two reward titles is left active.
            if (!string.IsNullOrEmpty(mRewardValue.text))
            {
                mRewardValue.text =  StringTable.Get(-474635121) + mRewardValue.text;
                mItemRewardTitle.SetActive(true);
                mItemRewardAbsentTitle.SetActive(false);
            }
            else
            {
                mItemRewardTitle.SetActive(false);
                mItemRewardAbsentTitle.SetActive(true);
            }
            // The progress text and the completed marker are toggled opposite to each other, so
            // only one of them shows.
            mTitle.gameObject.SetActive(!mLogiclObject.IsCompleted);
            mCompletedTitle.SetActive(mLogiclObject.IsCompleted);
        }
    }

    #endregion
}
