/*
 * LordInfo with one more serialized field, ExpiresAt, under key J.
 */
using Mineria;
using Mineria.Data;
using SH.Model;
public sealed class LordInfoExtended : LordInfo
{
    [StringKey("J")]
    public long ExpiresAt;
}
