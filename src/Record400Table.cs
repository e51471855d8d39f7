/// <summary>
/// Server request 400: sends LordInfoRequest, expects MapCellResponse2, with error display off.
/// </summary>
public
sealed 
class Record400Table : ServerRequest<LordInfoRequest, MapCellResponse2>
{
   public
   Record400Table ()
      : base (400, StringTable.igx (-474692907))
   {
      SetShowErrors (false);
      return;
   }
}
