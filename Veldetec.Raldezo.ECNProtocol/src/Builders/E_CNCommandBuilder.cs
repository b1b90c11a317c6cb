/*
 * Collects a target address and an operation through a fluent chain and turns them into an
 * E_CNCommandMessage. E_CNCommandExecutor builds each outgoing frame with it.
 */
using Veldetec.Raldezo.ECNProtocol.Messages;
using Veldetec.Raldezo.ECNProtocol.Operations;

namespace Veldetec.Raldezo.ECNProtocol.Builders;

/// <summary>
/// Builds a command: Create().ToAddress(a).WithCommand(op).Build(). The payload is op.Data.
/// </summary>
public class E_CNCommandBuilder
{
    private byte _address;
    /// <summary>
    /// If WithCommand is never called, Build uses E_CNOperation.None, and if ToAddress is never
    /// called the address stays 0.
    /// </summary>
    private RaldezoOperation _operation = E_CNOperation.None;

    public static E_CNCommandBuilder Create() => new();

    public E_CNCommandBuilder ToAddress(byte address)
    {
        _address = address;
        return this;
    }

    public E_CNCommandBuilder WithCommand(RaldezoOperation operation)
    {
        _operation = operation;
        return this;
    }

    public E_CNCommandMessage Build()
    {
        // Only Cm1 and Cm2 are copied into a new E_CNOperation; the payload is passed on from
        // operation.Data as it is.
        return new E_CNCommandMessage(_address, new E_CNOperation(_operation.Cm1, _operation.Cm2), _operation.Data);
    }
}
