/*
 * Specializes UpdateableCount for UIUser items and passes the given user collection unchanged to
 * the base constructor.
 */
using System.Collections.ObjectModel;
using SelvaZo;
using MelteDex.Managers;

namespace MelteDex.Managers
{
    public class UserUpdateableCount : UpdateableCount<UIUser>
    {
        public  UserUpdateableCount(ObservableCollection<UIUser> users) : base(users)
        {

        }

        public static UserUpdateableCount Empty
        {
            // Each read builds a new instance over its own new empty collection, so no two reads
            // share one.
            get
            {
                return new UserUpdateableCount(new ObservableCollection<UIUser>());
            }
        }
    }
}
