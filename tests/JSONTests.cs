/*
 * Checks JSON.Parse on an ad-like answer: escapes, numbers, nested objects and arrays, and null
 * and missing keys. It also checks that an unclosed string, a missing comma and trailing text each
 * throw FormatException.
 */
using System;
using NorraLin;
using Xunit;

public class JSONTests
{
	[Fact]
	public void parseReadsAnAdAnswer()
	{
		JSONNode n = JSON.Parse( "{ \"url\": \"a\\\"b\\\\c\\u0041\\n\", \"type\": 2, \"elements\": [ { \"image\": \"i0\" }, { \"pos\": \"1.5|-2\", \"anim\": 3 } ], \"off\": null }" );

		Assert.Equal( "a\"b\\cA\n", n["url"].Value );
		Assert.Equal( 2, n["type"].AsInt );
		Assert.Equal( "i0", n["elements"][0]["image"].Value );
		string pos = n["elements"][1]["pos"];
		Assert.Equal( "1.5|-2", pos );
		// The node turns into a string through the implicit conversion, and the test parses that
		// string itself.
		Assert.Equal( 3, int.Parse( n["elements"][1]["anim"] ) );
		Assert.Null( n["off"] );
		Assert.Null( n["missing"] );
		Assert.Null( n["elements"][2] );
	}

	[Theory, InlineData( "\"open" ), InlineData( "[1 2]" ), InlineData( "{} x" )]
	public void parseRefusesBrokenText( string _json )
	{
		Assert.Throws<FormatException>( () => JSON.Parse( _json ) );
	}
}
