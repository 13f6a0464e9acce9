/*
 * Parses JSON by recursive descent into JSONClass, JSONArray and JSONData nodes. One position in
 * the text is passed by ref through every reader, so each one starts where the last stopped. Parse
 * reads a single value and then requires only white space to remain. Running past the end inside a
 * string raises an IndexOutOfRangeException, which Parse reports as a FormatException.
 */
using System;
using System.Globalization;
using System.Text;

namespace NorraLin
{
	public static class JSON
	{
		#region public functions

		/// <summary>
		/// Parses a JSON text; a FormatException when it is not JSON.
		/// </summary>
		public static JSONNode Parse( string _json )
		{
			int at = 0;
			try
			{
				JSONNode node = parseValue( _json, ref at );
				// Trailing text is refused: for "{} x" the object ends at 'x', which is not the
				// end of the text, so the throw below reports that position.
				if( next( _json, ref at ) == '\0' ) { return node; }
			}
			catch( IndexOutOfRangeException ) {}

			throw new FormatException( "JSON: unexpected text at " + at );
		}

		#endregion

		#region private functions

		// skips white space; the next char, or '\0' at the end
		static char next( string _s, ref int _at )
		{
			while( _at < _s.Length && char.IsWhiteSpace( _s[_at] ) ) { _at++; }
			return _at < _s.Length ? _s[_at] : '\0';
		}

		static void expect( string _s, ref int _at, char _c )
		{
			if( next( _s, ref _at ) != _c ) { throw new FormatException( "JSON: '" + _c + "' expected at " + _at ); }
			_at++;
		}

		static JSONNode parseValue( string _s, ref int _at )
		{
			char c = next( _s, ref _at );

			if( c == '{' || c == '[' )
			{
				JSONClass 	obj 	= new JSONClass();
				JSONArray 	array 	= new JSONArray();
				for( _at++; next( _s, ref _at ) != ( c == '{' ? '}' : ']' ); )
				{
					// Both containers are built but only one is filled, so their total count tells
					// whether an item came before and a comma is due; in "[1 2]" the '2' fails
					// this check.
					if( obj.members.Count + array.items.Count > 0 ) { expect( _s, ref _at, ',' ); }
					if( c == '[' )
					{
						array.items.Add( parseValue( _s, ref _at ) );
						continue;
					}
					string key = parseString( _s, ref _at );
					expect( _s, ref _at, ':' );
					obj.members[key] = parseValue( _s, ref _at );
				}
				_at++;
				return c == '{' ? (JSONNode)obj : array;
			}

			if( c == '"' )
			{
				return new JSONData( parseString( _s, ref _at ) );
			}

			int start = _at;
			// Any other value is a bare word of letters, digits and + - . kept as written; numbers
			// are only read later, for example by AsInt, and "null" becomes a null reference.
			while( _at < _s.Length && ( char.IsLetterOrDigit( _s[_at] ) || "+-.".IndexOf( _s[_at] ) >= 0 ) ) { _at++; }
			string word = _s.Substring( start, _at - start );
			return word == "null" ? null : new JSONData( word );
		}

		// reads a quoted string at _at, with its escapes
		static string parseString( string _s, ref int _at )
		{
			if( next( _s, ref _at ) != '"' ) { throw new FormatException( "JSON: string expected at " + _at ); }
			StringBuilder text = new StringBuilder();

			for( _at++; _s[_at] != '"'; _at++ )
			{
				if( _s[_at] != '\\' )
				{
					text.Append( _s[_at] );
					continue;
				}

				char c = _s[++_at];
				if( c == 'u' )
				{
					text.Append( (char)int.Parse( _s.Substring( _at + 1, 4 ), NumberStyles.HexNumber ) );
					_at += 4;
				}
				else
				{
					int i = "bfnrt".IndexOf( c );
					// Other escaped characters, such as a quote, backslash or slash, are kept as
					// themselves.
					text.Append( i >= 0 ? "\b\f\n\r\t"[i] : c );
				}
			}
			_at++;
			return text.ToString();
		}

		#endregion
	}
}
