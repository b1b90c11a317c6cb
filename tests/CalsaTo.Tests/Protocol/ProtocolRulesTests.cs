/*
 * Checks protocol rules without a network: how command frames are built, how responses and event
 * payloads are parsed and rejected, how connection settings round-trip through text, and how
 * GetRange handles its bounds. Frame wraps ASCII text in STX (0x02) and ETX (0x03), the bytes the
 * parser requires at both ends.
 */
using System.Text;
using Veldetec.Raldezo.ECNProtocol;
using Veldetec.Raldezo.ECNProtocol.Builders;
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.Raldezo.ECNProtocol.Exceptions;
using Veldetec.Raldezo.ECNProtocol.Messages;
using Veldetec.Raldezo.ECNProtocol.Operations;
using Veldetec.Raldezo.ECNProtocol.Parsers;
using Veldetec.Raldezo.ECNProtocol.Responses;
using Veldetec.Shared.Helpers;

namespace CalsaTo.Tests.Protocol;

public class ProtocolRulesTests
{
    private static byte[] Frame(string text) => Encoding.ASCII.GetBytes("\u0002" + text + "\u0003");

    [Fact]
    public void CommandFrame_IsAsciiHexOfFieldsWithCrc8()
    {
        var operation = E_CNOperation.UsersDatabase.WriteRfidUser;
        operation.Data = new byte[] { 0x12, 0x34, 0x56, 0x78 };

        // For address 5 with data 12 34 56 78, the expected frame starts with "05" and ends with
        // "12345678", as ASCII hex between STX and ETX.
        var frame = E_CNCommandBuilder.Create().ToAddress(5).WithCommand(operation).Build().GetByteArray();

        Assert.Equal(Frame("05700106010012345678"), frame);
        // CRC helper check: the standard check input "123456789" must give 0xF4.
        Assert.Equal(0xF4, new List<byte>(Encoding.ASCII.GetBytes("123456789")).CalcCrc());
    }

    [Fact]
    public void Response_SplitsByStatus()
    {
        var success = new E_CNResponse(Frame("01000201010001020304"));
        var error = new E_CNResponse(Frame("01000207010101"));

        Assert.True(success.IsSuccess);
        Assert.Equal("01020304", success.ResponseMessage!.PayloadHex);
        Assert.False(error.IsSuccess);
        // An error reply has no ResponseMessage. Its Error text still parses as an event error,
        // here EventsMissing.
        Assert.Null(error.ResponseMessage);
        Assert.True(E_CNEventMessageError.TryParse(error.Error, out var eventError));
        Assert.Equal(Veldetec.Raldezo.ECNProtocol.Messages.Enums.E_CNEventErrorCodes.EventsMissing, eventError.ErrorCode);
    }

    [Theory]
    [InlineData("\u000201000201010\u0003")]
    [InlineData("X010002010100\u0003")]
    [InlineData("\u0002010002010100X")]
    public void Parser_RejectsBadLengthStxEtx(string text)
    {
        // The three cases are an 11-character body of wrong length, an 'X' in place of STX, and an
        // 'X' in place of ETX.
        Assert.Throws<E_CNMessageParseException>(() => E_CNResponseParser.Parse(Encoding.ASCII.GetBytes(text)));
    }

    [Fact]
    public void Parser_RejectsFramesToController()
    {
        Assert.Throws<E_CNMessageParseException>(() => E_CNResponseParser.Parse(Frame("010A01010100")));
        // E_CNResponse does not throw on a frame the parser rejects; it reports IsSuccess false.
        Assert.False(new E_CNResponse(Frame("010A01010100")).IsSuccess);
    }

    [Fact]
    public void EventMessage_ReadsFieldsOfPayload()
    {
        var time = new DateTime(2024, 5, 6, 7, 8, 9);
        // The payload holds event number 0x2A (42), the event time as an 8-digit hex Unix
        // timestamp, "0000", group and type "0901", a 20-hex-digit data block, and 20 zeros. The
        // block's first byte "02" is read as EventData[9] and its last byte "11" as EventData[0],
        // so EventData counts from the end of the block.
        var payload = $"0000002A{TimeHelper.DateTimeToUnixTimeStamp(time):X8}0000" + "0901" + "02000000000000000011" + new string('0', 20);
        var response = new E_CNResponse(Frame("010002070100" + payload));

        var message = new E_CNEventMessage(response.ResponseMessage!);
        var parser = E_CNEventMessageParser.Create(Frame("010002070100" + payload));

        Assert.Equal(42, message.EventNumber);
        Assert.Equal(time, message.EventTime);
        Assert.Equal(EventGroupCode.DoorLockControlSubsystem, message.EventGroup);
        Assert.Equal("01", message.EventTypeHex);
        Assert.Equal("02", message.EventData[9]);
        Assert.Equal("11", message.EventData[0]);
        Assert.Equal("02000000000000000011", parser.EventDataBlockHex);
    }

    [Fact]
    public void ConnectionSettings_RoundTripThroughText()
    {
        var udp = new E_CNConnectionsSettings("192.168.1.10", 4001, 3);
        var serial = new E_CNConnectionsSettings("/dev/ttyUSB0", 7);

        Assert.Equal(udp, E_CNConnectionsSettings.ParseString(udp.ToString()));
        Assert.Equal(serial, E_CNConnectionsSettings.ParseString(serial.ToString()));
        Assert.Equal(ConnectionMode.SerialPort, E_CNConnectionsSettings.ParseString(serial.ToString()).ConnectionMode);
        // An empty string parses to Empty, and Empty prints as an empty string, so settings for an
        // unconfigured device round-trip too.
        Assert.Equal(E_CNConnectionsSettings.Empty, E_CNConnectionsSettings.ParseString(""));
        Assert.Equal("", E_CNConnectionsSettings.Empty.ToString());
        // A non-numeric channel raises FormatException rather than falling back to a default.
        Assert.Throws<FormatException>(() => E_CNConnectionsSettings.ParseString("Channel=abc"));
    }

    [Fact]
    public void GetRange_EmptyArrayGivesEmpty_ShortArrayThrows()
    {
        // An empty array yields empty even for indexes past its end. A 10-byte array with the same
        // indexes throws.
        Assert.Empty(Array.Empty<byte>().GetRange(24, 43));
        Assert.Throws<ArgumentOutOfRangeException>(() => new byte[10].GetRange(24, 43));
        // GetRange(1, 2) on {1, 2, 3} gives {2, 3}.
        Assert.Equal(new byte[] { 2, 3 }, new byte[] { 1, 2, 3 }.GetRange(1, 2));
    }
}
