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
        Assert.Null(net.NameToPlayerData(raw.Substring(0, 54), NetConnector.NetType.Tnet));
    }
}
