/*
 * Holds object members by key; a missing key reads as null, because TryGetValue leaves the node
 * null.
 */
using System.Collections.Generic;

namespace NorraLin
{
	public class JSONClass : JSONNode
	{
		internal Dictionary<string, JSONNode> 	members 	= new Dictionary<string, JSONNode>();

		public override JSONNode this[string _key]
		{
			get { JSONNode node; members.TryGetValue( _key, out node ); return node; }
		}
	}
}
