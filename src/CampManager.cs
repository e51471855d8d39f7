/// <summary>
/// Acts on the camps of a continent; the one instance is INSTANCE.
/// </summary>
public sealed class CampManager
{
	public static readonly CampManager INSTANCE = new CampManager();

	/// <summary>
	/// Asks the server to remove the camp with this id on the continent. Which request does it
	/// is a guess: 124, never sent elsewhere, with the camp list's (158) body and reply types.
	/// </summary>
	public void RemoveCamp(string campId, Continent continent)
	{
		AccountRequestBody body = new AccountRequestBody();
		body.SetId(campId);
		body.Region = continent.Id;
		new SkillCatalog().WithRequest(body);
	}
}
