using System;
using Xunit;

public class JsonHelperTests
{
	[Fact]
	public void UntypedArraysComeBackAsPlainValues()
	{
		object[] values = (object[])JsonHelper.DeserializeUntyped("[1, \"two\", [3.5], null]");
		Assert.Equal(1L, values[0]);
		Assert.Equal("two", values[1]);
		Assert.Null(values[3]);
		Assert.Equal(7L, JsonHelper.DeserializeUntyped("7"));
	}

	[Fact]
	public void FormatterIndentsOutsideStringsOnly()
	{
		string pretty = JsonHelper.GetInstance().ToIdentifier("{\"a\":[1,2],\"b\":\"x, {y}: \\\"z\\\"\"}");
		string nl = Environment.NewLine;
		Assert.Equal("{" + nl + "  \"a\": [" + nl + "    1," + nl + "    2" + nl + "  ]," + nl + "  \"b\": \"x, {y}: \\\"z\\\"\"" + nl + "}", pretty);
	}
}
