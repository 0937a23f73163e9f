/*
 * Runs a two-slot game clock (slot 0 and slot 1) that counts down from a per-player time limit, or
 * counts up when the limit is zero, plus an optional per-move maximum. OnGameStart sets the clock
 * direction, the baselines and the turn timestamp. Each Update rebuilds the active slot's time
 * from four values: its baseline, the wall-clock seconds since the timestamp, its paused seconds
 * and its added seconds. Update then ends the game when a clock reaches zero or a move expires.
 * OnGameTurn and OverridePlayersTime commit the current values as new baselines, so OnGameStart
 * must run before Update's first calculation.
 */
using UnityEngine;

public class PlayerTimeManager : MonoBehaviour {
	public CheckersManager chessManager;
	public PlayMenuManager playMenuManager;	
	
	// multiple players time manager
	public long timeAbsolute_gameTurnTime;
	public float timer_initial;
	private float time_passed;
	private float time_total;	
	
	/// <summary>
	/// Move time reported for slot 0 in online games. It is reset to the move maximum in seconds on
	/// game start and on each turn.
	/// </summary>
	public float opponent_movemax_time;
	
	// debug
	private bool debug = true;
	
	// member vars	
	public float[] timer_player = new float[2];
	/// <summary>
	/// Seconds to add to a slot. PlaerTimeMem folds them into the baseline and then zeroes them.
	/// </summary>
	public float[] timer_player_addTime = new float[2];
	/// <summary>
	/// Seconds spent outside board view during a turn. They are subtracted from elapsed time and
	/// zeroed on each commit.
	/// </summary>
	public float[] timer_player_pausedTime = new float[2];
	/// <summary>
	/// Per-slot baseline at the start of the turn, never below zero.
	/// </summary>
	public float[] timer_player_initialTime = new float[2];
	
	/// <summary>
	/// +1 counts up and -1 counts down; only OnGameStart sets it.
	/// </summary>
	private int clock_dir = 1;
	
	void Start() {
		
	}//
	
	void Update () {
		// game types
		// 1. countdown [time left]	- time_left -> calculated from player_countdown_end_time
		// 2. non countdown	[time used, time passed, elapsed time] - time_used -> calculated from time_turn_start
		if(SessionManager.GetGameMode() == SessionManager.GameMode.PGN_replay) { return; }

		if(chessManager.GetVisualsState()) {
			PlayerTimeCalculate(chessManager.GetActiveSide());
			
			// end game (timeover-msg) WHITE
			if(timer_player[0] == 0f || timer_player[1] == 0f) {
				if(SessionManager.opt_time_limit != 0 && !chessManager.gameover) {
					// The flag is set first so later frames skip this block and the message is
					// sent once.
					chessManager.gameover = true;
					NetConnector.instance.TimeRespondSend();
					
					// Outside TwoP, slot 0 belongs to player1. If slot 0 ran out and player1 is
					// white, white loses on time; otherwise the colours swap.
					if(SessionManager.GetGameMode() != SessionManager.GameMode.TwoP) {
						if(timer_player[0] == 0f) {
							if(PlayManager.player1_side == SessionManager.WHITE) {
								chessManager.SetGameConditions(CheckersManager.GameCondition.W_TIMEOVER);
							} else {
								chessManager.SetGameConditions(CheckersManager.GameCondition.B_TIMEOVER);
							}
						// end game (timeover-msg) BLACK
						} else {
							if(PlayManager.player1_side == SessionManager.WHITE) {
								chessManager.SetGameConditions(CheckersManager.GameCondition.B_TIMEOVER);
							} else {
								chessManager.SetGameConditions(CheckersManager.GameCondition.W_TIMEOVER);
							}
						}
					// two player turn based gameover
					} else {
						// In TwoP, player1 is forced to white, so slot 0 maps to white and slot 1
						// to black.
						PlayManager.player1_side = SessionManager.WHITE;
						if(timer_player[0] == 0f) {
							chessManager.SetGameConditions(CheckersManager.GameCondition.W_TIMEOVER);
						} else {
							chessManager.SetGameConditions(CheckersManager.GameCondition.B_TIMEOVER);
						}
					}
					playMenuManager.OnGameOver(false);
				}
			}
			
			// endgame proc (move time max exceeded)
			if(!chessManager.gameover && IsMovemaxActive() && GetPlayerCurrentMoveTime() == 0f) {
				chessManager.gameover = true;
				NetConnector.instance.TimeRespondSend();
				if(SessionManager.GetGameMode() == SessionManager.GameMode.TwoP) { PlayManager.player1_side = SessionManager.WHITE; }
				
				if(!chessManager.GetActiveSide()) {
					if(PlayManager.player1_side == SessionManager.WHITE) {
						chessManager.SetGameConditions(CheckersManager.GameCondition.W_TIMEOVER);
					} else {
						chessManager.SetGameConditions(CheckersManager.GameCondition.B_TIMEOVER);
					}
				} else {
					if(PlayManager.player1_side == SessionManager.WHITE) {
						chessManager.SetGameConditions(CheckersManager.GameCondition.B_TIMEOVER);
					} else {
						chessManager.SetGameConditions(CheckersManager.GameCondition.W_TIMEOVER);
					}
				}
				playMenuManager.OnGameOver(false);
			}			
		// time paused (not in board view)
		} else {
			// Outside board view, time goes into the paused counters, which PlayerTimeCalculate
			// subtracts. Which slot is charged depends on the camera intro flag as well as the
			// active side.
			if(!chessManager.dragMouseOrbit.camera_intro) {
				if(chessManager.GetActiveSide()) {
					timer_player_pausedTime[0] += Time.deltaTime;
				} else {
					timer_player_pausedTime[1] += Time.deltaTime;
				}
			} else {
				if(!chessManager.GetActiveSide()) {
					timer_player_pausedTime[0] += Time.deltaTime;
				} else {
					timer_player_pausedTime[1] += Time.deltaTime;
				}
			}
		}
	}//
	
	public bool IsMovemaxActive() {
		// The move maximum is off when none is configured, in single-player games, or online when
		// the opponent's reported version is negative.
		if(SessionManager.GetTimeMoveMax() == 0 || (SessionManager.GetGameMode() == SessionManager.GameMode.Online && SessionManager.GetOpponentGamever() < 0) || (SessionManager.GetGameMode() == SessionManager.GameMode.OneP)) {
			return false;
		} else {
			return true;
		}
	}//
	
	// calculation methods
	private void PlaerTimeMem(int player_id) {
		// Commits a slot: it folds added seconds into the timer, takes the result as the new
		// baseline (floored at 0) and clears the paused and added counters, so the next
		// calculation starts from here.
		timer_player[player_id] += timer_player_addTime[player_id];
		timer_player_initialTime[player_id] = timer_player[player_id];
		if(timer_player_initialTime[player_id] < 0f) { timer_player_initialTime[player_id] = 0f; }
		
		timer_player_pausedTime[player_id] = 0f;
		timer_player_addTime[player_id] = 0f;
	}//
	
	private void PlayerTimeCalculate(bool opponent_move) {
		// Online, slot 1 is never recalculated locally. It only changes through direct assignment
		// such as OverridePlayersTime.
		if(SessionManager.GetGameMode() == SessionManager.GameMode.Online && opponent_move) {
			return;
		}
		
		int player_id = 0;
		if(opponent_move) {
			player_id = 1;
		} else {
			player_id = 0;
		}
		
		// Ticks are 100 ns units, so dividing by TicksPerSecond yields seconds since the turn
		// began.
		time_passed = ((float)(System.DateTime.Now.Ticks - timeAbsolute_gameTurnTime))/System.TimeSpan.TicksPerSecond; // in seconds
		
		// chess clock uses either countup or countdown timer value
		time_total = timer_player_initialTime[player_id] + ((time_passed - timer_player_pausedTime[player_id] + timer_player_addTime[player_id])*clock_dir);
		timer_player[player_id] = time_total;
		
		if(timer_player[0] < 0f) { timer_player[0] = 0f; }
		if(timer_player[1] < 0f) { timer_player[1] = 0f; }
	}//
	
	public float GetPlayerTimePassed(int side) {
		float value = 0f;
		if(clock_dir > 0) {
			value = timer_player[side];
		} else {
			// In countdown mode, used time is the limit minus what remains, e.g. 300 - 275 = 25 s.
			value = SessionManager.opt_time_limit * 60f - timer_player[side];
		}
		return value;
	}
	
	// 1. Computed counter up or counter down timer onGameStart()
	// 2. Initiate with starting timer values
	public void OnGameStart() {
		if(SessionManager.opt_time_limit != 0) {
			clock_dir = -1;
		} else {
			clock_dir = 1;
		}
		// Minutes to seconds. This is 0 in count-up mode, so both slots start from 0.
		timer_initial = SessionManager.opt_time_limit * 60f;

		timer_player[0] = timer_initial;  //white
		timer_player[1] = timer_initial;  //black
		
		timer_player_initialTime[0] = timer_initial;  //white
		timer_player_initialTime[1] = timer_initial;  //black
		
		// Cleared first so a previous value doesn't remain when the move maximum is off.
		OverrideOpponentMovemax(0f);
		if(IsMovemaxActive()) {
			OverrideOpponentMovemax(SessionManager.GetTimeMoveMax()*60f);
		}
		
		// initial game timestamp Absolute
		timeAbsolute_gameTurnTime = System.DateTime.Now.Ticks;
	}//
	
	// Memorize timers on game turn
	public void OnGameTurn() {
		// memorize on turn
		PlaerTimeMem(0);
		// Online, only slot 0 is committed here.
		if(SessionManager.GetGameMode() != SessionManager.GameMode.Online) {
			PlaerTimeMem(1);
		}
		
		// update game timestamp
		timeAbsolute_gameTurnTime = System.DateTime.Now.Ticks;
		
		OverrideOpponentMovemax(0f);
		if(IsMovemaxActive()) {
			OverrideOpponentMovemax(SessionManager.GetTimeMoveMax()*60f);
		}
	}//
	

	public void OverridePlayersTime(float t0, float t1, bool network, bool moveUndoRedo) {
		// A negative argument leaves that slot's current value unchanged.
		if(t0 >= 0f) { timer_player[0] = t0; }
		if(t1 >= 0f) {	timer_player[1] = t1; }
		
		// update game timestamp
		if(moveUndoRedo) {
			// Without this reset, the PlayerTimeCalculate calls below reapply the seconds already
			// elapsed this turn on top of the new baseline. For example, countdown t1 = 120 with
			// 10 s elapsed becomes 110.
			timeAbsolute_gameTurnTime = System.DateTime.Now.Ticks;
		}
		
		PlaerTimeMem(1);
		PlayerTimeCalculate(true);
		
		// For network updates only slot 1 is rebased. Online, its recalculation returns early, so
		// slot 1 keeps the received value.
		if(!network) {
			PlaerTimeMem(0);
			PlayerTimeCalculate(false);
		}
	}//
	
	public void OverrideOpponentMovemax(float value) {
		opponent_movemax_time = value;
	}//
	
	// Getters	
	public float GetPlayerTime(int side) {
		return timer_player[side];
	}//
	
	public float GetPlayerCurrentMoveTime() {
		// An active side of true selects slot 0; otherwise slot 1.
		int player_id = 1;
		if(chessManager.GetActiveSide()) {
			player_id = 0;
		}
		
		float time_move = 0f;
		// Returns elapsed seconds minus paused when no move maximum is set, otherwise the
		// remaining seconds clamped at 0. For example, a 1-minute maximum with 45 s elapsed and 5
		// s paused gives 60 - 45 - 5 = 10.
		if(SessionManager.GetGameMode() != SessionManager.GameMode.Online) {
			if(!IsMovemaxActive()) {
				time_move = ((float)(System.DateTime.Now.Ticks - timeAbsolute_gameTurnTime)/System.TimeSpan.TicksPerSecond) - timer_player_pausedTime[player_id]; // in seconds
			} else {
				time_move = Mathf.Clamp(SessionManager.GetTimeMoveMax()*60f - ((float)(System.DateTime.Now.Ticks - timeAbsolute_gameTurnTime)/System.TimeSpan.TicksPerSecond) - timer_player_pausedTime[player_id], 0f, Mathf.Infinity) ; // in seconds
			}
		} else {
			if(player_id == 0) {
				// Online, slot 0 reports the stored opponent_movemax_time instead of a live value.
				time_move = opponent_movemax_time;
			} else {
				if(!IsMovemaxActive()) {
					time_move = ((float)(System.DateTime.Now.Ticks - timeAbsolute_gameTurnTime)/System.TimeSpan.TicksPerSecond) - timer_player_pausedTime[player_id]; // in seconds
				} else {
					time_move = Mathf.Clamp(SessionManager.GetTimeMoveMax()*60f - ((float)(System.DateTime.Now.Ticks - timeAbsolute_gameTurnTime)/System.TimeSpan.TicksPerSecond) - timer_player_pausedTime[player_id], 0f, Mathf.Infinity) ; // in seconds
				}
			}
		}
		return time_move;
	}//
	
	public float GetPlayerMoveTime() {
		// optional ending cond
		if(!IsMovemaxActive()) {
			return ((float)(System.DateTime.Now.Ticks - timeAbsolute_gameTurnTime)/System.TimeSpan.TicksPerSecond) - timer_player_pausedTime[0]; // in seconds
		} else {
			return Mathf.Clamp(SessionManager.GetTimeMoveMax()*60f - ((float)(System.DateTime.Now.Ticks - timeAbsolute_gameTurnTime)/System.TimeSpan.TicksPerSecond) - timer_player_pausedTime[0], 0f, Mathf.Infinity); // in seconds
		}
	}//
}//
