/*
 * Builds an outgoing E-CN frame from an address, an operation and payload bytes. GetByteArray lays
 * out the address, the CRC, the type, the operation's two command bytes, the status and the
 * payload. It turns that list into text with ByteHelper.BytesToString and an empty separator,
 * ASCII-encodes the text and wraps it between STX and ETX. The CRC is recomputed from the current
 * fields on every read, so changing Address, Command or Payload changes it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Veldetec.Raldezo.ECNProtocol.Messages.Enums;
using Veldetec.Raldezo.ECNProtocol.Operations;
using Veldetec.Shared.Helpers;

namespace Veldetec.Raldezo.ECNProtocol.Messages;

/// <summary>
/// Команда E-CN.
/// </summary>
public class E_CNCommandMessage
{
    public const byte Stx = 0x02;
    //Тип сообщения к автомату
    public const E_CNMessageType Type = E_CNMessageType.ToController;
    /// <summary>
    /// Status is a constant like Type, so every command frame carries ToController in its type slot
    /// and Success in its status slot.
    /// </summary>
    public const E_CNMessageStatus Status = E_CNMessageStatus.Success;
    public const byte Etx = 0x03;

    public E_CNCommandMessage()
    {
    }

    public E_CNCommandMessage(byte address, 
        E_CNOperation command,
        byte[] payload)
    {
        Address = address;
        Command = command;
        Payload = payload;
    }

    public byte Address { get; set; }
    public byte Crc => CalcCrc();
    public E_CNOperation Command { get; set; } = E_CNOperation.None;
    public byte[] Payload { get; set; } = Array.Empty<byte>();
    public byte[] GetByteArray()
    {
        var ba = new List<byte>
        {
            Address,
            Crc,
            (byte)Type,
            Command.Cm1,
            Command.Cm2,
            (byte)Status
        };
        ba.AddRange(Payload);
        var hexInDecBa = ByteHelper.BytesToString(ba.ToArray(), "");
        var result = new List<byte> { Stx };
        result.AddRange(Encoding.ASCII.GetBytes(hexInDecBa));
        result.Add(Etx);

        return result.ToArray();
    }
    public override string ToString()
    {
        return GetByteArray().ToHex();
    }
    /// <summary>
    /// Covers the same fields in the same order as the frame but leaves out the CRC slot itself;
    /// the value comes from the CalcCrc extension on the list.
    /// </summary>
    private byte CalcCrc()
    {
        byte[] ba =
        {
            Address,
            (byte)Type,
            Command.Cm1,
            Command.Cm2,
            (byte)Status
        };
        var tmp = new List<byte>(ba);
        tmp.AddRange(Payload);

        return tmp.CalcCrc();
    }
}
