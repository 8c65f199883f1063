/*
 * Supplies the fallback menu entries and custom sections for IConfigSource. List picks a fixed set
 * of DefaultMenuItem objects by its type argument, and CustomSections is always empty. Both
 * members are virtual, so a subclass can replace either set and keep the other.
 */
using System.Collections.Generic;
using ZenvaFen.Communication;

namespace ZenvaFen.Dependency
{
    public class DefaultConfigSource : IConfigSource
    {
        /// <summary>
        /// Returns a shared empty array, so callers enumerating sections get no items rather than
        /// null.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<ConfigCustomSection> CustomSections => Array.Empty<ConfigCustomSection>();

        #region List
        public virtual System.Collections.Generic.IEnumerable<IMenuItem> List(int type)
        {
            // Only type 2 has its own set; every other value, including 0 and negatives, falls
            // through to the three general entries below.
            switch (type)
            {
                case 2:
                    // Five entries ordered 1 to 5. Each pairs a permission number with a path made
                    // by appending an Interface route to the result of
                    // Pathing.ProcessConfigurationPath; the Settings routes differ only in their
                    // tab query value.
                    return
                    [
                        new DefaultMenuItem(){OrderNo = 1, Permission = 16, Path = Pathing.ProcessConfigurationPath("Apps_TimetableDataStore") + "/Interface/Users", Name = "User Accounts", IconVal = "groups"},
                        new DefaultMenuItem(){OrderNo = 2, Permission = 21, Path = Pathing.ProcessConfigurationPath("Apps_TimetableDataStore") + "/Interface/UserRoles", Name = "User Roles", IconVal = "vpn_key"},
                        new DefaultMenuItem(){OrderNo = 3, Permission = 17, Path = Pathing.ProcessConfigurationPath("Apps_TimetableDataStore") + "/Interface/Settings?tab=tabSAMLSSO", Name = "SSO", IconVal = "fingerprint"},
                        new DefaultMenuItem(){OrderNo = 4, Permission = 17, Path = Pathing.ProcessConfigurationPath("Apps_TimetableDataStore") + "/Interface/Settings?tab=tabSecurity", Name = "Security", IconVal = "lock"},
                        new DefaultMenuItem(){OrderNo = 5, Permission = 22, Path = Pathing.ProcessConfigurationPath("Apps_TimetableDataStore") + "/Interface/Settings?tab=tabEmail", Name = "Email Settings", IconVal = "email"},
                    ];
            }

            // Three entries whose Path is a "Main:name" action string rather than a route. They
            // are ordered 2 to 4 and set no Permission, so it stays null.
            return
            [
                new DefaultMenuItem()
                {
                    OrderNo = 2
                    , Path = "Main:openElevio"
                    , Name = "Help & Support"
                    , IconVal = "help"
                },new DefaultMenuItem()
                {
                    OrderNo = 3
                    , Path = "Main:showDisplaySettings"
                    , Name = "Display Settings"
                    , IconVal = "desktop_windows"
                },new DefaultMenuItem()
                {
                    OrderNo = 4
                    , Path = "Main:showPrint"
                    , Name = "Print"
                    , IconVal = "print"
                },
            ];
        }
        #endregion
    }
}
