/*
 * Cycles the attached UILabel through one, two, three and zero dots, advancing one step each time
 * more than 0.3 seconds have built up.
 */
using UnityEngine;

public class AnimatedDots : MonoBehaviour {

private UILabel lbl;

private float value;
	private int id;
	private string lText = string.Empty;	
	
	private float threshold = 0.3f;
	private int max_id = 3;
	
	// Use this for initialization
	void Start () {
		lbl = GetComponent<UILabel>();
	}
	
	// Update is called once per frame
	void Update () {
		
		value += Time.deltaTime;
		
		if(value > threshold)
		{
			value = 0f;
			lText = string.Empty;
			id++;
			
			if(id > max_id) id = 0;
			
			for(int i = 0; i < id; i ++)
			{
				lText += ".";
			}
			lbl.text = lText;
			
		}
	
	}
}
