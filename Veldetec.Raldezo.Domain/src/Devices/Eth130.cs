/*
 * Models an Ethernet interface transformer and builds one from a 20-byte configuration block.
 * Bytes 0–5 give the MAC, 6–9 the IP, 10–13 the mask, 14–17 the gateway and 18–19 the config port.
 * ParseArray fills neither Name nor Channels.
 */
using System.Collections.Generic;
using System.Linq;

namespace Veldetec.Raldezo.Domain.Devices;

public class Eth130 : InterfaceTransformer
{
    public int ConfigPort { get; set; }
    public string Gateway { get; set; } = string.Empty;
    public List<Channel> Channels { get; set; } = new();

    public static Eth130 ParseArray(byte[] arr)
    {
        // Any other length throws an ArgumentException with no message.
        if (arr.Length != 20) throw new ArgumentException();
        var macArr = arr.Take(6).ToArray();
        var ipArr = arr.Skip(6).Take(4).ToArray();
        var maskArr = arr.Skip(10).Take(4).ToArray();
        var gatewayArr = arr.Skip(14).Take(4).ToArray();
        var portArr = arr.Skip(18).Take(2).ToArray();

        return new Eth130
        {
            Mac = GetMac(macArr),
            Address = string.Join(".", ipArr),
            Mask = string.Join(".", maskArr),
            Gateway = string.Join(".", gatewayArr),
            ConfigPort = GetPort(portArr)
        };
    }

    private static string GetMac(byte[] arr)
    {
        // "X" gives uppercase hex without padding, so the loop pads single digits; for example,
        // bytes 00 1A 0B give "00-1A-0B".
        var macArr = arr.Select(x => x.ToString("X")).ToArray();
        for (var i = 0; i < macArr.Length; i++)
        {
            if (macArr[i].Length < 2)
            {
                macArr[i] = "0" + macArr[i];
            }
        }
        return string.Join('-', macArr);
    }

    private static int GetPort(byte[] arr)
    {
        if (arr.Length != 2) throw new ArgumentException();
        // The high byte comes first, so bytes 0x1F, 0x90 give 31*256+144 = 8080.
        return arr[0] * 256 + arr[1];
    }

    public override string ToString()
    {
        return $"Mac = {Mac}; Ip = {Address}; Mask = {Mask}; Gateway = {Gateway}; ConfigPort = {ConfigPort}";
    }
}
