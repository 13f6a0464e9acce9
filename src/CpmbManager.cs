/*
 * Shows a banner ad in front of the camera. showAd or showAdBridge turns on the loading visuals
 * and starts RequestAd, which fetches JSON and starts one LoadAd coroutine for the main image and
 * one for each extra part. Each finished download decrements adPartsToFinish, and once it drops
 * below one, makeAdVisible reveals the banner. Each frame, Update keeps the object at
 * cameraDistance along the camera's forward axis. In play mode, UpdatePlay also grows the top bar
 * for about 7.3 s, shrinks it, then invokes the callback and optionally calls reset. Awake must
 * run in play mode before showAd, because it sets cpmbm and looks up the child objects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using NorraLin;

[ExecuteInEditMode()]
public class CpmbManager : MonoBehaviour
{
	#region private variables

	private GameObject 				adHolder;								// parent object
	private GameObject 				adBack;									// plane just behind banner
	private Transform 				roundLoad;								// rotating loading indicator
	private GameObject 				loadText;								// loading text
	private GameObject 				loadBack;								// loading background
	private GameObject 				cpmbButton;								// activated JalreVel button
	private GameObject 				cpmbPart;								// column, item, etc.
	/// <summary>
	/// reset clears this and UpdatePlay sets it once the bar has shrunk to zero; while it is set,
	/// the shrink phase is skipped.
	/// </summary>
	private bool 					barHidden 			= true;				// is sliding bar hidden
	private GameObject				topBar;									// sliding bar above banner
	private GameObject				childBar;								// inner part of the sliding bar
	/// <summary>
	/// In play mode this is true from showAdBridge until reset. It gates parsing in RequestAd and
	/// the shrink phase. In edit mode, Update reuses it to track whether the loading visuals are
	/// shown.
	/// </summary>
	private bool 					adVisible 			= true;				// is ad becoming visible
	/// <summary>
	/// Grows by 1.5 per second up to 11 while loading, then restarts at 1 and falls by 5 per second
	/// to 0, which takes 0.2 s.
	/// </summary>
	private float 					barValue;								// sliding bar internal value
	private string					appID;

	private List<GameObject>		adParts 			= new List<GameObject>();
																			// game objects holding the banner parts
	private bool 					hideAd 				= true;				// remove loaded texture and hide everything
	private bool 					adInProgress;							// is banner loading
	private bool 					adLoaded;								// has banner loaded
	private int 					adPartsNeed;							// how many parts are there
	/// <summary>
	/// Set from the JSON "type" value; each successful LoadAd takes one off. For type 3, the main
	/// image plus two parts must arrive before the count reaches 0.
	/// </summary>
	private int 					adPartsToFinish;						// to keep track on the main file and all banner parts and check if all are loaded
	private string					adURL 				= string.Empty;
	private string 					sdkVer 				= "0.02";
	private string					domain 				= string.Empty;
	private OnFinishEvent 			CallbackFunction;
	private bool					cpmbButtonOpened;
	private float					cpmbButtonTimer;
	/// <summary>
	/// Reused every frame so Update does not build a new vector.
	/// </summary>
	private Vector3					adScaleVec = Vector3.one;
	private float					spinTimer;
	private float					spinAngle;

	public delegate void OnFinishEvent();

	#endregion

	#region public variables

	public Camera					_camera;

	/// <summary>
	/// The camera distance.
	/// </summary>
	public float 					cameraDistance 		= 50f;

	/// <summary>
	/// Set this value to make banner smaller or bigger
	/// </summary>
	public float 					adScale 			= 1f;

	public bool 					dontDestroyOnLoad 	= true;
	public bool 					hideJalreVel 			= false;

	#endregion

	#region private functions

	void Awake()
	{
		// A second manager destroys its own GameObject, so only the first one survives.
		if( _instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}
		
		_instance = this;
		
		if( dontDestroyOnLoad )
		{
			DontDestroyOnLoad( gameObject );
		}
		
		// In edit mode Awake stops here, so cpmbm stays unset and the child lookups and reset do
		// not run.
		if( !Application.isPlaying )
		{
			return;
		}

		Debug.Log( "JalreVel v" + sdkVer + " initialized" );

		cpmbm = this;

		transform.position 	= new Vector3( Mathf.Floor( transform.position.x ),  Mathf.Floor( transform.position.y ),  Mathf.Floor( transform.position.z ) );

		// Children are found by exact name. If one is missing, transform.Find returns null and the
		// .gameObject access throws.
		adHolder 			= transform.Find( "cpmb_adHolder" ).gameObject;
		roundLoad 			= transform.Find( "cpmb_roundLoad" );
		loadText 			= transform.Find( "cpmb_LoadText" ).gameObject;
		loadBack 			= transform.Find( "cpmb_loadBack" ).gameObject;
		adBack 				= transform.Find( "cpmb_adBack" ).gameObject;
		topBar 				= transform.Find( "cpmb_loadBar" ).gameObject;
		childBar			= topBar.transform.Find( "cpmb_loadBarIn" ).gameObject;
		cpmbButton 			= transform.Find( "cpmb_cpmbButton" ).gameObject;
		cpmbPart 			= transform.Find( "cpmb_part" ).gameObject;

		getDomain();
		reset();
	}

	void reset()
	{
		if( !Application.isPlaying ) { return; }
		
		StopAllCoroutines();
		adInProgress 		= false;
		adLoaded 			= false;
		adVisible 			= false;

		adHolder.renderer.material.mainTextureScale = new Vector2( 9, 7 );
		// The downloaded texture is destroyed explicitly, not just dropped, so its memory is freed
		// before the next showing.
		Destroy( adHolder.renderer.material.mainTexture );
		adHolder.renderer.material.mainTexture 		= null;
		adHolder.SetActive( false );
		roundLoad.gameObject.SetActive( false );
		loadText.SetActive( false );
		loadBack.SetActive( false );
		topBar.SetActive( false );
		cpmbButton.SetActive( false );
		cpmbPart.SetActive( false );
		adBack.SetActive( false );

		cpmbButtonOpened = false;
		cpmbButtonTimer  = 0f;
		adPartsToFinish = 0;
		adPartsNeed 	= 0;

		if( adParts.Count > 0)		// remove ad parts if any
		{
			for( int i = 0; i < adParts.Count; i++ )
			{
				GameObject temp = adParts[i];
				Destroy( temp.renderer.material.mainTexture );
				Destroy( temp );
			}

			while( adParts.Count > 0 )
			{
				adParts.RemoveAt( 0 );
			}
		}

		hideAd 				= true;
		barValue 			= 0;
		// Cleared so that the next showing can run the shrink phase again.
		barHidden 			= false;
	}

	public void getDomain()
	{
		bool 		fail 				= false;
		string 		pageURL 			= Application.absoluteURL;

		// When no page URL is available, a fixed fallback URL is parsed instead.
		if ( pageURL == string.Empty )
		{
			pageURL = "http://sub.test.com/mail/u/0/#inbox";	
		}

		string[] 	splittedDomain 		= null;

		if( pageURL.Contains("https://") )
		{
			splittedDomain = pageURL.Split( new string[] { "https://" }, System.StringSplitOptions.None );
		}
		else if( pageURL.Contains("http://") )
		{
			splittedDomain = pageURL.Split( new string[] { "http://" }, System.StringSplitOptions.None );
		}
		else
		{
			fail = true;
		}

		// if domain was read
		if( !fail )
		{
			string[] hostParts = splittedDomain[1].Split( new string[] { "/" }, System.StringSplitOptions.None );
			domain = hostParts[0];
		}
	}

	#endregion

	#region public functions

	/// <summary>
	/// Shows the ad.
	/// </summary>
	/// <param name="_appID">the app ID</param>
	/// <param name="_CallbackFunction">what method to call back when timer runs out</param>
	/// <param name="_hideAd">if TRUE it will remove loaded content when timer runs out</param>
	public static void showAd( string _appID, OnFinishEvent _CallbackFunction, bool _hideAd )
	{
		// Uses cpmbm, which only Awake sets in play mode, so calling this before then dereferences
		// null.
		cpmbm.showAdBridge( _appID, _CallbackFunction, _hideAd );
	}

	/// <summary>
	/// Removes the ad.
	/// </summary>
	public static void removeAd()
	{
		// Finds the manager by its GameObject name rather than through cpmbm, so that object must
		// be named "CpmbManager".
		GameObject.Find( "CpmbManager" ).GetComponent<CpmbManager>().removeAdBridge();
	}
	
	public void removeAdBridge()
	{
		reset();
	}
	
	public void showAdBridge( string _appID, OnFinishEvent _CallbackFunction, bool _hideAd )
	{
		// Both checks return before any state changes, so a rejected call leaves the previous ad
		// untouched.
		if( string.IsNullOrEmpty( _appID ) )
		{
			Debug.LogError( "JalreVel: appID is null" );
			return;
		}
		
		if( _CallbackFunction == null )
		{
			Debug.LogError( "JalreVel: CallbackFunction is null" );
			return;
		}

		appID 					= _appID;
		CallbackFunction 		= _CallbackFunction;
		hideAd 					= _hideAd;
		
		// The main image stays hidden until makeAdVisible, even after its texture arrives.
		adHolder.SetActive( false );
		adBack.SetActive( true );
		roundLoad.gameObject.SetActive( true );
		loadText.SetActive( true );
		loadBack.SetActive( true );
		topBar.SetActive( true );
		cpmbButton.SetActive( true );
		
		// This is the collapsed button layout; UpdatePlay restores the same three values when the
		// expanded button times out.
		cpmbButton.transform.localScale 					= new Vector3( 1.408f, 0.68f, 1.6f );
		cpmbButton.transform.localPosition 					= new Vector3( 137.5f, -76.5f, -0.5f );
		cpmbButton.renderer.material.mainTextureScale 		= new Vector2( 0.11f, 0.25f );
		
		adInProgress 			= true;
		adLoaded 				= false;
		adVisible 				= true;
		
		StartCoroutine( RequestAd() );
	}

	#endregion

	#region private functions

	IEnumerator RequestAd()
	{
		WWW _www = new WWW( "http://jalrevel.example/api/show?app_id=" + appID + "&v=" + sdkVer + "&domain=" + domain );
	
		// Suspends the coroutine until the request finishes or fails.
		yield return _www;
		
		if ( string.IsNullOrEmpty( _www.error ) )
		{
			// A response that arrives after reset has cleared adVisible is ignored.
			if( adVisible )
			{
				if( string.IsNullOrEmpty( _www.text ) )
				{
					Debug.Log( "JalreVel server is probably down" );
					yield break;
				}
			
				JSONNode N = JSON.Parse( _www.text );

				// adClicked opens this link once the ad has loaded.
				adURL  = WWW.UnEscapeURL( N["url"].Value );

				// Element 0 is the main image; the position, rotation, scale and anim passed here
				// are not used for the main image. This coroutine runs only up to its first yield,
				// so it cannot decrement adPartsToFinish before the next line sets it.
				StartCoroutine( LoadAd( WWW.UnEscapeURL( N["elements"][0]["image"].Value ), true, Vector3.one, Quaternion.identity, Vector3.one, 0 ) );

				// "type" counts every image including the main one. For example, type 3 gives
				// adPartsNeed 2, which reads elements 1 and 2.
				adPartsToFinish = N["type"].AsInt;
				adPartsNeed 	= adPartsToFinish - 1;

				if( adPartsNeed > 0 )
				{
					for( int i = 0; i < adPartsNeed; i++ )
					{
						// generate position
						string pos = N["elements"][i + 1]["pos"];
						string[] splittedString = pos.Split( '|' );
						// "pos" is parsed as "x|y" with the invariant culture. z steps through
						// -0.4, -0.41, -0.42… so each part gets its own depth.
						Vector3 posVector = new Vector3( float.Parse( splittedString[0], CultureInfo.InvariantCulture ), float.Parse( splittedString[1], CultureInfo.InvariantCulture ), -0.4f - 0.01f * i );

						// generate scale
						string scale = N["elements"][i + 1]["scale"];
						splittedString 	= scale.Split( '|' );
						// "scale" is read as "x|z" with y fixed at 1, to match the part template
						// rotated 270° about X.
						Vector3 scaleVector = new Vector3( float.Parse( splittedString[0], CultureInfo.InvariantCulture ), 1, float.Parse( splittedString[1], CultureInfo.InvariantCulture ) );

						// generate anim
						int anim = int.Parse( N["elements"][i + 1]["anim"] );
	
						// The parsed anim value is handed to CpmbAnimator.Init on the new part.
						StartCoroutine( LoadAd( WWW.UnEscapeURL( N["elements"][i + 1]["image"].Value ), false, posVector, Quaternion.Euler( 270, 0, 0 ), scaleVector, anim ) );
					}
				}
			}
		}
		else
		{
			Debug.Log( "RequestAd Error: " + _www.error );
		}
	}

	/// <summary>
	/// The main image goes onto adHolder; every other image goes onto a clone of the cpmbPart
	/// template. A failed download only logs and does not decrement adPartsToFinish, so
	/// makeAdVisible is not reached for that showing.
	/// </summary>
	IEnumerator LoadAd( string _url, bool _mainImg, Vector3 _pos, Quaternion _rot, Vector3 _scale, int _anim )
	{
		WWW _www = new WWW( _url );
	
		yield return _www;
		
		if ( string.IsNullOrEmpty( _www.error ) )
		{
			if( _mainImg )
			{
				// Replaces the 9×7 tiling that reset sets, so the downloaded image shows once at
				// full size.
				adHolder.renderer.material.mainTextureScale 	= Vector2.one;
				adHolder.renderer.material.mainTexture 			= _www.texture;
				adHolder.SetActive( false );
			}
			else
			{
				GameObject part = Instantiate( cpmbPart ) as GameObject;
				part.SetActive( true );
				part.transform.parent 						= transform;
				part.transform.localPosition 				= _pos;
				part.transform.localRotation 				= _rot;
				part.transform.localScale 					= _scale;
				part.renderer.material.mainTexture 			= _www.texture;

				part.GetComponent<CpmbAnimator>().Init( _anim );

				// Kept inactive until makeAdVisible reveals all parts together.
				part.SetActive( false );

				adParts.Add( part );
			}

			adPartsToFinish--;
		
			// The count is checked for below one rather than equal to zero.
			if( adPartsToFinish < 1 )
			{
				makeAdVisible( true );
			}
		}
		else
		{
			Debug.Log( "LoadAd Error: " + _www.error );
		}
	}

	/// <summary>
	/// Marks the ad loaded and hides the spinner, text and back plane. loadBack and topBar are left
	/// alone, so the bar timer keeps running.
	/// </summary>
	void makeAdVisible( bool _visible )
	{
		adLoaded = true;
		
		adBack.SetActive( false );
		roundLoad.gameObject.SetActive( false );
		loadText.SetActive( false );
		adHolder.SetActive( _visible );

		if( adParts.Count > 0 )
		{
			for( int i = 0; i < adParts.Count; i++ )
			{
				adParts[i].SetActive( _visible );
			}
		}
	}

	void adClicked()
	{
		// Opens the link only after loading, and only if adURL parses as an absolute http or https
		// URI; the domain is appended as an extra query parameter.
		if( adLoaded && isWebURL( adURL ) )
		{
			Application.OpenURL( adURL + "&domain=" + domain );
		}
	}

	private static bool isWebURL( string _url )
	{
		System.Uri uri;
		return System.Uri.TryCreate( _url, System.UriKind.Absolute, out uri )
			&& ( uri.Scheme == System.Uri.UriSchemeHttp || uri.Scheme == System.Uri.UriSchemeHttps );
	}

	/// <summary>
	/// The first click widens the button; a second click while it is open opens the site.
	/// UpdatePlay collapses it again after 3 s, but only once the ad has loaded.
	/// </summary>
	void cpmbButtonClicked()
	{
		if( !cpmbButtonOpened )
		{
			cpmbButton.transform.localScale 					= new Vector3( 8.96f, 0.68f, 1.6f );
			cpmbButton.transform.localPosition					= new Vector3( 111.5f, -76.5f, -0.5f );
			cpmbButton.renderer.material.mainTextureScale 		= new Vector2( 0.7f, 0.25f );
			
			cpmbButtonOpened 									= true;
			cpmbButtonTimer 									= 0;
		}
		else
		{
			Application.OpenURL( "http://jalrevel.example" );
		}
	}

	// in edit mode it updates content visibility; position and scale follow the camera in both modes
	void Update()
	{
		// In edit mode, children are looked up again because Awake skipped the lookups. adVisible
		// makes each toggle of hideJalreVel apply only once, not every frame.
		if( !Application.isPlaying )
		{
			if( hideJalreVel )
			{
				if( adVisible )
				{
					roundLoad 		= transform.Find( "cpmb_roundLoad" );
					loadText 		= transform.Find( "cpmb_LoadText" ).gameObject;
					loadBack 		= transform.Find( "cpmb_loadBack" ).gameObject;
					adBack 			= transform.Find( "cpmb_adBack" ).gameObject;
					topBar 			= transform.Find( "cpmb_loadBar" ).gameObject;
					cpmbButton 		= transform.Find( "cpmb_cpmbButton" ).gameObject;
					
					adBack.SetActive( false );
					roundLoad.gameObject.SetActive( false );
					loadText.SetActive( false );
					loadBack.SetActive( false );
					topBar.SetActive( false );
					cpmbButton.SetActive( false );

					adVisible = false;
				}
			}
			else
			{
				if( !adVisible )
				{
					roundLoad 		= transform.Find( "cpmb_roundLoad" );
					loadText 		= transform.Find( "cpmb_LoadText" ).gameObject;
					loadBack 		= transform.Find( "cpmb_loadBack" ).gameObject;
					adBack 			= transform.Find( "cpmb_adBack" ).gameObject;
					topBar 			= transform.Find( "cpmb_loadBar" ).gameObject;
					cpmbButton 		= transform.Find( "cpmb_cpmbButton" ).gameObject;
					
					adBack.SetActive( true );
					roundLoad.gameObject.SetActive( true );
					loadText.SetActive( true );
					loadBack.SetActive( true );
					topBar.SetActive( true );
					cpmbButton.SetActive( true );

					adVisible = true;
				}
			}
		}
		else
		{
			UpdatePlay();
		}

		// Without an assigned camera, Camera.main is used.
		if( _camera != null )
		{
			transform.position 	= ( _camera.transform.position + _camera.transform.forward * cameraDistance );
			transform.rotation 	= _camera.transform.rotation;
		}
		else
		{
			transform.position 	= ( Camera.main.transform.position + Camera.main.transform.forward * cameraDistance );
			transform.rotation 	= Camera.main.transform.rotation;
		}

		// Clamped to keep transform.localScale from reaching zero or going negative.
		if( adScale < 0.0001f ) 
		{ 
			adScale 	= 0.0001f; 
		}

		adScaleVec.x 		= adScale;
		adScaleVec.y 		= adScale;
		adScaleVec.z 		= adScale;

		transform.localScale = adScaleVec;
	}

	void UpdatePlay()
	{
		if( adInProgress )
		{
			// At 1.5 per second, barValue reaches 11 after about 7.33 s, which ends the loading
			// phase.
			barValue += Time.deltaTime * 1.5f;
			if( barValue < 11 )
			{
				topBar.transform.localScale = new Vector3( barValue, 1, 1 );
				childBar.renderer.material.mainTextureScale = new Vector2( barValue, 1 );
				// The negative offset doubles with barValue, so the inner bar's texture scrolls as
				// it grows.
				childBar.renderer.material.mainTextureOffset = new Vector2( -barValue * 2f, 0 );
			}
			else
			{
				roundLoad.gameObject.SetActive( false );
				loadText.SetActive( false );
				adInProgress = false;
				loadBack.SetActive( false );
				// Restarting at 1 makes the shrink phase last 0.2 s at 5 per second.
				barValue = 1;
			}
		}
		
		if( !adInProgress && !barHidden && adVisible )
		{
			barValue -= Time.deltaTime * 5f;
			if( barValue > 0 )
			{
				topBar.transform.localScale = new Vector3( 11, barValue, 1 );
			}
			else
			{
				barHidden = true;
				topBar.transform.localScale = new Vector3( 0, 0, 0 );
				
				if( hideAd )
				{
					// reset runs before the callback, so the callback sees cleared state; reset
					// also clears adVisible, which stops the shrink phase from repeating.
					reset();
				}
				
				// showAdBridge refuses a null callback, so this is non-null after a successful
				// showAdBridge.
				CallbackFunction.Invoke();
			}
		}
		
		if( adInProgress && !adLoaded )
		{
			// Turns the spinner 45° every 0.05 s while loading is unfinished.
			spinTimer += Time.deltaTime;
			if( spinTimer > 0.05f ) 
			{ 
				spinTimer = 0;
				spinAngle += 45;
				roundLoad.localRotation = Quaternion.Euler( spinAngle, 90, 90 );
			}
		}
		
		if( adLoaded && cpmbButtonOpened )
		{
			cpmbButtonTimer += Time.deltaTime;
			// The expanded button collapses after 3 s.
			if( cpmbButtonTimer >= 3 )
			{
				cpmbButtonOpened = false;
				cpmbButtonTimer = 0;
				cpmbButton.transform.localScale = new Vector3( 1.408f, 0.68f, 1.6f );
				cpmbButton.transform.localPosition = new Vector3( 137.5f, -76.5f, -0.5f );
				cpmbButton.renderer.material.mainTextureScale = new Vector2( 0.11f, 0.25f );
			}
		}
	}

	#endregion

	#region singleton variables

	/// <summary>
	/// Unlike cpmbm, _instance is set in both edit and play mode, so the duplicate check works in
	/// the editor too.
	/// </summary>
	private static CpmbManager _instance 	= null;

	public static CpmbManager cpmbm 		= null;

	#endregion
}
