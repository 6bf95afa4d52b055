using System;
using System.Windows;
using System.Windows.Controls;

namespace MelteDex.Infrastructure
{
    /// <summary>
    /// The product's message box: the caller names the texts of the Yes and No buttons. Callers
    /// include a Windows Forms form and the WMI callback thread, so the box is always shown on the
    /// application's UI thread.
    /// </summary>
    public static class LanneLorMessageBox
    {
        public static MessageBoxResult Show(string text)
        {
            return Show(text, MessageBoxButton.OK, MessageBoxResult.OK, Properties.Resources.UI_OK, Properties.Resources.UI_Cancel);
        }

        /// <summary>
        /// OK shows one button; OKCancel answers OK or Cancel and the other kinds Yes or No, the
        /// first button carrying yesText and the second noText. The default result is the button
        /// that Enter presses; closing the box any other way gives None.
        /// </summary>
        public static MessageBoxResult Show(string text, MessageBoxButton buttons, MessageBoxResult defaultResult, string yesText, string noText)
        {
            if (Application.Current != null && !Application.Current.Dispatcher.CheckAccess())
            {
                return (MessageBoxResult)Application.Current.Dispatcher.Invoke(
                    new Func<MessageBoxResult>(() => Show(text, buttons, defaultResult, yesText, noText)));
            }

            MessageBoxResult result = MessageBoxResult.None;
            Window box = new Window
            {
                Title = Properties.Resources.ProductNameUI,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Topmost = true
            };
            StackPanel buttonsPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };

            Action<string, MessageBoxResult> addButton = (caption, buttonResult) =>
            {
                Button button = new Button { Content = caption, MinWidth = 80, Margin = new Thickness(5), IsDefault = buttonResult == defaultResult };
                button.Click += (s, e) => { result = buttonResult; box.Close(); };
                buttonsPanel.Children.Add(button);
            };

            if (buttons == MessageBoxButton.OK)
            {
                addButton(Properties.Resources.UI_OK, MessageBoxResult.OK);
            }
            else if (buttons == MessageBoxButton.OKCancel)
            {
                addButton(yesText, MessageBoxResult.OK);
                addButton(noText, MessageBoxResult.Cancel);
            }
            else
            {
                addButton(yesText, MessageBoxResult.Yes);
                addButton(noText, MessageBoxResult.No);
            }

            StackPanel content = new StackPanel { Margin = new Thickness(15) };
            content.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 400, Margin = new Thickness(0, 0, 0, 10) });
            content.Children.Add(buttonsPanel);
            box.Content = content;
            box.ShowDialog();
            return result;
        }
    }
}
