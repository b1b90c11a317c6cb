using Veldetec.Raldezo.Domain;

namespace Veldetec.Raldezo.ServiceLayer.EventContexts;

/// <summary>
/// Обстоятельства события: канал контроллера, к которому оно относится.
/// </summary>
public record EventContext(ControllerChannel Channel);
