using System;
using System.Linq;
using System.Windows.Controls;
using MelteDex.Managers;
using SelvaZo;

namespace MelteDex.Panels
{
    /// <summary>
    /// The warnings tab: the current account's contacts with alerts, latest first, and the
    /// warnings of the contact selected among them.
    /// </summary>
    public class WarningsPanel : UserControl
    {
        private readonly ListBox m_Users = new ListBox { Width = 200 };
        private readonly ListBox m_Warnings = new ListBox();
        private long? m_SelectedUid;

        public WarningsPanel()
        {
            ObreZoAlertType allTypes = ObreZoAlertType.NONE;
            foreach (ObreZoAlertType alertType in Enum.GetValues(typeof(ObreZoAlertType)))
                allTypes |= alertType;

            m_Users.ItemsSource = UsersHolder.Instance.GetUsersByAlertAndAmount(allTypes, int.MaxValue);
            m_Users.SelectionChanged += (s, e) =>
            {
                UIUser user = m_Users.SelectedItem as UIUser;
                if (user != null)
                    m_SelectedUid = user.FzUser.uid;
                m_Warnings.ItemsSource = user == null || user.UserWarnings == null ? null : user.CurrentUserWarnings.Select(WarningText).ToList();
            };
            // UsersHolder refills the list with new UIUser objects on every batch, which drops the
            // selection; the contact with the same uid is selected again.
            UsersHolder.BatchUserDetailsOrWarningsChanged += () =>
            {
                UIUser user = m_Users.Items.Cast<UIUser>().FirstOrDefault(u => u.FzUser.uid == m_SelectedUid);
                if (user != null)
                    m_Users.SelectedItem = user;
            };

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(m_Users, Dock.Left);
            panel.Children.Add(m_Users);
            panel.Children.Add(m_Warnings);
            Content = panel;
        }

        /// <summary>
        /// Brings the tab holding this panel to the front.
        /// </summary>
        public void JumpTo()
        {
            TabItem tab = Parent as TabItem;
            if (tab != null)
                tab.IsSelected = true;
        }

        public void SelectUser(UIUser user)
        {
            m_Users.SelectedItem = user;
            m_Users.ScrollIntoView(user);
        }

        /// <summary>
        /// One entry per warning: its local time and the summary of its alert type, then on the
        /// next line its details (for a bad word, with the quoted text).
        /// </summary>
        public static string WarningText(ObreZoAlert alert)
        {
            return alert.creationTime.ToLocalTime() + "  " + TextUtils.GetWarningStringByType(alert.alertType, true) + Environment.NewLine + alert.details.text;
        }
    }
}
