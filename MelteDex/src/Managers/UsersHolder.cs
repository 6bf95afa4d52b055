using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using SelvaZo;

namespace MelteDex.Managers
{
    public delegate void BatchObjectChangedEventHandler();

    /// <summary>
    /// The current account's contacts with alerts, in the lists that the overview tiles and the
    /// warnings list show. The scan reports users one at a time; those reports are gathered for a
    /// second, then every list is refilled and BatchUserDetailsOrWarningsChanged is raised once.
    /// </summary>
    public class UsersHolder
    {
        private static UsersHolder instance;
        private readonly List<Tuple<ObreZoAlertType, int, ObservableCollection<UIUser>>> m_Lists = new List<Tuple<ObreZoAlertType, int, ObservableCollection<UIUser>>>();
        private readonly DispatcherTimer m_BatchTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        public static event BatchObjectChangedEventHandler BatchUserDetailsOrWarningsChanged;

        public static UsersHolder Instance
        {
            get
            {
                if (instance == null)
                    instance = new UsersHolder();
                return instance;
            }
        }

        private UsersHolder()
        {
            m_BatchTimer.Tick += (s, e) => { m_BatchTimer.Stop(); Refresh(); };
            UIPopulator.UserDetailsChanged += UIPopulator_UserChanged;
            UIPopulator.UserWarningsChanged += UIPopulator_UserChanged;
            FacebookThread.CurrentAccountChanged += (s, e) => m_BatchTimer.Start();
        }

        private void UIPopulator_UserChanged(UIUser user, OperationType operation)
        {
            if (!m_BatchTimer.IsEnabled)
                m_BatchTimer.Start();
        }

        private void Refresh()
        {
            List<UIUser> users = UIPopulator.GetAllUsers();
            foreach (var list in m_Lists)
                Fill(list, users);

            if (BatchUserDetailsOrWarningsChanged != null)
                BatchUserDetailsOrWarningsChanged();
        }

        /// <summary>
        /// The users with any of the list's alert types, latest warning first, at most its amount.
        /// </summary>
        private static void Fill(Tuple<ObreZoAlertType, int, ObservableCollection<UIUser>> list, List<UIUser> users)
        {
            list.Item3.Clear();
            foreach (UIUser user in users.Where(u => (u.AlertTypes & list.Item1) != 0).OrderByDescending(u => u.LatestWarningTime).Take(list.Item2))
                list.Item3.Add(user);
        }

        /// <summary>
        /// A list kept up to date from now on; alertType may combine several types.
        /// </summary>
        public ObservableCollection<UIUser> GetUsersByAlertAndAmount(ObreZoAlertType alertType, int amount)
        {
            var list = Tuple.Create(alertType, amount, new ObservableCollection<UIUser>());
            m_Lists.Add(list);
            Fill(list, UIPopulator.GetAllUsers());
            return list.Item3;
        }

        public UserUpdateableCount GetUsersCountByAlert(ObreZoAlertType alertType)
        {
            return new UserUpdateableCount(GetUsersByAlertAndAmount(alertType, int.MaxValue));
        }
    }
}
