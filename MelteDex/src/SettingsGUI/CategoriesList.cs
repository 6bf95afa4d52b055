using System;
using System.Windows.Controls;
using SelvaZo;

namespace MelteDex.SettingsGUI
{
    /// <summary>
    /// The website categories of the current account, one check box each: checked warns about
    /// links of that category, unchecked accepts them. Changes are stored only by Save.
    /// </summary>
    public class CategoriesList : UserControl
    {
        private readonly StackPanel m_Panel = new StackPanel();

        public event EventHandler CheckboxChanged;

        public CategoriesList()
        {
            Content = m_Panel;
            Cancel();
        }

        /// <summary>
        /// Only the categories whose box differs from the stored policy are written.
        /// </summary>
        public void Save()
        {
            foreach (CheckBox box in m_Panel.Children)
            {
                ObreZoCategory category = (ObreZoCategory)box.Tag;
                ObreZoCategory.eCatPolicy policy = box.IsChecked == true ? ObreZoCategory.eCatPolicy.WARN : ObreZoCategory.eCatPolicy.ACCEPT;
                if (IsWarned(category) != (box.IsChecked == true))
                {
                    category.EPolicy = policy;
                    FacebookThread.policyManager.SetPolicy(category);
                }
            }
        }

        /// <summary>
        /// Drops unsaved changes by reloading the stored categories.
        /// </summary>
        public void Cancel()
        {
            m_Panel.Children.Clear();
            foreach (ObreZoCategory category in FacebookThread.policyManager.GetCats(FacebookThread.CurrentAccount))
            {
                CheckBox box = new CheckBox { Content = category.category, IsChecked = IsWarned(category), Tag = category };
                box.Click += (s, e) =>
                {
                    if (CheckboxChanged != null)
                        CheckboxChanged(this, EventArgs.Empty);
                };
                m_Panel.Children.Add(box);
            }
        }

        private static bool IsWarned(ObreZoCategory category)
        {
            return category.EPolicy == ObreZoCategory.eCatPolicy.WARN || category.EPolicy == ObreZoCategory.eCatPolicy.BLOCK;
        }
    }
}
