/*
 * Keeps one persistent TNet client connected to a chosen server port and channel, and reports
 * lobby membership to NetConnector. Awake makes the first instance the singleton and starts a
 * background lookup of the external address. Update polls every two seconds and calls Connect,
 * which either connects to the resolved endpoint or starts a thread that resolves the server host
 * name. SetConnection and SwichToBackup change the target port and channel and then disconnect, so
 * the next poll reconnects with the new settings. TNet callbacks join the channel after connecting
 * and forward player join and leave events while the target channel has the lobby value.
 */
using UnityEngine;
using TNet;
using System.Threading;
using System.Net;
using System.Net.Sockets;


public class NetworkManager : MonoBehaviour
{
	public bool suspend = false;
	
	public static NetworkManager instance;
	
	private static int server_main_port = 6227;
	private static int server_backup_port = 6827;
	private static int server_automach_port = 6127;
	
	public int connection_fails = 0;
	public string server_ip;
	private static int[] server_GamePorts;
	
	private bool server_master_alive = false;
	private bool using_reseved = false;
	
	public int server_port;	
	
	public bool status_online = false;
	private static int channel_to_join = (int)channels.AIcloud;

	public enum channels
	{
		Lobby = 1,
		AIcloud = 3,
		BACKUP = 4,
		/// <summary>
		/// Automach shares the value 1 with Lobby, so every comparison against Lobby below is also
		/// true when the automatch channel is the target.
		/// </summary>
		Automach = 1,
		OnlineGame = 2
	};
	
	private const float conn_interval = 2.0f;
	private static float conn_check_time = -999.0f;
	public static float conn_ok_time = 0.0f;
	
	private float awake_time = 0.0f;
	
	private bool server_using_backup = false;
	
	private string server_main_ip = "game-server.example";
	private string server_backup_ip = "game-server.example";
	
	public string ip_endpoint = string.Empty;
	public string ip_local    = string.Empty;
	
	//do not call Connect() until at least x sec has passed
	private float delay_startup = 0.3f;
	
	private float ip_delay     = 0.0f;
	public float timer_register = 9999.0f;

	private Thread _thread_UpdateEndpoint;
	private Thread _thread_IpLoaclUpdate;
	private bool _thread_UpdateEndpoint_started = false;

	void Awake() 
	{
		// Any later copy destroys itself at once, which keeps the static instance and the ports
		// table set by the first one.
		if (instance) 
			DestroyImmediate(gameObject);
		else
		{		
			DontDestroyOnLoad(gameObject);
			instance = this;
			server_GamePorts = new int[]{6327, 6427, 6527, 6627, 6727};
			
			_thread_UpdateEndpoint = new Thread(UpdateIPEndpoint);
			_thread_IpLoaclUpdate = new Thread(UpdateIPLocal);
			_thread_IpLoaclUpdate.Start();
		}
	}

	void UpdateIPEndpoint()
	{
		Debug.Log("UpdateIPEndpoint START");
		_thread_UpdateEndpoint_started = true;
		// The DNS lookup is retried every 500 ms until one succeeds. The flag set above stops
		// Connect from starting a second resolver in the meantime, and it is cleared on exit so
		// that a later cleared ip_endpoint can start a new one.
		while( ip_endpoint == string.Empty)
		{
			try
			{
				System.Net.IPHostEntry address = Dns.GetHostEntry(server_main_ip);
				ip_endpoint = address.AddressList[0].ToString();
				SessionManager.SetLogScreen("IP_ENDPOINT:" + ip_endpoint);
			}
			catch (System.Exception)
			{
			}
			Thread.Sleep(500);
		}
		_thread_UpdateEndpoint_started = false;
		Debug.Log("UpdateIPEndpoint END " + server_main_ip + " " + ip_endpoint);
	}
	
	void UpdateIPLocal()
	{
		ip_local = TNet.Tools.externalAddress.ToString();
		SessionManager.SetIP( ip_local );
		Thread.Sleep(1500);
	}

	void Update()
	{
		ip_delay       += Time.deltaTime;
		timer_register += Time.deltaTime;
		
		awake_time += Time.deltaTime;
		
		if( awake_time > delay_startup )
		{
			if( NetConnector.instance.GetConnectionType() != NetConnector.ConnectionType.DISCONNECTED && !suspend )
			{
				// conn_check_time is reset only on the disconnected branch, so the two-second
				// spacing throttles only reconnect attempts. While connected, this block runs
				// every frame and keeps status_online in step with the joined channel.
				if( Time.time - conn_check_time > conn_interval )
				{
					if( !TNManager.isConnected )
					{
						status_online = false;
						conn_check_time = Time.time;
						Connect();
					}
					else
					{
						connection_fails = 0;
						if( TNManager.channelID != channel_to_join )
						{
							status_online = false;
							
							if( !TNManager.isJoiningChannel )
								TNManager.JoinChannel(channel_to_join, null, true, 9999, "");
						}
						else
							status_online = true;
					}
				}
			}
			else
			{
				if( TNManager.isConnected ) TNManager.Disconnect();
				status_online = false;
			}
		
			// Setting ip_delay to -999 makes this fire once. It fires again only after the timer
			// climbs back past 2 s, about 1001 s later.
			if( SessionManager.IpAwait() && ip_delay > 2.0f )
			{
				ip_delay = -999.0f;
				SessionManager.SetIP(string.Empty);
			}
		}
	}

	public void SwichToBackup( bool reload )
	{
		Debug.Log ("SwichToBackup TN");
		if( !server_using_backup )
		{
			server_using_backup = true;
			ip_endpoint = string.Empty;
			TNManager.Disconnect();
			if(!reload)
			{
				server_ip = server_backup_ip;
				server_port = server_backup_port;
				channel_to_join = (int)channels.BACKUP;
			}
		}
	}

	public void SetConnection( int channel, int port_id, string p_name )
	{
		// After the decrement, an input of -1 selects the main port, -2 selects the automatch
		// port, and 1 to 5 index the five game ports. For example, 3 becomes index 2, which is
		// port 6527. Any other input falls outside the array.
		port_id--;
		//standard port connection
		if( port_id == -2 ) server_port = server_main_port;
		else
		//auto match (MMG server)
		if( port_id == -3 ) server_port = server_automach_port;
		else
		//game game_online
		server_port = server_GamePorts[port_id];

		channel_to_join = channel;
		
		server_ip = server_main_ip;
		server_using_backup = false;
		
		TNManager.playerName = p_name;
		TNManager.Disconnect();
	}

	private void Connect()
	{

		// An empty endpoint means resolution has not finished, so connecting waits for a later
		// poll after the thread fills it in.
		if( ip_endpoint != string.Empty )
		{
			if (!TNManager.isConnected && !TNManager.isTryingToConnect)
			{
				TNManager.Connect(ip_endpoint, server_port);
			}
		}
		else
		{
			if( !_thread_UpdateEndpoint_started )
			{
				_thread_UpdateEndpoint = new Thread(UpdateIPEndpoint);
				_thread_UpdateEndpoint.Start();
			}
		}
	}

	public void Disconnect()
	{
		Debug.Log ("Disconnect()");
		TNManager.Disconnect();
	}

	// Return a list of players in the lobby.
	public string[] LobbyPlayersGet()
	{
		// Returns null rather than an empty array when the client is not in the lobby or no
		// players are listed.
		string[] sources = null;
		if ( TNManager.isInChannel && TNManager.channelID == (int)channels.Lobby )
		{
			int size = TNManager.players.size;
			
			if( size > 0 )
			{
				sources = new string[size];
				for (int i = 0; i < size; ++i) sources[i] = TNManager.players[i].name;
			}
		}
		return sources;
	}
	
	
	
	// TNET 2.0 RPC events
	void OnNetworkConnect (bool result, string message) 
	{
		if( result ) TNManager.JoinChannel(channel_to_join, null, false, 9999, "");
	}

	void OnNetworkDisconnect () 
	{
		if( channel_to_join == (int)channels.Lobby )
			NetConnector.instance.LobbyDisconnected( NetConnector.NetType.Tnet );
	}
	
	void OnNetworkJoinChannel (bool result, string message) 
	{
		status_online = result;
		if (result)
		{
			if( TNManager.channelID == (int)channels.Lobby )
				NetConnector.instance.LobbyConnected( NetConnector.NetType.Tnet );
		}
		else TNManager.Disconnect();
	}

	void OnNetworkLeaveChannel ()
	{
		if( channel_to_join == (int)channels.Lobby )
			NetConnector.instance.LobbyDisconnected( NetConnector.NetType.Tnet );
	}

	void OnNetworkPlayerJoin (TNet.Player p) 
	{
		if( channel_to_join == (int)channels.Lobby )
			NetConnector.instance.LobbyAddSource( p.name, NetConnector.NetType.Tnet );
	}

	void OnNetworkPlayerLeave (TNet.Player p)
	{		
		if( channel_to_join == (int)channels.Lobby )
			NetConnector.instance.LobbyRemoveSource( p.name, NetConnector.NetType.Tnet );
	}	
}
