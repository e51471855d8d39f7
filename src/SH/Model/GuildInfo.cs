using Mineria.Data;
using Mineria.Utils;

namespace SH.Model
{
	/// <summary>
	/// Guild info.
	/// </summary>
	public class GuildInfo 
	{
		[StringKey("A")]
		public string	GuildID;
		[StringKey("B")]
		public string	GuildName;
		[StringKey("C")]
		public string	GuildShortCode;
		[StringKey("D")]
		public int		GuildRank;
		[StringKey("E")]
		public int		CoA;

		[StringKey("Z")]
		public string	GuildColor;

		/// <summary>
		/// Froms the guild.
		/// </summary>
		/// <returns>The guild.</returns>
		/// <param name="a_guild">Guild.</param>
		public static GuildInfo FromGuild( Guild a_guild )
		{
			// GuildRank is not copied, so it stays 0 in the result.
			return new GuildInfo()
			{
				GuildID = a_guild.Id,
				GuildName = a_guild.Name,
				GuildShortCode = a_guild.ShortCode,
				CoA = a_guild.CoA,
				GuildColor = a_guild.GuildColor,
			};
		}

		/// <summary>
		/// Gets the continent.
		/// </summary>
		/// <value>The continent.</value>
		[Singleton]
		public Continent Continent
		{
			// The continent is looked up with the guild ID as its key.
			get { return WorldMap.Current.GetContinentById( GuildID ); }
		}

		/// <summary>
		/// Gets the name of the with short code.
		/// </summary>
		/// <value>The name of the with short code.</value>
		[Singleton]
		public string	NameWithShortCode
		{
			// The guild name and short code fill the localized brief format in that order.
			get { return TextHelper.FormatLocalized( "string.alliance.briefformat", new object[] { GuildName, GuildShortCode } ); }
		}

		/// <summary>
		/// Gets the name of the guild rank.
		/// </summary>
		/// <value>The guild icon.</value>
		[Singleton]
		public string	GuildRankIcon
		{
			get { return Guild.GetRankKey( GuildRank ); }
		}
	}
}
