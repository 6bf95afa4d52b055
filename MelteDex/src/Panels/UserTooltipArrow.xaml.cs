/*
 * Gives this user control its own automation peer, which reports its child list as null instead of
 * building it from the visual children.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Collections.Generic;

namespace MelteDex.Panels
{
    public partial class UserTooltipArrow : UserControl
    {
        public UserTooltipArrow()
        {
            InitializeComponent();
        }

        //fixing AwesomiumWPF bug that crashes the app when AutomationPeer is `null`.
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new _FakeUserControlPeer(this);
        }

        private class _FakeUserControlPeer : UserControlAutomationPeer
        {
            public _FakeUserControlPeer(UserControl userControl)
                : base(userControl)
            {
            }

            /// <summary>
            /// Returns null in place of the base class's child peers, so automation sees this
            /// control as having no children.
            /// </summary>
            protected override List<AutomationPeer> GetChildrenCore()
            {
                return null;
            }
        }
    }
}
