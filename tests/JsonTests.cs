using System;
using System.Collections.Generic;
using Xunit;

public class JsonTests
{
	[Fact]
	public void ParsesNestedDocumentIntoPlainValues()
	{
		var root = (Dictionary<string, object>)new JsonParser("{ \"id\": 42, \"ratio\": -1.5e2, \"name\": \"a\\\"b\\u00e9\\n\", \"ok\": true, \"none\": null, \"list\": [1, [], {}, false] }", false).Parse();
		Assert.Equal(42L, root["id"]);
		Assert.Equal(-150.0, root["ratio"]);
		Assert.Equal("a\"bé\n", root["name"]);
		Assert.Equal(true, root["ok"]);
		Assert.Null(root["none"]);
		var list = (List<object>)root["list"];
		Assert.Equal(new object[] { 1L, new List<object>(), new Dictionary<string, object>(), false }, list);
		Assert.Equal(9007199254740993L, new JsonParser("9007199254740993", false).Parse());
	}

	[Fact]
	public void KeysMatchWithoutCaseOnlyWhenAsked()
	{
		var loose = (Dictionary<string, object>)new JsonParser("{\"Name\":1}", true).Parse();
		Assert.Equal(1L, loose["name"]);
		var strict = (Dictionary<string, object>)new JsonParser("{\"Name\":1}", false).Parse();
		Assert.False(strict.ContainsKey("name"));
	}

	[Theory]
	[InlineData("{\"a\" 1}", "':'", 5)]
	[InlineData("[1, 2", "',' or ']'", 5)]
	[InlineData("\"open", "'\"'", 5)]
	[InlineData("{\"a\":1} x", "end of text", 8)]
	[InlineData("[tru]", "a value", 1)]
	[InlineData("\"\\u12\"", "four hex digits", 3)]
	public void MalformedTextIsRefusedWithWhereAndWhat(string json, string expected, int at)
	{
		var error = Assert.Throws<FormatException>(() => new JsonParser(json, false).Parse());
		Assert.Equal("JSON: expected " + expected + " at " + at, error.Message);
	}
}
