/*
 * Immutable pair of connection settings and the operation to send with them.
 */
using System.Threading.Channels;
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.Raldezo.ECNProtocol.Operations;

namespace Veldetec.Raldezo.Domain.Operations;
public record Query (E_CNConnectionsSettings ConnectionsSettings, RaldezoOperation Command);
