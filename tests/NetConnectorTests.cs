/*
 * Checks that NetConnector can read back the raw player name it builds, and how its lobby keeps
 * entries. The first test parses this player's own name, a too-short cut of it and a shorter older
 * layout. The second drives a client into the lobby and adds two other players over both networks.
 * It then loses Photon and removes each player from TNet, expecting the scroll list to hold
 * neither.
 */
using UnityEngine;
using Xunit;

public class NetConnectorTests
{
    [Fact]
    public void RawPlayerNameReadsBackAsThisPlayersData()
    {
        NetConnector net = new GameObject("net").AddComponent<NetConnector>();
        string raw = net.RawPlayerName();

        NetConnector.PlayerData data = net.NameToPlayerData(raw, NetConnector.NetType.Tnet);

        Assert.Equal(SessionManager.GetPlayerUniq(), data.id_uniq);
        Assert.Equal(SessionManager.GetSide(), data.side);
        Assert.Equal(SessionManager.GetPortID(NetConnector.NetType.Tnet, false), data.self_tnet_port_id);
        Assert.Equal(SessionManager.GetPlayerName(false), data.name.Trim());
        // A 54-character prefix cannot be parsed, so null is expected rather than partly filled
        // data.
        Assert.Null(net.NameToPlayerData(raw.Substring(0, 54), NetConnector.NetType.Tnet));
        // The older layout, with no move limit at its end.
        Assert.Equal(0, net.NameToPlayerData(raw.Substring(0, 86), NetConnector.NetType.Tnet).time_movemax);
    }

    [Fact]
    public void ANetworkLostInTheLobbyIsDroppedFromEveryEntry()
    {
        Drive.Start("{\"lang_selected\":0,\"loc_request_tried\":1,\"userInfo_done\":1}");
        Drive.Run(Clients.ToLobby);
        Drive.Run("wait 0.5");
        NetConnector net = NetConnector.instance;
        // Replacing the first four characters gives each extra player its own uniq while keeping
        // the rest of a raw name that parses.
        string[] others = { "bbbb" + net.RawPlayerName().Substring(4), "cccc" + net.RawPlayerName().Substring(4) };
        foreach (string raw in others)
        {
            net.LobbyAddSource(raw, NetConnector.NetType.Tnet);
            net.LobbyAddSource(raw, NetConnector.NetType.Photon);
        }

        // Photon is lost, then each player leaves TNet: neither is listed any more.
        net.LobbyDisconnected(NetConnector.NetType.Photon);
        ScrollManager scroll = Drive.Find<ScrollManager>();
        foreach (string raw in others)
        {
            net.LobbyRemoveSource(raw, NetConnector.NetType.Tnet);
            Assert.Null(scroll.FindEntry(net.NameToUniq(raw)));
        }
    }
}
