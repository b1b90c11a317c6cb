namespace Veldetec.CalsaTo.ViewModels.WebTree;

/// <summary>
/// Преобразователь интерфейса (ETH-130, последовательный порт) в дереве сети.
/// </summary>
public interface IInterfaceConverter
{
    string Name { get; }
}
