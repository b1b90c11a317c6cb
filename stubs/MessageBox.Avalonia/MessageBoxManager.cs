// Stand-in for MessageBox.Avalonia 2.x, which no registry serves for Avalonia 11: only the members
// CalsaTo calls, as plain Avalonia windows built in code. Show() opens the window and completes
// when it closes, with the button pressed (and, for the input box, the text typed).
using Avalonia.Controls;
using Avalonia.Layout;
using MessageBox.Avalonia.DTO;
using MessageBox.Avalonia.Enums;

namespace MessageBox.Avalonia
{
    public static class MessageBoxManager
    {
        /// <summary>
        /// Buttons and icon are ignored here, so every such window shows one Ok button and no icon.
        /// MessageBox.Avalonia builds its buttons from ButtonEnum and shows the chosen icon.
        /// </summary>
        public static MessageBoxWindow<ButtonResult> GetMessageBoxStandardWindow(string title, string text,
            ButtonEnum buttons = ButtonEnum.Ok, Icon icon = Icon.None,
            WindowStartupLocation windowStartupLocation = WindowStartupLocation.CenterScreen)
        {
            return GetMessageBoxStandardWindow(new MessageBoxStandardParams
            {
                ContentTitle = title, ContentMessage = text, WindowStartupLocation = windowStartupLocation
            });
        }

        public static MessageBoxWindow<ButtonResult> GetMessageBoxStandardWindow(MessageBoxStandardParams parameters)
        {
            return new MessageBoxWindow<ButtonResult>(parameters, null, _ => ButtonResult.Ok);
        }

        public static MessageBoxWindow<MessageWindowResultDTO> GetMessageBoxInputWindow(MessageBoxInputParams parameters)
        {
            var input = new TextBox { MinWidth = 250 };
            return new MessageBoxWindow<MessageWindowResultDTO>(parameters, input,
                ok => new MessageWindowResultDTO(ok ? input.Text ?? string.Empty : string.Empty, ok ? "Ok" : "Cancel"));
        }
    }

    public class MessageBoxWindow<T>
    {
        private readonly Window _window;
        private readonly Func<bool, T> _result;
        private bool _ok;

        internal MessageBoxWindow(AbstractMessageBoxParams parameters, Control? input, Func<bool, T> result)
        {
            _result = result;
            var ok = new Button { Content = "Ok", IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right };
            var panel = new StackPanel { Margin = new global::Avalonia.Thickness(15), Spacing = 10 };
            panel.Children.Add(new TextBlock { Text = parameters.ContentMessage, TextWrapping = global::Avalonia.Media.TextWrapping.Wrap });
            if (input is not null)
                panel.Children.Add(input);
            panel.Children.Add(ok);
            _window = new Window
            {
                Title = parameters.ContentTitle,
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                MaxWidth = 800,
                Topmost = parameters.Topmost,
                WindowStartupLocation = parameters.WindowStartupLocation
            };
            ok.Click += (_, _) =>
            {
                _ok = true;
                _window.Close();
            };
        }

        /// <summary>
        /// The window itself, open while Show() waits.
        /// </summary>
        public Window Window => _window;

        public Task<T> Show()
        {
            var closed = new TaskCompletionSource<T>();
            _window.Closed += (_, _) => closed.TrySetResult(_result(_ok));
            _window.Show();
            return closed.Task;
        }
    }
}

namespace MessageBox.Avalonia.Enums
{
    /// <summary>
    /// Only Ok exists in this stub. MessageBox.Avalonia's ButtonEnum also has sets such as YesNo
    /// and OkCancel.
    /// </summary>
    public enum ButtonEnum
    {
        Ok
    }

    public enum Icon
    {
        None
    }

    public enum ButtonResult
    {
        Ok,
        None
    }
}

namespace MessageBox.Avalonia.DTO
{
    public abstract class AbstractMessageBoxParams
    {
        public string ContentTitle { get; set; } = string.Empty;
        public string ContentMessage { get; set; } = string.Empty;
        public bool Topmost { get; set; }
        public WindowStartupLocation WindowStartupLocation { get; set; } = WindowStartupLocation.CenterScreen;
    }

    public class MessageBoxStandardParams : AbstractMessageBoxParams
    {
    }

    public class MessageBoxInputParams : AbstractMessageBoxParams
    {
    }

    public record MessageWindowResultDTO(string Message, string Button);
}
