using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

/// <summary>
/// The host's part: builds the manager, plays, shows an ad and clicks it as a player would.
/// Arguments: appID (demo), hideAd (false), the page's URL.
/// </summary>
public static class Example
{
	/// <summary>
	/// Builds the manager's object tree as its prefab does, and a main camera if there is none.
	/// </summary>
	public static CpmbManager build()
	{
		if( Camera.main == null )
		{
			new GameObject( "Main Camera" ).AddComponent<Camera>();
		}

		Transform root = new GameObject( "CpmbManager" ).transform;
		foreach( string name in "cpmb_adHolder cpmb_roundLoad cpmb_LoadText cpmb_loadBack cpmb_adBack cpmb_loadBar cpmb_cpmbButton cpmb_part cpmb_loadBarIn".Split( ' ' ) )
		{
			new GameObject( name ).transform.parent = name == "cpmb_loadBarIn" ? root.Find( "cpmb_loadBar" ) : root;
		}
		foreach( string name in new[] { "cpmb_adHolder", "cpmb_cpmbButton", "cpmb_part", "cpmb_loadBar/cpmb_loadBarIn" } )
		{
			find( root, name ).AddComponent<Renderer>();
		}

		find( root, "cpmb_adHolder" ).AddComponent<CpmbButton>();
		find( root, "cpmb_cpmbButton" ).AddComponent<CpmbButton>();
		find( root, "cpmb_part" ).AddComponent<CpmbAnimator>();
		return root.gameObject.AddComponent<CpmbManager>();
	}

	public static GameObject find( Transform _root, string _path )
	{
		foreach( string name in _path.Split( '/' ) ) { _root = _root.Find( name ); }
		return _root.gameObject;
	}

	// a player's click
	public static void click( GameObject _target )
	{
		_target.SendMessage( "OnMouseDown" );
		_target.SendMessage( "OnMouseUp" );
	}

	static void Main( string[] _args )
	{
		Application.isPlaying 		= true;
		Application.absoluteURL 	= _args.Length > 2 ? _args[2] : string.Empty;
		Transform 	root 			= build().transform;
		GameObject 	banner 			= find( root, "cpmb_adHolder" );
		bool 		finished 		= false;
		bool 		clicked 		= false;
		Stopwatch 	clock 			= Stopwatch.StartNew();
		float 		last 			= 0;

		CpmbManager.showAd( _args.Length > 0 ? _args[0] : "demo", () => { Console.WriteLine( "Callback: the ad has finished" ); finished = true; },
			_args.Length > 1 && bool.Parse( _args[1] ) );

		while( !finished )
		{
			Thread.Sleep( 16 );
			Engine.RunFrame( (float)clock.Elapsed.TotalSeconds - last );
			last += Time.deltaTime;

			if( banner.activeSelf && !clicked )
			{
				clicked = true;
				Console.WriteLine( "Clicking the banner, then the JalreVel button twice" );
				click( banner );
				click( find( root, "cpmb_cpmbButton" ) );
				click( find( root, "cpmb_cpmbButton" ) );
			}
		}

		CpmbManager.removeAd();
		Console.WriteLine( "Ad removed" );
	}
}
