using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MelteDex.Infrastructure;
using SelvaZo;

namespace MelteDex.SettingsGUI.Common
{
    /// <summary>
    /// One row of the per-account policy: the name of an alert type (sub type NONE) or sub type,
    /// a switch that detects or disables it and, on rows that are not a group heading, a check box
    /// that forwards its alerts by e-mail. The AGE_LIMIT row also edits the age above which a
    /// contact is reported. Edits go into the given policy object; the caller stores it.
    /// </summary>
    public class PolicySubTypeSettingsControl : UserControl, INotifyPropertyChanged
    {
        private readonly TextBlock m_Name = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        private readonly OnOffButton m_Switch = new OnOffButton { Margin = new Thickness(10, 0, 10, 0) };
        private readonly CheckBox m_WarnByMail = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
        private readonly ComboBox m_Age = new ComboBox { VerticalAlignment = VerticalAlignment.Center, ItemsSource = Enumerable.Range(13, 87) };
        private readonly StackPanel m_AgeEditor = new StackPanel { Orientation = Orientation.Horizontal, Visibility = Visibility.Collapsed };
        private ObreZoAccountPolicy m_Policy;
        private ObreZoAlertType m_AlertType;
        private bool m_IsOn;

        public event PropertyChangedEventHandler PropertyChanged;

        public PolicySubTypeSettingsControl()
        {
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(m_WarnByMail, Dock.Right);
            DockPanel.SetDock(m_Switch, Dock.Right);
            panel.Children.Add(m_WarnByMail);
            panel.Children.Add(m_Switch);
            m_AgeEditor.Children.Add(m_Age);
            m_AgeEditor.Children.Add(new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 0, 0), Text = Properties.Resources.UI_Settings_Years_Old });
            DockPanel.SetDock(m_AgeEditor, Dock.Right);
            panel.Children.Add(m_AgeEditor);
            panel.Children.Add(m_Name);
            Content = panel;

            m_Switch.Checked += value => Store();
            m_WarnByMail.Click += (s, e) => Store();
            m_Age.SelectionChanged += (s, e) => StoreAge();
        }

        public ObreZoAlertSubType SubType { get; private set; }

        public bool IsOn
        {
            get { return m_IsOn; }
        }

        /// <summary>
        /// isLeaf is false for the row of a type that has sub types: that row heads the group and
        /// has no e-mail check box.
        /// </summary>
        public void Initialize(ObreZoAccountPolicy policy, ObreZoAlertType alertType, ObreZoAlertSubType subType, bool isLeaf)
        {
            m_Policy = policy;
            m_AlertType = alertType;
            SubType = subType;
            m_Name.Text = subType == ObreZoAlertSubType.NONE ? TextUtils.GetWarningStringByType(alertType, false) : TextUtils.GetWarningStringBySubType(subType, false);
            m_WarnByMail.Visibility = isLeaf ? Visibility.Visible : Visibility.Hidden;
            m_AgeEditor.Visibility = subType == ObreZoAlertSubType.AGE_LIMIT ? Visibility.Visible : Visibility.Collapsed;
            Refresh();
        }

        public void Refresh(ObreZoAccountPolicy policy)
        {
            m_Policy = policy;
            Refresh();
        }

        /// <summary>
        /// Shows the policy's current values; IsOn is announced only when it changed, so rows that
        /// refresh each other on every change come to rest.
        /// </summary>
        public void Refresh()
        {
            ObreZoPolicyAction action = m_Policy.getActionForUI(m_AlertType, SubType);
            bool isOn = action != null && action.policyAction != ObreZoAccountPolicy.ePolicyAction.DISABLE;
            // SetValue leaves the switch's Checked event, which stores the value, unraised.
            m_Switch.SetValue(OnOffButton.IsOnProperty, isOn);
            m_WarnByMail.IsChecked = action != null && action.forwardEmail;
            // An age outside the list leaves nothing selected, which StoreAge ignores.
            m_Age.SelectedItem = m_Policy.maxAllowedAge;
            if (isOn != m_IsOn)
            {
                m_IsOn = isOn;
                InvokePropertyChanged("IsOn");
            }
        }

        /// <summary>
        /// Switching on keeps a BLOCK action that is already set; otherwise it detects.
        /// </summary>
        private void Store()
        {
            ObreZoPolicyAction action = m_Policy.getActionForUI(m_AlertType, SubType);
            ObreZoAccountPolicy.ePolicyAction policyAction = ObreZoAccountPolicy.ePolicyAction.DISABLE;
            if (m_Switch.IsOn)
                policyAction = action != null && action.policyAction == ObreZoAccountPolicy.ePolicyAction.BLOCK ? ObreZoAccountPolicy.ePolicyAction.BLOCK : ObreZoAccountPolicy.ePolicyAction.DETECT;

            m_Policy.setPolicy(m_AlertType, SubType, action == null ? ObreZoAlertSeverity.NONE : action.severity, policyAction,
                m_WarnByMail.IsChecked == true, action != null && action.forwardEmailToChild);
            m_IsOn = m_Switch.IsOn;
            InvokePropertyChanged("IsOn");
        }

        /// <summary>
        /// Announces "Years Old" only when the age changed, so showing the stored age is no edit.
        /// </summary>
        private void StoreAge()
        {
            if (m_Age.SelectedItem == null || (int)m_Age.SelectedItem == m_Policy.maxAllowedAge)
                return;
            m_Policy.maxAllowedAge = (int)m_Age.SelectedItem;
            InvokePropertyChanged("Years Old");
        }

        private void InvokePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
