/*
 * Animates one board piece appearing or disappearing by scaling its mesh and shadow toward a
 * target factor, then reports completion to the scene's BoardVisual. Animate sets the target and
 * spawns a smoke effect. When the target is positive, it also chooses between the 3D mesh and a
 * flat icon in the side's colour. Update then moves both scales at a fixed rate until they match
 * and calls OnPieceObjectDone with the target.
 */
using UnityEngine;

public class PieceObject : MonoBehaviour {

	public string type;
	public int side;

	bool animation_active;
	float animation_speed= 10;
	/// <summary>
	/// Target scale factor relative to the base scale: 1 is full size and 0 shrinks the piece to
	/// nothing.
	/// </summary>
	float animatin_target= 1;

	public Transform mesh;
	public Transform shadow;
	public Transform icon_W;
	public Transform icon_B;

	Vector3 shadow_scale= Vector3.zero;

	BoardVisual boardVisual;

	void Start () {
		// Base shadow scale, so the shadow target keeps its proportions.
		shadow_scale = shadow.localScale;
		boardVisual = GameObject.Find("_System").GetComponent<BoardVisual>();
	}

	void OnEnable () {
	}
	
	void Update () {
		if ( animation_active ){
			if ( mesh.localScale != animatin_target*Vector3.one ||
			    shadow.localScale != animatin_target*shadow_scale ){
				Vector3 scale = mesh.localScale;
				// At speed 10, shrinking from (1,1,1) to zero covers a distance of about 1.73 and
				// takes about 0.17 seconds.
				scale = Vector3.MoveTowards (scale, (Vector3.one*animatin_target), Time.deltaTime * animation_speed);
				mesh.localScale = scale;
				scale = shadow.localScale;
				scale = Vector3.MoveTowards (scale, shadow_scale*animatin_target, Time.deltaTime * animation_speed);
				shadow.localScale = scale;
			}else{
				animation_active= false;
				// Called once per animation, in the frame after both scales arrive.
				boardVisual.OnPieceObjectDone( animatin_target );
			}
		}
	}

	public void Animate( float dir ){
		animatin_target= dir;
		animation_active= true;

		//Create dust particles
		GameObject.Instantiate(
			boardVisual.pfb_fx_smokePuffs,
			transform.position,
			Quaternion.identity);

		if ( dir > 0){
			// Icons are turned to face the viewing side only in flat mode.
			if ( SessionManager.pref_cam_3dMode != 1 ) IconTurn( boardVisual.playMenuManager.dragMauseOrbit.viewside_current ); //0- white looks fwd 1- black looks frw
			IconMode( SessionManager.pref_cam_3dMode==1, side );
		}
	}

	public void IconMode( bool mode_3d, int _side ){
		mesh.gameObject.SetActive( mode_3d);
		shadow.gameObject.SetActive( mode_3d);
		// In flat mode exactly one icon, matching the piece's side, is shown; in 3D both icons are
		// hidden.
		if ( mode_3d==false) {
			if ( _side == SessionManager.WHITE ){
				icon_W.gameObject.SetActive( !mode_3d );
				icon_B.gameObject.SetActive( false );
			}else{
				icon_W.gameObject.SetActive( false );
				icon_B.gameObject.SetActive( !mode_3d );
			}
		}else{
			icon_W.gameObject.SetActive( false);
			icon_B.gameObject.SetActive( false );
		}
	}

	public void IconTurn(int side ){
		transform.localEulerAngles= Vector3.zero;
		Vector3 v= Vector3.zero;
		// Side 1 turns both icons 180 degrees around Y; any other value leaves them at 0.
		if ( side == 1){
			v.y= 180;
		}else{
			v.y= 0;
		}
		icon_W.localEulerAngles= v;
		icon_B.localEulerAngles= v;
	}

}
