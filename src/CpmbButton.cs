/*
 * Turns mouse input on a child object of a CpmbManager into an action. A press arms a flag,
 * leaving the collider disarms it, and a release while armed runs performAction, which sends a
 * message chosen by the object's name.
 */
using UnityEngine;

public class CpmbButton : MonoBehaviour
{
	private CpmbManager cpmbMgr;
	private bool		startTouchHere;

	void Start()
	{
		cpmbMgr = transform.parent.GetComponent<CpmbManager>();
	}

	void OnMouseDown()
	{
		OnMouseDownHit();
	}

	void OnMouseUp()
	{
		OnMouseUpHit();
	}

	void OnMouseExit()
	{
		cancelHit();
	}
	
	void OnMouseDownHit()
	{
		startTouchHere = true;
	}
	
	void OnMouseUpHit()
	{
		// A release counts only if the press began on this object and the pointer has not left it
		// since.
		if( startTouchHere)
		{
			performAction();
		}
	}
	
	void cancelHit()
	{
		startTouchHere = false;
	}
	
	public void performAction()
	{
		startTouchHere = false;

		if( gameObject.name == "cpmb_adHolder" )
		{
			CpmbManager.cpmbm.SendMessage( "adClicked" );
		}

		if( gameObject.name == "cpmb_cpmbButton" )
		{
			cpmbMgr.SendMessage( "cpmbButtonClicked" );
		}
	}
}
