using UnityEngine;

public class PlayManager : MonoBehaviour {

	/// <summary>
	/// This defaults to white until something assigns it.
	/// </summary>
	public static int player1_side= SessionManager.WHITE;

	void Awake () {}

	// Update is called once per frame
	void Update () {
	
	}


}
