/*
 * Declares operations for driving a WPF user interface: opening windows, showing messages and
 * notifiers, updating, closing and setting a timer interval.
 */
using System.Windows;
namespace SelvaZo
{
    public delegate void NotifierClosedCallback(MessageBoxResult res);
    public interface IUIActions
    {
        void CallForOpenUIWarnings();
        void CallForOpenUI(long accountID, long uid);
        void CallForOpenUI();
        void CloseApp();
        void ShowMessage(string msg);
        void GetUpdate();
        /// <summary>
        /// Button labels and defaultResult configure the notifier, and callback later receives the
        /// resulting MessageBoxResult.
        /// </summary>
        void ShowNotifier(string msg,
            string btnYes,
            string btnNo,
            MessageBoxButton buttons,
            MessageBoxResult defaultResult,
            NotifierClosedCallback callback);
        void SetTimerInterval(System.TimeSpan interval);
    }
}
