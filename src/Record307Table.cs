/// <summary>
/// Server request 307: sends CodeRedeemRequest, expects LoginResponse, with error display off.
/// </summary>
public
sealed 
class Record307Table : ServerRequest<CodeRedeemRequest, LoginResponse>
{
   public
   Record307Table ()
      : base (307, StringTable.igx (-474690622))
   {
      SetShowErrors (false);
      return;
   }
}
