/*
 * Request body with three strings serialized under the keys A to C.
 */
using Mineria.Network;

public sealed class LookupRequest : BaseRequest
{
   [StringKey("A")]
   public string firstText;

   [StringKey("B")]
   public string secondText;

   [StringKey("C")]
   public string thirdText;
}
