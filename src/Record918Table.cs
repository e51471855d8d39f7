/// <summary>
/// Server request 918: sends ProfileUpdateRequest and expects PlayerSyncResponse in return.
/// </summary>
public
sealed 
class Record918Table : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
   public
   Record918Table ()
      : base (918, StringTable.igx (-474686690))
   {
      return;
   }
}
