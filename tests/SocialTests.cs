using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Mineria.Data;
using SH.Model;
using Xunit;

// Shares Player.Current with the engine-state tests, which sign players in.
[Collection("Engine")]
public class SocialTests
{
	static ChatMessage Chat(string id, int minute)
	{
		return new ChatMessage { ID = id, SentAt = new DateTime(2026, 1, 1, 12, minute, 0) };
	}

	static ArmyData Mail(string id, int minute)
	{
		return new ArmyData { Id = id, SentAt = new DateTime(2026, 1, 1, 12, minute, 0) };
	}

	// J13: a guild member's public profile is built from the member and the member's guild.
	[Fact]
	public void MemberProfileCarriesTheMemberAndTheirGuild()
	{
		var guild = new Guild { Id = "g1" };
		guild.Name = "Wolves";
		guild.ShortCode = "WLF";
		var lord = LordInfo.FromGuildMember(new GuildMember { continentId = "u7", guild = guild });

		Assert.Equal("u7", lord.UserID);
		Assert.Equal("g1", lord.GuildInfo.GuildID);
		Assert.Equal("Wolves", lord.GuildInfo.GuildName);
		Assert.Equal("WLF", lord.GuildInfo.GuildShortCode);
		// Only a guild leader (rank 5) has titles to list.
		Assert.Null(lord.GetTitles(null));
	}

	[Fact]
	public void LordsAreEqualByUserIdAndTwoNullsAreEqual()
	{
		Assert.True(LordInfo.IsEqualWithNull(new LordInfo { UserID = "a" }, new LordInfo { UserID = "a" }));
		Assert.False(LordInfo.IsEqualWithNull(new LordInfo { UserID = "a" }, new LordInfo { UserID = "b" }));
		Assert.False(LordInfo.IsEqualWithNull(new LordInfo { UserID = "a" }, null));
		Assert.True(LordInfo.IsEqualWithNull(null, null));
	}

	// J26: chat history is merged into the channel buffer and shown newest first.
	[Fact]
	public void ChatHistoryIsAppendedAndSortsNewestFirst()
	{
		var buffer = new ObservableList<ChatMessage>();
		var history = new Dictionary<string, ChatMessage> { { "a", Chat("a", 1) }, { "b", Chat("b", 5) }, { "c", Chat("c", 3) } };

		ChatMessage.MergeIntoList(buffer, history);
		buffer.Sort();

		Assert.Equal(new[] { "b", "c", "a" }, new[] { buffer[0].ID, buffer[1].ID, buffer[2].ID });
		ChatMessage.MergeIntoList(buffer, new Dictionary<string, ChatMessage>());
		Assert.Equal(3, buffer.Count);
	}

	// J27: mail sorts newest first, is equal by id and previews its custom text.
	[Fact]
	public void MailSortsNewestFirstIsEqualByIdAndPreviewsItsCustomText()
	{
		var list = new List<ArmyData> { Mail("old", 1), Mail("new", 9), Mail("mid", 4) };
		list.Sort();
		Assert.Equal(new[] { "new", "mid", "old" }, new[] { list[0].Id, list[1].Id, list[2].Id });

		// Equals directly: xunit's Assert.Equal would go by CompareTo, i.e. SentAt.
		Assert.True(Mail("x", 1).Equals(Mail("x", 7)));
		Assert.False(Mail("x", 1).Equals(Mail("y", 1)));

		var mail = new ArmyData { Title = "Hello", CustomTitle = "Hi", Content = "one\r\ntwo" };
		Assert.Equal("Hi", mail.TitlePreview);
		Assert.Equal("one  two", mail.ContentPreview);
		Assert.Equal(string.Empty, new ArmyData().TitlePreview);
	}

	// J28: data of a browsed guild is merged only into the same guild, keeping its members when
	// the update brings none.
	[Fact]
	public void BrowsedGuildDataMergesOnlyIntoTheSameGuild()
	{
		var guild = new Guild { Id = "g1" };
		guild.CurrentContinentID = "k1";
		guild.Name = "Old";
		guild.MembersArray = new[] { new GuildMember { continentId = "u1" } };

		var update = new Guild { Id = "g1" };
		update.CurrentContinentID = "k1";
		update.Name = "New";
		update.MemberCount = 12;
		guild.Assign(update);

		Assert.Equal("New", guild.Name);
		Assert.Equal(12, guild.MemberCount);
		Assert.Single(guild.members);

		var other = new Guild { Id = "g2" };
		other.CurrentContinentID = "k1";
		other.Name = "Other";
		guild.Assign(other);
		Assert.Equal("New", guild.Name);
	}

	// J29: the join setting's text and the emblem's packed form.
	[Fact]
	public void JoinTypesHaveTheirTextAndEmblemsPackIntoOneValue()
	{
		Assert.Equal("guild_join_auto", Guild.GetJoinTypeText(0));
		Assert.Equal("guild_join_direct", Guild.GetJoinTypeText(1));
		Assert.Equal("guild_join_manual", Guild.GetJoinTypeText(2));
		Assert.Equal(string.Empty, Guild.GetJoinTypeText(3));

		var emblem = Emblem.FromPacked(132355);
		Assert.Equal(3, emblem.ShapeIndex);
		Assert.Equal(5, emblem.SymbolIndex);
		Assert.Equal(2, emblem.ColorIndex);
		// Bits above 23 are dropped.
		Assert.Equal(132355, Emblem.FromPacked(0x7F000000 | 132355).ToPacked());
	}

	// J30: ranks have their keys, and a new member list is copied into the guild.
	[Fact]
	public void RanksHaveKeysAndMemberListsAreCopiedIntoTheGuild()
	{
		Assert.Equal("guild_member_leader", Guild.GetRankKey(5));
		Assert.Equal("guild_member_vice_leader", Guild.GetRankKey(4));
		Assert.Equal("guild_member_manager", Guild.GetRankKey(3));
		Assert.Equal("guild_member_member", Guild.GetRankKey(2));
		Assert.Equal("guild_applicant", Guild.GetRankKey(1));
		Assert.Equal("guild_member_not_member", Guild.GetRankKey(0));
		Assert.Null(Guild.GetRankKey(6));

		var guild = new Guild { Id = "g1" };
		var member = new GuildMember { continentId = "u1" };
		guild.MembersArray = new[] { member, null };

		Assert.Equal(2, guild.members.Count);
		Assert.NotSame(member, guild.members[0]);
		Assert.Equal("u1", guild.members[0].continentId);
		Assert.Same(guild, guild.members[0].guild);
		Assert.Null(guild.members[1]);
	}

	// J31: a signed-in player keeps only the guild gifts meant for them (untagged, or tagged
	// with their id) and sent since their last login in the guild.
	[Fact]
	public void GuildGiftsAreFilteredForTheSignedInPlayer()
	{
		FieldInfo current = typeof(Player).GetField("current", BindingFlags.NonPublic | BindingFlags.Static);
		var player = (Player)RuntimeHelpers.GetUninitializedObject(typeof(Player));
		player.Id = "u1";
		object saved = current.GetValue(null);
		current.SetValue(null, player);
		var login = new DateTime(2026, 1, 1);
		var member = new GuildMember { continentId = "u1" };
		typeof(GuildMember).GetField("_lastLogin", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(member, login);
		var guild = new Guild { Id = "g1" };
		guild.MembersArray = new[] { member };
		try
		{
			guild.Gifts = new[] {
				new GiftOffer { Id = "other", Tags = new[] { "u2" }, CreatedAt = login },
				new GiftOffer { Id = "mine", Tags = new[] { "u2", "u1" }, CreatedAt = login },
				new GiftOffer { Id = "old", CreatedAt = login.AddHours(-1) },
				new GiftOffer { Id = "all", CreatedAt = login.AddHours(1) } };
		}
		finally
		{
			current.SetValue(null, saved);
		}
		Assert.Equal(new[] { "mine", "all" }, Array.ConvertAll(guild.Gifts, g => g.Id));
	}

	// J32: a map cell is a guild war target when the guild lists it.
	[Fact]
	public void ConquerTargetsAreFoundByCellId()
	{
		var guild = new Guild { Id = "g1" };
		Assert.Equal(0, guild.HasConquerTarget("c-1"));
		Assert.Equal(0, guild.ConquerTargetCount);

		guild.ComplexToConquer = new[] { new MapCellRecord { mapCellId = "c-1" }, new MapCellRecord { mapCellId = "c-2" } };
		Assert.Equal(1, guild.HasConquerTarget("c-2"));
		Assert.Equal(0, guild.HasConquerTarget("c-9"));
		Assert.Equal(2, guild.ConquerTargetCount);
	}
}
