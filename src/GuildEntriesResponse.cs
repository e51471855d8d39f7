/*
 * Response that carries an array of mail message entries under key "A".
 */
using Mineria.Network;

public sealed class GuildEntriesResponse : BaseResponse
{
    [StringKey("A")]
    public MailMessage[] Entries;
}
