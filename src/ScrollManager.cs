/*
 * Keeps a fixed pool of lobby player rows and scrolls them with an NGUI scrollbar. Start clones
 * the row prefab max_entrys times, stacks the clones downward under one root and hooks ScrollPlist
 * to the scrollbar's change event. After that, rows are filled and freed in place rather than
 * created or destroyed. entrys_active_count tracks occupied rows and is kept in step by the add,
 * remove and clear methods here.
 */
using UnityEngine;

public class ScrollManager : MonoBehaviour {
	
	public GameObject sys;
	
	// pEntry - vars
	private mItem_PlayerEntry[] entrys_list;
	public mItem_PlayerEntry pfb_playerEntry;
	public mItem_PlayerEntry pfb_playerEntry_tx;
	public mItem_PlayerEntry pfb_playerEntry_rx;	
	/// <summary>
	/// Number of occupied rows; IsAnyEntrys reads it.
	/// </summary>
	private int entrys_active_count;
	public Transform pEntrysListRoot;
	public UIScrollBar slider_pEntrysList;
	public float entrys_t_destroy;		// entrys buffer - delta time
	private float entry_offset_x;		// entrys list scroll
	private float entrys_scroll_offset;	// entrys scrollbar
	private int entrys_buffer;			// entrys scroll area diff
	
	private int pEntrys_viewMax = 8;		// one screen view size
	public int max_entrys = 60;
	private float slider_size;			// scrollbar relative size/remaining size
	private float slider_snap;			// scrollbar offset snap size
	
	private float t_listScroll = 999f;	// listener
	
	private float entry_offset = 210f;    // @ Main letterbox
	private float entry_top_pos = 692f;  // @ Main letterbox
	
	void Start(){
		pfb_playerEntry.gameObject.SetActive(true);
		entrys_list = new mItem_PlayerEntry[max_entrys];
		
		// pass through all entrys, instantiate and push to list
		Vector3 pos = pfb_playerEntry.transform.localPosition;
		// The two offsets cancel, so the prefab sits at entry_top_pos.
		pos.y = entry_top_pos - entry_offset + entry_offset;		
		pfb_playerEntry.transform.localPosition = pos;
		
		for(int i = 0; i < entrys_list.Length; i++) {				
			GameObject newObj = (GameObject)Instantiate(pfb_playerEntry.gameObject, Vector3.zero, Quaternion.identity);
			newObj.SetActive(true);
			entrys_list[i] = newObj.GetComponent<mItem_PlayerEntry>();
			entrys_list[i].Init(sys, false, false);
			
			// Simplifies to entry_top_pos - (i + 1) * entry_offset: row 0 at 692 - 210 = 482, row
			// 1 at 272, and so on down.
			pos.y = entry_top_pos - (i+2)*entry_offset + entry_offset;
			
			// Parented before scale and position are set, so both are local to the list root.
			newObj.transform.parent = pEntrysListRoot;
			newObj.transform.localScale = Vector3.one;
			newObj.transform.localPosition = pos;
		}
		
		// scrollbar setup begin
		
		// scroll to the list start
		slider_pEntrysList.value = 0;
		// Run once before the listener is added, so bar size and root offset are right from the
		// start.
		ScrollPlist();
		
		// scroll changing dynamics listener
		EventDelegate.Add(
			slider_pEntrysList.onChange, 
			new EventDelegate.Callback(ScrollPlist)
		);
	}//
	
	//----------------------------------------- entrys
	public void EntryAddToBuffer(NetConnector.PlayerData p_data) {
		for(int i = 0; i < entrys_list.Length; i++) {
			// Fills the first free row. If all max_entrys rows are taken, the player isn't added
			// and the count stays the same.
			if(entrys_list[i].IsEmpty()) {
				entrys_list[i].AddPlayer(p_data);
				entrys_active_count++;
				break;
			}
		}				
	}//
	
	public void EntryRemoveFromBuffer(mItem_PlayerEntry pEntry) {
		pEntry.RemovePlayer(false);
		entrys_active_count--;
	}//
		
	//----------------------------------------- lobby		
	public void LobbyEntryRemoveSourceList(NetConnector.NetType n_type) {
		for(int i = 0; i < entrys_list.Length; i++) {
			if(!entrys_list[i].IsEmpty()) {
				
				if(entrys_list[i].player_data != null) {
					if(n_type == NetConnector.NetType.Tnet) {
						entrys_list[i].player_data.source_tnet = false;
					}
					
					if(n_type == NetConnector.NetType.Photon) {
						entrys_list[i].player_data.source_photon = false;
					}
						
					// A row can be listed by both TNet and Photon; it is freed only once neither
					// source lists it.
					if(!entrys_list[i].player_data.source_tnet && !entrys_list[i].player_data.source_photon) {
						EntryRemoveFromBuffer(entrys_list[i]);
					}
				}
			}
		}
	}//
	
	public void SetEntryBuisy(string uniq1, string uniq2, bool state) {
		for(int i = 0; i < entrys_list.Length; i++) {
			if(!entrys_list[i].IsEmpty()) {
				if(entrys_list[i].player_data != null) {
					// Matches either id, so both players of a pair are marked in one call.
					if(entrys_list[i].player_data.id_uniq == uniq1 || entrys_list[i].player_data.id_uniq == uniq2) {
						entrys_list[i].SetBuisyState(state);
					}
				}
			}				
		}		
	}//
	
	public mItem_PlayerEntry FindEntry(string uniq) {
		for(int i = 0; i < entrys_list.Length; i++) {
			// Checks every row that has player data and returns the first match, or null.
			if(entrys_list[i] != null && entrys_list[i].player_data != null && uniq == entrys_list[i].player_data.id_uniq) {
				return entrys_list[i];
			}
		}
		return null;
	}//
	
	// Entrys
	public bool IsAnyEntrys() {
		return entrys_active_count > 0;
	}//
	
	// reset all views to "free" state
	public void LobbyEntrysClear() {
		for(int i = 0; i < entrys_list.Length; i++) {
			// Passes true, unlike EntryRemoveFromBuffer, and the count is reset afterwards rather
			// than decremented per row.
			entrys_list[i].RemovePlayer(true);
		}
		entrys_active_count = 0;
	}//
	
	//-----------------------------------------	
	void Update () {
	}//
	
	public void ScrollPlist() {
		if(max_entrys > pEntrys_viewMax) {
			entrys_buffer = max_entrys - pEntrys_viewMax;
			
			// fixed size to scroll box size
			slider_size = 1f/((float)max_entrys/(float)pEntrys_viewMax);
			
			// fixed unit scroll size
			slider_snap = 1f/(entrys_buffer);
			
			entrys_scroll_offset = (slider_pEntrysList.value/slider_snap)*entry_offset;
			
			// dynamical scrollbar size
			slider_pEntrysList.barSize = slider_size;
		} else {
			// When every row fits, the bar is pinned full and the list stays at the top.
			slider_pEntrysList.value = 0;
			slider_pEntrysList.barSize = 1f;
			entrys_scroll_offset = 0f;
		}
		
		// Only the root's y changes; x is kept and z is set to 0.
		pEntrysListRoot.localPosition = new Vector3(pEntrysListRoot.localPosition.x, entrys_scroll_offset, 0f);
	}//
}//
