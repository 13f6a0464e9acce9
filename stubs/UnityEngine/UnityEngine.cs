// Stand-in for the Unity engine, not the engine: what this project's scripts and example call, and a
// frame loop (Engine.RunFrame). It draws nothing; position and rotation are those of root objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class ExecuteInEditModeAttribute : Attribute {}

	public class Object
	{
		public string name;
		internal bool destroyed;

		// as in the engine, a destroyed object compares equal to null
		static bool gone( Object _o ) => _o is null || _o.destroyed;
		public static bool operator ==( Object _a, Object _b ) => ReferenceEquals( _a, _b ) || gone( _a ) && gone( _b );
		public static bool operator !=( Object _a, Object _b ) => !( _a == _b );
		public override bool Equals( object _o ) => this == _o as Object;
		public override int GetHashCode() => base.GetHashCode();

		/// <summary>
		/// Destruction is immediate in this stub: the object is flagged, detached and its children
		/// destroyed at once, unlike Unity, which delays destruction until after the current Update
		/// loop.
		/// </summary>
		public static void Destroy( Object _o )
		{
			if( _o is null ) { return; }
			_o.destroyed = true;
			if( _o is GameObject g )
			{
				g.transform.detach();
				g.components.ForEach( c => c.destroyed = true );
				g.transform.children.ToList().ForEach( t => Destroy( t.gameObject ) );
			}
		}

		/// <summary>
		/// Only a GameObject can be copied in this stub, and any other Object fails the cast,
		/// unlike Unity, which accepts any Object.
		/// </summary>
		public static Object Instantiate( Object _original ) => ( (GameObject)_original ).copy( _original.name + "(Clone)" );

		public static void DontDestroyOnLoad( Object _o ) {}	// one scene, never unloaded
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public Renderer renderer => gameObject.renderer;
		public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
		public void SendMessage( string _method ) => gameObject.SendMessage( _method );

		internal void copy( GameObject _to )
		{
			Component c = (Component)MemberwiseClone();
			c.gameObject = _to;
			_to.components.Add( c );
			if( c is MonoBehaviour m ) { m.started = false; }
			if( c is Renderer r ) { r.material = (Material)r.material.copy(); }
		}
	}

	public class MonoBehaviour : Component
	{
		internal bool started;

		public Coroutine StartCoroutine( IEnumerator _routine )
		{
			Coroutine c = new Coroutine { owner = this, routine = _routine };
			if( c.step() ) { Engine.coroutines.Add( c ); }
			return c;
		}

		public void StopAllCoroutines() => Engine.coroutines.RemoveAll( c => c.owner == this );

		internal void call( string _method ) => GetType().GetMethod( _method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic )
			?.Invoke( this, BindingFlags.DoNotWrapExceptions, null, null, null );
	}

	public class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;

		// to the next yield, false once ended; a yielded WWW waits for its download
		internal bool step()
		{
			try { return !owner.destroyed && ( routine.Current is WWW w && !w.isDone || routine.MoveNext() ); }
			catch( Exception e ) { Console.WriteLine( e ); return false; }
		}
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		public bool activeSelf { get; private set; } = true;
		public Transform transform { get; }
		public Renderer renderer => GetComponent<Renderer>();

		public GameObject( string _name )
		{
			name = _name;
			transform = new Transform { gameObject = this };
			components.Add( transform );
			Transform.roots.Add( transform );
		}

		/// <summary>
		/// Only the flag changes in this stub; Unity also calls OnEnable or OnDisable on the
		/// object's scripts.
		/// </summary>
		public void SetActive( bool _value ) => activeSelf = _value;
		public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

		// runs the script's Awake, as the engine does
		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T { gameObject = this };
			components.Add( c );
			if( c is MonoBehaviour m && Engine.runs( m ) ) { m.call( "Awake" ); }
			return c;
		}

		// calls the method by name on each script of this object
		public void SendMessage( string _method ) => components.OfType<MonoBehaviour>().ToList().ForEach( m => m.call( _method ) );

		/// <summary>
		/// Only root objects are searched in this stub, and the name is not split as a path, unlike
		/// Unity, which searches the whole scene and accepts paths with '/'.
		/// </summary>
		public static GameObject Find( string _name ) => Transform.roots.Find( t => t.gameObject.name == _name && t.gameObject.activeSelf )?.gameObject;

		internal GameObject copy( string _name )
		{
			GameObject g = new GameObject( _name ) { activeSelf = activeSelf };
			components.Skip( 1 ).ToList().ForEach( c => c.copy( g ) );
			transform.children.ForEach( t => t.gameObject.copy( t.gameObject.name ).transform.parent = g.transform );
			return g;
		}
	}

	public class Transform : Component
	{
		internal static List<Transform> roots = new List<Transform>();
		internal List<Transform> children = new List<Transform>();
		Transform parentTransform;

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		public Vector3 position { get => localPosition; set => localPosition = value; }
		public Quaternion rotation { get => localRotation; set => localRotation = value; }
		public Vector3 forward => rotation * new Vector3( 0, 0, 1 );

		public Transform parent
		{
			get => parentTransform;
			set { detach(); parentTransform = value; ( value is null ? roots : value.children ).Add( this ); }
		}

		internal void detach() => ( parentTransform is null ? roots : parentTransform.children ).Remove( this );

		/// <summary>
		/// Only a direct child's name matches in this stub, unlike Unity, where Transform.Find also
		/// follows a path such as "a/b".
		/// </summary>
		public Transform Find( string _name ) => children.Find( t => t.gameObject.name == _name );
	}

	public class Camera : Component
	{
		/// <summary>
		/// Any camera on an active object counts in this stub, unlike Unity, which returns the
		/// first enabled camera tagged "MainCamera".
		/// </summary>
		public static Camera main => Engine.active().Select( g => g.GetComponent<Camera>() ).FirstOrDefault( c => c != null );
	}

	public class Renderer : Component
	{
		public Material material = new Material();
	}

	public class Material : Object
	{
		public Texture2D mainTexture;
		public Vector2 mainTextureScale = Vector2.one;
		public Vector2 mainTextureOffset;

		internal object copy() => MemberwiseClone();
	}

	public class Texture2D : Object {}	// no pixels; named after the URL it came from

	public record struct Vector2( float x, float y )
	{
		public static Vector2 one => new Vector2( 1, 1 );
	}

	public record struct Vector3( float x, float y, float z )
	{
		public static Vector3 one => new Vector3( 1, 1, 1 );
		public static Vector3 operator +( Vector3 _a, Vector3 _b ) => new Vector3( _a.x + _b.x, _a.y + _b.y, _a.z + _b.z );
		public static Vector3 operator *( Vector3 _a, float _f ) => new Vector3( _a.x * _f, _a.y * _f, _a.z * _f );
	}

	public record struct Quaternion( float x, float y, float z, float w )
	{
		public static Quaternion identity => new Quaternion( 0, 0, 0, 1 );

		// degrees, turned about z, then x, then y
		public static Quaternion Euler( float _x, float _y, float _z ) => turn( 0, 1, 0, _y ) * turn( 1, 0, 0, _x ) * turn( 0, 0, 1, _z );

		static Quaternion turn( float _x, float _y, float _z, float _degrees )
		{
			float s = MathF.Sin( _degrees * MathF.PI / 360 );
			return new Quaternion( _x * s, _y * s, _z * s, MathF.Cos( _degrees * MathF.PI / 360 ) );
		}

		public static Quaternion operator *( Quaternion _a, Quaternion _b ) => new Quaternion(
			_a.w * _b.x + _a.x * _b.w + _a.y * _b.z - _a.z * _b.y, _a.w * _b.y - _a.x * _b.z + _a.y * _b.w + _a.z * _b.x,
			_a.w * _b.z + _a.x * _b.y - _a.y * _b.x + _a.z * _b.w, _a.w * _b.w - _a.x * _b.x - _a.y * _b.y - _a.z * _b.z );

		public static Vector3 operator *( Quaternion _q, Vector3 _v )
		{
			Quaternion r = _q * new Quaternion( _v.x, _v.y, _v.z, 0 ) * new Quaternion( -_q.x, -_q.y, -_q.z, _q.w );
			return new Vector3( r.x, r.y, r.z );
		}
	}

	public static class Mathf
	{
		public static float Floor( float _f ) => MathF.Floor( _f );
		public static float Sin( float _f ) => MathF.Sin( _f );
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
	}

	public static class Application
	{
		public static bool isPlaying;							// set by the host: false is the editor
		public static string absoluteURL = string.Empty;		// the page's URL, set by the host
		public static void OpenURL( string _url ) => Console.WriteLine( "OpenURL: " + _url );	// no browser here
	}

	public static class Debug
	{
		public static void Log( object _message ) => Console.WriteLine( _message );
		public static void LogError( object _message ) => Console.WriteLine( "Error: " + _message );
	}

	// a real HTTP GET, through the standard proxy setting
	public class WWW
	{
		static readonly HttpClient client = new HttpClient();
		readonly string url;
		byte[] bytes = new byte[0];
		volatile bool done;

		public WWW( string _url )
		{
			url = _url;
			Task.Run( async () =>
			{
				try
				{
					using HttpResponseMessage r = await client.GetAsync( _url );
					bytes = await r.Content.ReadAsByteArrayAsync();
					if( !r.IsSuccessStatusCode ) { error = (int)r.StatusCode + " " + r.ReasonPhrase; }
				}
				catch( Exception e ) { error = e.Message; }
				done = true;
			} );
		}

		public bool isDone => done;
		public string error { get; private set; }
		public string text => Encoding.UTF8.GetString( bytes );
		public Texture2D texture => new Texture2D { name = url };
		public static string UnEscapeURL( string _s ) => WebUtility.UrlDecode( _s );
	}

	public static class Engine
	{
		internal static List<Coroutine> coroutines = new List<Coroutine>();

		internal static bool runs( MonoBehaviour _m ) => Application.isPlaying || _m.GetType().IsDefined( typeof( ExecuteInEditModeAttribute ) );

		internal static List<GameObject> active() => Transform.roots.SelectMany( tree ).ToList();

		static IEnumerable<GameObject> tree( Transform _t ) =>
			_t.gameObject.activeSelf ? _t.children.SelectMany( tree ).Prepend( _t.gameObject ) : Enumerable.Empty<GameObject>();

		// one frame: Start once, Update on active scripts, then coroutines; exceptions are printed
		public static void RunFrame( float _deltaTime )
		{
			Time.deltaTime = _deltaTime;
			foreach( MonoBehaviour m in active().SelectMany( g => g.components.OfType<MonoBehaviour>() ).Where( runs ).ToList() )
			{
				try
				{
					if( m.destroyed ) { continue; }
					if( !m.started ) { m.started = true; m.call( "Start" ); }
					m.call( "Update" );
				}
				catch( Exception e ) { Console.WriteLine( e ); }
			}
			coroutines.ToList().ForEach( c => { if( !c.step() ) { coroutines.Remove( c ); } } );
		}
	}
}
