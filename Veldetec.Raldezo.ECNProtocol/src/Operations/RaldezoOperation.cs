/*
 * Base for an operation: two mutable command bytes and a data array that starts empty.
 * E_CNCommandMessage reads only Cm1 and Cm2 from it.
 */
using System;

namespace Veldetec.Raldezo.ECNProtocol.Operations;

public abstract class RaldezoOperation
{
    public RaldezoOperation(byte cm1, byte cm2)
    {
        Cm1 = cm1;
        Cm2 = cm2;
    }

    public byte[] Data { get; set; } = Array.Empty<byte>();

    public byte Cm1 { get; set; }

    public byte Cm2 { get; set; }
}
