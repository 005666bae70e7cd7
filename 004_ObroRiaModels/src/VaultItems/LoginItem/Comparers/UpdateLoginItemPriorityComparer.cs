/*
 * Orders existing logins so that those whose username equals a given new login's username come
 * first. Other logins that have a username compare as equal to each other, and logins without one
 * go last. The comparison uses string.Equals, so it is ordinal and case-sensitive.
 */
using System;
using System.Collections.Generic;

namespace ObroRia.Models.VaultItems.LoginItem.Comparers
{
    public class UpdateLoginItemPriorityComparer : IComparer<LoginItem>
    {
        private readonly LoginItem _newLoginItem;

        public UpdateLoginItemPriorityComparer(LoginItem newLoginItem)
        {
            _newLoginItem = newLoginItem;
        }

        public int Compare(LoginItem x, LoginItem y)
        {
            // A null x, or an empty username on x, sorts after y unless y is empty too, in which
            // case the two are treated as equal.
            if (string.IsNullOrEmpty(x?.LoginMetadata.Username))
            {
                return string.IsNullOrEmpty(y?.LoginMetadata.Username) ? 0 : 1;
            }

            if (string.IsNullOrEmpty(y?.LoginMetadata.Username))
            {
                return -1;
            }

            // The target username is read on each call from the item given to the constructor.
            // Example: with new username "ann", x "ann" and y "bob" give -1.
            string username = _newLoginItem.LoginMetadata.Username;
            string xUsername = x.LoginMetadata.Username;
            string yUsername = y.LoginMetadata.Username;

            if (xUsername.Equals(username) && yUsername.Equals(username))
            {
                return 0;
            }

            if (xUsername.Equals(username) && !yUsername.Equals(username))
            {
                return -1;
            }

            if (!xUsername.Equals(username) && yUsername.Equals(username))
            {
                return 1;
            }

            // Neither username matches the target, so these two are treated as equal.
            return 0;
        }
    }
}
