using UnityEngine;

public class CpmbButton : MonoBehaviour
{
	private CpmbManager cpmbMgr;
	private bool		startTouhHere;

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
		cencelHit();
	}
	
	void OnMouseDownHit()
	{
		startTouhHere = true;
	}
	
	void OnMouseUpHit()
	{
		if( startTouhHere)
		{
			performAction();
		}
	}
	
	void cencelHit()
	{
		startTouhHere = false;
	}
	
	public void performAction()
	{
		startTouhHere = false;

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
