/*
 * Reply to the talent upgrade; its Heroes are copied into the city on success.
 */
using Mineria;
using Mineria.Data;
using Mineria.Network;
using SH.Model;
public sealed class HeroLevelUpResponse : BaseResponse
{
    [StringKey("A")]
    public Talent[] Heroes;
    [StringKey("B")]
    public int[] Levels;
}
