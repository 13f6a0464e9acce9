using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

// one static engine world; the ad server stand-in on a free loopback port
public class ManagerTests
{
	/// <summary>
	/// Port 0 asks for any free loopback port, and the first listed URL becomes the proxy's
	/// address.
	/// </summary>
	static readonly Uri 		server 	= new Uri( AdServer.start( 0 ).Urls.First() );
	/// <summary>
	/// The proxy is one shared object, so a test can change its Address and every later request
	/// follows it.
	/// </summary>
	static readonly WebProxy 	proxy 	= new WebProxy( server );
	readonly StringWriter 		log 	= new StringWriter();
	CpmbManager 				manager;
	GameObject 					banner;
	GameObject 					button;
	bool 						finished;

	public ManagerTests()
	{
		HttpClient.DefaultProxy 	= proxy;
		Console.SetOut( log );
		Application.isPlaying 		= true;
		Application.absoluteURL 	= "https://games.example/play";
		// Number parsing that uses the current culture would read "1.5" differently here, so the
		// tests catch code that does not use the invariant culture.
		CultureInfo.CurrentCulture 	= new CultureInfo( "de-DE" );	// a comma decimal locale
		build();
	}

	void build()
	{
		// Destroy detaches the object from the roots, so Find stops returning it, and the loop
		// ends once no manager is left.
		for( GameObject old; ( old = GameObject.Find( "CpmbManager" ) ) != null; ) { UnityEngine.Object.Destroy( old ); }
		manager 	= Example.build();
		banner 		= manager.transform.Find( "cpmb_adHolder" ).gameObject;
		button 		= manager.transform.Find( "cpmb_cpmbButton" ).gameObject;
	}

	void show( string _appID, bool _hideAd )
	{
		CpmbManager.showAd( _appID, () => finished = true, _hideAd );
	}

	void run( Func<bool> _until )
	{
		// Runs at most 1000 frames of 0.1 s, sleeping 5 ms of real time each so downloads can
		// finish, and it never fails by itself; the assertions that follow decide.
		for( int i = 0; i < 1000 && !_until(); i++ ) { Engine.RunFrame( 0.1f ); Thread.Sleep( 5 ); }
	}

	T field<T>( string _name )
	{
		// GetField gives null for an unknown name, so a misspelt field name throws
		// NullReferenceException here.
		return (T)typeof( CpmbManager ).GetField( _name, BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( manager );
	}

	[Fact]
	public void startLogsAndKeepsOneManager()
	{
		Assert.Contains( "JalreVel v0.02 initialized", log.ToString() );
		// The second manager compares equal to null, so it was destroyed when it was added, while
		// cpmbm still holds the first one.
		Assert.True( Example.build() == null );
		Assert.Same( manager, CpmbManager.cpmbm );
	}

	[Theory, InlineData( false ), InlineData( true )]
	public void showAdShowsAnimatedPartsThenCallsBack( bool _hideAd )
	{
		show( "demo", _hideAd );
		run( () => banner.activeSelf );
		// The parts are copied into a new list so that the checks at the end still see them after
		// the manager has changed its own list.
		List<GameObject> parts = new List<GameObject>( field<List<GameObject>>( "adParts" ) );
		Assert.Equal( "http://jalrevel.example/img/blank.png", banner.renderer.material.mainTexture.name );
		Assert.Equal( 3, parts.Count );
		Assert.All( parts, p => Assert.True( p.activeSelf ) );

		// The parts are told apart only by their x position.
		Transform still = parts.Find( p => p.transform.localPosition.x == -100 ).transform;
		Transform pulse = parts.Find( p => p.transform.localPosition.x == 0 ).transform;
		Transform bob 	= parts.Find( p => p.transform.localPosition.x == 100 ).transform;
		Engine.RunFrame( 0.2f );
		Assert.Equal( new Vector3( -100, 20, -0.4f ), still.localPosition );
		Assert.Equal( new Vector3( 2, 1, 3 ), still.localScale );
		Assert.Equal( new Vector3( 1.5f, 1, 2 ), bob.localScale );
		Assert.Equal( Quaternion.Euler( 270, 0, 0 ), still.localRotation );
		Assert.NotEqual( 4f, pulse.localScale.x );
		// CpmbAnimator's pulse multiplies the base scale by 1 + 0.1·sin(4t), so a base of 4 stays
		// within 3.6 to 4.4.
		Assert.InRange( pulse.localScale.x, 3.6f, 4.4f );
		Assert.Equal( -10f, pulse.localPosition.y );
		Assert.NotEqual( 0f, bob.localPosition.y );
		// The bob adds 2·sin(4t) to y, so a base of 0 stays within -2 to 2.
		Assert.InRange( bob.localPosition.y, -2f, 2f );

		run( () => finished );
		Assert.True( finished );
		Assert.Equal( !_hideAd, banner.activeSelf );
		// With hideAd the banner ends hidden and every part compares equal to null, which means
		// they were destroyed; without it, both stay.
		Assert.Equal( _hideAd, parts.TrueForAll( p => p == null ) );
	}

	[Fact]
	public void showAdErrorPathsLog()
	{
		// An empty appID is logged as null, and neither refused call shows the button.
		show( "", false );
		CpmbManager.showAd( "demo", null, false );
		Assert.Contains( "Error: JalreVel: appID is null", log.ToString() );
		Assert.Contains( "Error: JalreVel: CallbackFunction is null", log.ToString() );
		Assert.False( button.activeSelf );

		// An unknown app ID gets an empty answer from the server, which the manager logs as the
		// server being down.
		show( "nobody", false );
		run( () => log.ToString().Contains( "JalreVel server is probably down" ) );
		Assert.False( banner.activeSelf );

		// Nothing is expected to listen on loopback port 1, so the request fails; the finally
		// restores the address for later tests.
		proxy.Address = new Uri( "http://127.0.0.1:1" );
		try
		{
			show( "demo", false );
			run( () => log.ToString().Contains( "RequestAd Error: " ) );
		}
		finally { proxy.Address = server; }
		Assert.False( banner.activeSelf );
	}

	[Fact]
	public void removeAdHidesAndDestroysTheAd()
	{
		show( "demo", false );
		run( () => banner.activeSelf );
		CpmbManager.removeAd();
		Assert.False( banner.activeSelf );
		Assert.Empty( field<List<GameObject>>( "adParts" ) );

		show( "demo", false );
		run( () => field<int>( "adPartsToFinish" ) > 0 );
		CpmbManager.removeAd();		// while the images download
		// Waiting for the banner should run out all 1000 frames, because removeAd during the
		// download must keep it hidden.
		run( () => banner.activeSelf );
		Assert.False( banner.activeSelf );
	}

	[Fact]
	public void bannerClickOpensTheAdOnceLoaded()
	{
		show( "demo", false );
		Example.click( banner );
		run( () => banner.activeSelf );
		// A press that leaves the banner before its release must not open anything.
		banner.SendMessage( "OnMouseDown" );
		banner.SendMessage( "OnMouseExit" );
		banner.SendMessage( "OnMouseUp" );
		Assert.DoesNotContain( "OpenURL", log.ToString() );

		Example.click( banner );
		Assert.Contains( "OpenURL: http://jalrevel.example/click?ad=demo&domain=games.example", log.ToString() );
	}

	[Fact]
	public void jalreVelButtonWidensOpensTheSiteAndNarrows()
	{
		show( "demo", false );
		run( () => banner.activeSelf );
		Example.click( button );
		// The first click only widens the button; the second opens the site, and a 3 s frame
		// brings it back to 1.408.
		Assert.Equal( 8.96f, button.transform.localScale.x );
		Assert.DoesNotContain( "OpenURL", log.ToString() );
		Example.click( button );
		Assert.Contains( "OpenURL: http://jalrevel.example" + Environment.NewLine, log.ToString() );
		Engine.RunFrame( 3f );
		Assert.Equal( 1.408f, button.transform.localScale.x );
	}

	[Fact]
	public void editModeHidesAndShowsTheLoadingParts()
	{
		// Edit mode means only ExecuteInEditMode scripts run; the manager is rebuilt in this mode,
		// and the finally restores play mode.
		Application.isPlaying = false;
		try
		{
			build();
			GameObject loadBar = manager.transform.Find( "cpmb_loadBar" ).gameObject;
			manager.hideJalreVel = true;
			Engine.RunFrame( 0 );
			Assert.False( loadBar.activeSelf );
			manager.hideJalreVel = false;
			Engine.RunFrame( 0 );
			Assert.True( loadBar.activeSelf );
		}
		finally { Application.isPlaying = true; }
	}

	[Fact]
	public void managerFollowsTheCameraAtItsDistanceAndScale()
	{
		Camera.main.transform.position = new Vector3( 0, 0, -10 );
		manager.adScale = 0;
		Engine.RunFrame( 0.1f );
		// The camera at z -10 faces +z with its identity rotation, so the manager sits 50 units
		// ahead of it at z 40.
		Assert.Equal( new Vector3( 0, 0, 40 ), manager.transform.position );
		// An adScale of 0 ends at 0.0001, not at 0.
		Assert.Equal( Vector3.one * 0.0001f, manager.transform.localScale );
	}

	[Theory]
	[InlineData( "https://games.example/play?x=1", "games.example" )]
	[InlineData( "http://sub.games.example/", "sub.games.example" )]
	[InlineData( "file:///play.html", "" )]
	public void startReadsTheDomainOfThePage( string _url, string _domain )
	{
		Application.absoluteURL = _url;
		build();
		// The domain is the host of absoluteURL, including subdomains, and a file URL gives an
		// empty domain.
		Assert.Equal( _domain, field<string>( "domain" ) );
	}
}
