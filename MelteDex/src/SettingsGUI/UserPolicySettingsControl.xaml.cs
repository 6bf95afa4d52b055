/*
 * Edits the current account's alert policy as a grid of PolicySubTypeSettingsControl rows, one per
 * alert type and one per sub type, built by Initialize. A change in any row refreshes the other
 * rows from the shared policy and raises SettingChanged, and so does a change in the category
 * list. Save writes the category list and the policy through FacebookThread.policyManager. Reset
 * reloads the policy into the existing rows and cancels category edits.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SelvaZo;
using MelteDex.SettingsGUI.Common;

#endregion

namespace MelteDex.SettingsGUI
{
    public partial class UserPolicySettingsControl : UserControl, ISettingsControl
    {
        private ObreZoAccountPolicy m_Policy;

        public UserPolicySettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns without building anything when there is no current account (0) or no policy.
        /// m_Policy then stays null, so a later Reset tries again.
        /// </summary>
        public void Initialize()
        {
            if (FacebookThread.CurrentAccount == 0)
                return;
            
            m_Policy = FacebookThread.policyManager.GetAccountPolicy(FacebookThread.CurrentAccount, true);
            if (m_Policy == null)
                return;

            DataContext = m_Policy;
            
            var values = Enum.GetValues(typeof(ObreZoAlertType));

            foreach (ObreZoAlertType type in values)
            {
                // The NONE placeholder gets no rows in this editor, nor FACE_TAG, which nothing
                // raises (as in AlertsRepository).
                if (type == ObreZoAlertType.NONE || type == ObreZoAlertType.FACE_TAG)
                    continue;
                // Blocks follow the enum order of ObreZoAlertType. Within a type, the NONE row
                // comes first.
                var subTypes = GetSubTypes(type);

                foreach (var subType in subTypes)
                {
                    var subTypeGui = new PolicySubTypeSettingsControl();
                    // The row index is read before the RowDefinition is added, so it points at the
                    // row about to be created. With 3 rows, the control goes in row 3.
                    Grid.SetRow(subTypeGui, subTypeSettingsGrid.RowDefinitions.Count);
                    subTypeSettingsGrid.RowDefinitions.Add(new RowDefinition { MinHeight = 50 });
                    // NONE (the type row) is yielded first for every type. When the type also has its
                    // own sub types, that row is initialized with false instead of true.
                    if (subTypes.Count() > 1 && subType == ObreZoAlertSubType.NONE)
                        subTypeGui.Initialize(m_Policy, type, subType, false);
                    else
                        subTypeGui.Initialize(m_Policy, type, subType, true);
                    subTypeGui.PropertyChanged += new PropertyChangedEventHandler(SettingsControl_PropertyChanged);
                    subTypeSettingsGrid.Children.Add(subTypeGui);

                    if (type == ObreZoAlertType.URLS
                        && subType == ObreZoAlertSubType.NONE)
                    {
                        // The categories list is enabled only while the URLS
                        // type row is on.
                        categoriesList.SetBinding(IsEnabledProperty, new Binding{ Source = subTypeGui, Path = new PropertyPath("IsOn")});
                    }
                }

                // URLS gets no separator after its rows.
                if (type != ObreZoAlertType.URLS)
                {
                    Separator separator = new Separator { Margin = new Thickness(0, 10, 0, 10) };
                    Grid.SetRow(separator, subTypeSettingsGrid.RowDefinitions.Count);
                    subTypeSettingsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    subTypeSettingsGrid.Children.Add(separator);
                }
            }
        }

        /// <summary>
        /// All rows share one policy object, so a change in one row can alter what the others show.
        /// Each row is refreshed before listeners hear of the change.
        /// </summary>
        private void SettingsControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (var child in subTypeSettingsGrid.Children)
            {
                if (child is PolicySubTypeSettingsControl)
                {
                    PolicySubTypeSettingsControl subTypeControl = child as PolicySubTypeSettingsControl;
                    // Every row is refreshed from the shared policy, except the AGE_LIMIT
                    // row on a "Years Old" change.
                    if (e.PropertyName != "Years Old" || subTypeControl.SubType != ObreZoAlertSubType.AGE_LIMIT)
                        subTypeControl.Refresh();
                }
            }
            InvokeSettingChanged();
        }

        /// <summary>
        /// Matches sub types by name prefix. After NONE, it yields each ObreZoAlertSubType whose
        /// name starts with the type's name, in enum order. A type whose name is a prefix of
        /// another type's name therefore also picks up that type's sub types.
        /// </summary>
        private IEnumerable<ObreZoAlertSubType> GetSubTypes(ObreZoAlertType alertType)
        {
            yield return ObreZoAlertSubType.NONE;

            foreach (var subType in Enum.GetValues(typeof(ObreZoAlertSubType)))
            {
                if (subType.ToString().StartsWith(alertType.ToString()))
                {
                    yield return ((ObreZoAlertSubType)subType);
                }
            }
        }

        /// <summary>
        /// Always reports success. The category list is saved before the policy is handed to
        /// policyManager.
        /// </summary>
        public bool Save()
        {
            categoriesList.Save();
            FacebookThread.policyManager.SetPolicyForAccount(m_Policy);
            return true;
        }

        /// <summary>
        /// With no policy yet, falls back to Initialize. Otherwise it fetches the stored policy
        /// again and pushes it into every existing row rather than rebuilding the grid. It also
        /// sets any CheckBox in the grid from ShouldFixStatus and discards category edits.
        /// </summary>
        public void Reset()
        {
            if (m_Policy == null)
            {
                Initialize();
                return;
            }

            m_Policy = FacebookThread.policyManager.GetAccountPolicy(FacebookThread.CurrentAccount, true);
            foreach (var child in subTypeSettingsGrid.Children)
            {
                if (child is PolicySubTypeSettingsControl)
                {
                    PolicySubTypeSettingsControl subTypeControl = child as PolicySubTypeSettingsControl;
                    subTypeControl.Refresh(m_Policy);
                }
                else if (child is CheckBox)
                {
                    (child as CheckBox).IsChecked = FacebookThread.policyManager.ShouldFixStatus(FacebookThread.CurrentAccount);
                }
                
            }
            categoriesList.Cancel();
        }

        public event EventHandler SettingChanged;
        private void InvokeSettingChanged()
        {
            if (SettingChanged != null)
                SettingChanged(this, EventArgs.Empty);
        }

        private void categoriesList_CheckboxChanged(object sender, EventArgs e)
        {
            InvokeSettingChanged();
        }
    }
}
