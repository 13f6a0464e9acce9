namespace NorraLin
{
	/// <summary>
	/// A string, number, true or false.
	/// </summary>
	public class JSONData : JSONNode
	{
		private string 					text;									// the string, or the literal as written

		public JSONData( string _text )
		{
			text = _text;
		}

		public override string Value 	{ get { return text; } }
	}
}
