using System.ComponentModel;

namespace MelteDex.Managers
{
    /// <summary>
    /// The text of the help pane; controls set it while the pointer is over them and put back
    /// ActiveHelpOriginal when it leaves.
    /// </summary>
    public class HelpManager : INotifyPropertyChanged
    {
        private static readonly HelpManager instance = new HelpManager();
        private string m_ActiveHelp = Properties.Resources.Original_Help;

        public static HelpManager Instance
        {
            get { return instance; }
        }

        public string ActiveHelp
        {
            get { return m_ActiveHelp; }
            set
            {
                m_ActiveHelp = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ActiveHelp"));
            }
        }

        public string ActiveHelpOriginal
        {
            get { return Properties.Resources.Original_Help; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
