/*
 * Groups the enumerations used for networking state: address kinds, connection and peer lifecycle
 * stages, the two server targets, numeric command result codes and message identifiers.
 */
namespace Peldaro
{
	public enum AddressType
	{
		Domain,
		Ip
	}

	public enum ConnectionState
	{
		Disconnected,
		Connecting,
		Connected,
		Disconnecting,
		InitializingApplication
	}

	/// <summary>
	/// Zero means success; failures are negative and grouped by hundreds: general -1 to -4, user
	/// -101, game -200, items -300s, server -400.
	/// </summary>
	public enum CommandStatus
	{
		success 			= 0,
		internalError 		= -1,
		invalidCommand 		= -2,
		invalidParam 		= -3,
		userNotLoggedIn 	= -4,
		userNotFound 		= -101,
		gameFinished 		= -200,	// 게임 자체가 끝났을 때
		insufficientItem 	= -300,
		FinishedTransaction = -301,
		GameServerNotFound 	= -400,	// 게임 서버를 찾을 수 없을 때
	}

    /// <summary>
    /// Members take implicit values from zero in declaration order, so inserting one renumbers
    /// every later state.
    /// </summary>
    public enum PeerState
    {
        Uninitialized,
        PeerCreated,
        Disconnected,

        DisconnectingFromLobbyServer,
        ConnectingToLobbyServer,
        ConnectedToLobbyServer,

        Logining,
        Logined,

        QuickStarting,
		QuickStartCanceling,

		Inviting,
		Invited,

		Accepting,

		InviteCanceling,

		PreparedGame,
        DisconnectingFromGameServer,

        ConnectingToGameServer,
        ConnectedToGameServer,

        JoiningGame,
        JoinedGame,

        StartedGame,
		FinishingGame,
        FinishedGame
    }

    public enum ServerConnection
    {
        LobbyServer,
        GameServer
    }

    /// <summary>
    /// Also implicitly numbered, so reordering changes each later member's value.
    /// </summary>
    public enum PeldaroNetworkingMessage
    {
		OnConnected,
		OnDisconnected,
		OnReconnectFailure,
		OnError,

		//로비 메시지
		OnLogin,
		OnLobby,
		OnQuickStart,
		OnCancelGame,

		//게임 메시지
		OnTCInfo,
		OnJoin,
		OnJoinTimeout,
		OnStartGame,

		OnAddItem,
		OnGetItem,
		OnUseItem,

		OnStartTurn,
		OnChangeTurn,
		OnGameOver,
		OnLeave,
		OnInvite,
		OnInviteTimeout,
		OnCancelInvite,
		OnAccept,
		OnBuyItem,

		OnWatchAd,
		OnMyWords,

		OnPTGameover
	}
}
