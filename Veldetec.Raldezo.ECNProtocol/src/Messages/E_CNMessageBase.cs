/*
 * Holds a decoded E-CN message: the raw frame, a header of address, CRC and type, a body of two
 * command bytes and status, and the payload. All parts are init-only. The copy constructor lets
 * derived message types rewrap a message that has already been parsed.
 */
using System;
using Veldetec.Raldezo.ECNProtocol.Messages.Enums;

namespace Veldetec.Raldezo.ECNProtocol.Messages;

public class E_CNMessageBase
{
    public E_CNMessageBase()
    {
    }
    /// <summary>
    /// Header and Body are structs and are copied by value; RawResponse and Payload are shared with
    /// original, not copied. A null original throws NullReferenceException.
    /// </summary>
    public E_CNMessageBase(E_CNMessageBase original)
    {
        RawResponse = original.RawResponse;
        Header = original.Header;
        Body = original.Body;
        Payload = original.Payload;
    }

    public byte[] RawResponse { get; init; } = Array.Empty<byte>();
    public E_CNMessageHeader Header { get; init; }
    public E_CNMessageBody Body { get; init; }
    public Payload Payload { get; init; } = new();

    /// <summary>
    /// Заголовок E-CN.
    /// </summary>
    public readonly struct E_CNMessageHeader
    {
        /// <summary>
        /// Адрес.
        /// </summary>
        public byte Address { get; init; }

        /// <summary>
        /// CRC.
        /// </summary>
        public byte Crc { get; init; }

        /// <summary>
        /// Тип сообщения.
        /// </summary>
        public E_CNMessageType Type { get; init; }
    }

    /// <summary>
    /// Тело сообщения E-CN.
    /// </summary>
    public readonly struct E_CNMessageBody
    {
        public byte Cm1 { get; init; }

        public byte Cm2 { get; init; }

        public E_CNMessageStatus Status { get; init; }
    }
}
