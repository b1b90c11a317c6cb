/*
 * Pairs any ViewModelBase-derived object with a view found by type-name convention, creating it
 * with its parameterless constructor.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Veldetec.CalsaTo.ViewModels.Base;

namespace Veldetec.CalsaTo
{
    public class ViewLocator : IDataTemplate
    {
        public Control Build(object? data)
        {
            // Every "ViewModel" in the name is replaced, so
            // Veldetec.CalsaTo.ViewModels.MainViewModel becomes Veldetec.CalsaTo.Views.MainView.
            var name = data.GetType().FullName!.Replace("ViewModel", "View");
            var type = Type.GetType(name);

            if (type != null)
            {
                return (Control)Activator.CreateInstance(type)!;
            }
            else
            {
                // An unmatched name shows as text rather than throwing.
                return new TextBlock { Text = "Not Found: " + name };
            }
        }

        public bool Match(object? data)
        {
            return data is ViewModelBase;
        }
    }
}
