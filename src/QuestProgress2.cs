/// <summary>
/// Keeps the labels of quests known at first use and persists them under the key "bcc". Current
/// loads the saved copy lazily. When no copy exists, it snapshots Player.Current's quest labels and
/// saves them. A player without quest data leaves questIds null and saves nothing, but the empty
/// instance still stays cached. IsQuestAvailable returns false when the quest's label is in the
/// stored list, and true otherwise, including when the list is null.
/// </summary>
public sealed class QuestProgress2
{
    [StringKey("A")]
    public string[] questIds;

    [Singleton]
    private static QuestProgress2 current;

    [Singleton]
    public static QuestProgress2 Current
    {
        get
        {
            if (QuestProgress2.current == null)
            {
                QuestProgress2.current = AppEnvironment.LoadPersistent<QuestProgress2>("bcc");
                if (QuestProgress2.current == null)
                {
                    QuestProgress2.current = new QuestProgress2();
                    QuestProgress2.current.LoadFromPlayer(Player.Current);
                }
            }
            return QuestProgress2.current;
        }
    }

    public void LoadFromPlayer(Player profile)
    {
        if (profile.Quests != null && profile.Quests.Quests != null)
        {
            this.questIds = new string[profile.Quests.Quests.Length];
            for (int i = 0; i < profile.Quests.Quests.Length; i++)
            {
                this.questIds[i] = profile.Quests.Quests[i].definition.label;
            }
            AppEnvironment.SavePersistent<QuestProgress2>(this, "bcc");
        }
    }

    public bool IsQuestAvailable(QuestProgress quest)
    {
        bool result = true;
        if (this.questIds != null)
        {
            for (int i = 0; i < this.questIds.Length && result; i++)
            {
                if (this.questIds[i] == quest.definition.label)
                {
                    result = false;
                }
            }
        }
        return result;
    }
}
