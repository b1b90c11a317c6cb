/*
 * Holds a four-byte user identifier, built from raw bytes or from a decimal or hex string.
 */
using System;
using System.Linq;

namespace Veldetec.Raldezo.Domain.Operations.CommandGroups.UsersDatabase;

public class UserIdentifier
{
    private readonly byte[] _identifierBytes = new byte[4];
    public byte[] IdentifierBytes
    {
        get => _identifierBytes;
        private init
        {
            // Any length other than 4 throws, and the field keeps its default until the check
            // passes.
            if (value.Length != 4) throw new ArgumentException("Length of identifier must by equal to 4");
            _identifierBytes = value;
        }
    }
    public byte this[int i] => IdentifierBytes[i];
    public UserIdentifier(byte[] identifierBytes)
    {
        IdentifierBytes = identifierBytes;
    }

    public static UserIdentifier CreateFromString(string identifier)
    {
        // Keeps only the low four bytes, reversed. On a little-endian machine, 12345678
        // (0x00BC614E) becomes 00 BC 61 4E. Higher bytes are dropped without error.
        var bytes = BitConverter.GetBytes(Convert.ToInt64(identifier, 10));
        Array.Reverse(bytes, 0, 4);
        return new UserIdentifier(bytes.Take(4).ToArray());
    }

    public static UserIdentifier CreateFromHexString(string identifier)
    {
        var bytes = BitConverter.GetBytes(Convert.ToInt64(identifier, 16));
        Array.Reverse(bytes, 0, 4);
        return new UserIdentifier(bytes.Take(4).ToArray());
    }
}
