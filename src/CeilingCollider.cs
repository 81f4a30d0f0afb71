/*
 * Places a wide, flat box collider whose underside sits at a configurable height and exposes the
 * first one found as a shared instance.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class CeilingCollider : MonoBehaviour {
	[SerializeField]
	public float height = 100f;
	BoxCollider boxcollider;

	private static CeilingCollider _instance;
	public static CeilingCollider Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<CeilingCollider>();
			}

			return _instance;
		}
	}
	public float Height{
		get{return height;}
	}


	// Use this for initialization
	void Awake () {
		boxcollider = GetComponent<BoxCollider> ();
		// Raising the center by half of localScale.y puts the unit-thick box's underside at
		// height: height 100 with scale 2 gives y 101.
		transform.position = Vector3.up * (height + transform.localScale.y/2);
		boxcollider.size = new Vector3 (10000f, 1f, 10000f);

		if (_instance == null)
		{
			_instance = this;
		} 
		else if (_instance != this)
		{
			Debug.LogWarning ("More than one CeilingColliders in scene!"); 
			// Removes only this component, leaving the GameObject and its BoxCollider in place.
			Destroy(this);
		}
	}
	
}
