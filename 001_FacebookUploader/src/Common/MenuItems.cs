/*
 * Menu entries for privacy and friend-list choices, all sharing a Name that is used as their
 * display text.
 */
using System;

using FacebookUploader.Common;

namespace FacebookUploader.Common
{
    class MenuItemBase
    {
        private string name;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Controls that display items through ToString show this Name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    class PrivacyMenuItem : MenuItemBase
    {
        private PrivacySetting privacySetting;

        public PrivacySetting PrivacySetting
        {
            get { return privacySetting; }
            set { privacySetting = value; }
        }
    }

    class FriendListMenuItem : MenuItemBase
    {
        public String ID;
    }
}
