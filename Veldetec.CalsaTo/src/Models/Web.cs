/*
 * Plain holders: one holds a name with a list of Eth130 interface converters, the other a list of
 * E_CN controllers.
 */
using Veldetec.Raldezo.Domain.Devices;

namespace Veldetec.CalsaTo.Models;

public class Web
{
    public string Name { get; set; } = string.Empty;

    public List<Eth130> InterfaceConverters { get; set; } = new List<Eth130>();
}

public class WorkingControllers
{
    public List<E_CN> Controllers { get; set; } = new List<E_CN>();
}
