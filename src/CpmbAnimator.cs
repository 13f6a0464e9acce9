using UnityEngine;

/// <summary>
/// Moves a banner part: anim 0 still, 1 pulses its scale, 2 bobs it up and down.
/// </summary>
public class CpmbAnimator : MonoBehaviour
{
	#region private variables

	private int 					anim;									// motion number given by the ad
	private Vector3 				basePos;								// place given by the ad
	private Vector3 				baseScale;								// scale given by the ad
	private float 					animTime;								// time since Init

	#endregion

	#region public functions

	/// <summary>
	/// Keeps the part's place and scale and starts its motion.
	/// </summary>
	public void Init( int _anim )
	{
		anim 			= _anim;
		basePos 		= transform.localPosition;
		baseScale 		= transform.localScale;
		animTime 		= 0;
	}

	#endregion

	#region private functions

	void Update()
	{
		animTime += Time.deltaTime;

		if( anim == 1 )
		{
			transform.localScale 		= baseScale * ( 1f + 0.1f * Mathf.Sin( animTime * 4f ) );
		}
		else if( anim == 2 )
		{
			transform.localPosition 	= basePos + new Vector3( 0, 2f * Mathf.Sin( animTime * 4f ), 0 );
		}
	}

	#endregion
}
