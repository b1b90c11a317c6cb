using CommunityToolkit.Mvvm.ComponentModel;

namespace Veldetec.CalsaTo.ViewModels.Base;

public partial class ViewModelBase : ObservableObject
{
}
