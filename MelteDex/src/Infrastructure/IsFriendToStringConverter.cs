/*
 * Maps a user object to a tooltip describing its relation to FacebookThread.CurrentAccount. Checks
 * run in order: the account itself gets an empty string, then friend, then former friend, then at
 * least one mutual friend, and otherwise no friend.
 */
using System;
using System.Windows.Data;
using MelteDex.Infrastructure;
using SelvaZo;
using MelteDex.Properties;

namespace MelteDex.Infrastructure
{
    public class IsFriendToStringConverter : IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return "";

            // Only these two exact types are accepted, and anything else, like null, yields an
            // empty string.
            if ((value.GetType() != typeof(ObreZoUser)) && (value.GetType() != typeof(ObreZoMyUser)))
                return "";

            ObreZoUser user = value as ObreZoUser;

            if (FacebookThread.CurrentAccount == user.uid)
                return "";


            if (user.IsFriend(FacebookThread.CurrentAccount))
                return Properties.Resources.UI_User_Tooltip_Friend;

            // Because this runs after IsFriend, a user who passes both checks shows as a friend,
            // and a former friend who has mutual friends still shows as former.
            if (user.IsFormerFriend(FacebookThread.CurrentAccount))
                return Properties.Resources.UI_User_Tooltip_FriendFormer;

            if (FacebookThread.repository.NumOfMutualFriends(FacebookThread.CurrentAccount, user.uid) > 0)
                return Properties.Resources.UI_User_Tooltip_FriendOfFriend;

            return Properties.Resources.UI_User_Tooltip_NoFriend;
            
        }

        public object ConvertBack(object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
