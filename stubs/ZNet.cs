// Stand-in for the game's network (the game is not served): a connection's two ends in one
// process, with only the members that the SDK uses.
using System;
using System.Collections.Generic;

public class ZNet
{
    public bool m_isServer;

    public bool IsServer()
    {
        return m_isServer;
    }

    /// <summary>
    /// Called on each end when a peer connects; the game registers its own calls here.
    /// </summary>
    public void OnNewConnection(ZNetPeer peer)
    {
    }
}

public class ZNetPeer
{
    public ZRpc m_rpc;
}

public class ZRpc
{
    private readonly Dictionary<string, Action<object[]>> m_functions = new Dictionary<string, Action<object[]>>();
    private ZRpc m_otherEnd;

    /// <summary>
    /// Makes the two ends of one connection.
    /// </summary>
    public static (ZRpc, ZRpc) Connect()
    {
        var first = new ZRpc();
        var second = new ZRpc { m_otherEnd = first };
        first.m_otherEnd = second;
        return (first, second);
    }

    public void Register<T>(string name, Action<ZRpc, T> f)
    {
        m_functions[name] = parameters => f(this, (T)parameters[0]);
    }

    /// <summary>
    /// Delivers the call to the other end, where a function of that name is registered.
    /// </summary>
    public void Invoke(string method, params object[] parameters)
    {
        if (m_otherEnd.m_functions.TryGetValue(method, out var function))
        {
            function(parameters);
        }
    }
}

public class ZPackage
{
    private readonly List<object> m_data = new List<object>();
    private int m_readPos;

    public void Write(string data)
    {
        m_data.Add(data);
    }

    public void Write(int data)
    {
        m_data.Add(data);
    }

    public string ReadString()
    {
        return (string)m_data[m_readPos++];
    }

    public int ReadInt()
    {
        return (int)m_data[m_readPos++];
    }
}
