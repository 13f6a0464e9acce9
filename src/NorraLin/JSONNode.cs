using System.Globalization;

namespace NorraLin
{
	/// <summary>
	/// A parsed JSON value. A missing key or index, and null, read as null.
	/// </summary>
	public abstract class JSONNode
	{
		public virtual JSONNode this[string _key] 	{ get { return null; } }
		public virtual JSONNode this[int _index] 	{ get { return null; } }

		public virtual string Value 				{ get { return string.Empty; } }

		public int AsInt
		{
			get
			{
				double number;
				double.TryParse( Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number );
				return (int)number;
			}
		}

		public static implicit operator string( JSONNode _node )
		{
			return _node == null ? null : _node.Value;
		}
	}
}
