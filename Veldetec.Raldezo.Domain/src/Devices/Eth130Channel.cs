/*
 * Extends Channel with the list of controllers attached to it, which starts empty.
 */
using System.Collections.Generic;

namespace Veldetec.Raldezo.Domain.Devices;

public class Eth130Channel : Channel
{
    public List<E_CN> Controllers { get; set; } = new();
}
