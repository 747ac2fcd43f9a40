/*
 * Holds plain mutable match state with no behavior: level, turn start time and timeout, board
 * position, orbit count, lives, shots, coins, game type and opponent identity.
 */
using UnityEngine;

public class GameInfo {

	public int currentLevel;
	public int sateOrder;
	public float sateIntervalDistance = 80;
	public float sateStartDistance = 550;
	public float turnStartAt;
	public float turnTimeout = 10;
	public GameState gameState;
	public int currentOrbitCount = 1;
	public bool myPositionSouth = true;
	public bool inGame;
	
	public int currentPlayerId;
	
	/// <summary>
	/// Both sides start with three hearts.
	/// </summary>
	public int myHeartCount = 3;
	public int oppHeartCount = 3;
	public int shootCount;
	public int coin;
	
	public GameType gameType;
	
	public int oppUserId;
	public string oppUserName = string.Empty;
	
}
