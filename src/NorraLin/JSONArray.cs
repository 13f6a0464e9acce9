/*
 * Holds array items in order; an index outside 0 to Count-1 reads as null instead of throwing.
 */
using System.Collections.Generic;

namespace NorraLin
{
	public class JSONArray : JSONNode
	{
		internal List<JSONNode> 		items 			= new List<JSONNode>();

		public override JSONNode this[int _index]
		{
			get { return _index >= 0 && _index < items.Count ? items[_index] : null; }
		}
	}
}
