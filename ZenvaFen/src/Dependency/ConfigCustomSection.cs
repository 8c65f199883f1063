using System.Collections.Generic;
using System.Net.Http;

namespace ZenvaFen.Dependency
{
    /// <summary>
    /// Provides a default schema for loading custom maintenance
    /// pages directly to the main menu
    /// </summary>
    public class ConfigCustomSection
    {
        public IEnumerable<IMenuItem> Items { get; }

        public string Name { get; }

        /// <summary>
        /// Construct a configuration details section
        /// </summary>
        /// <param name="name">The name of the section (Context Instance)</param>
        /// <param name="items">The menu items of the section</param>
        public ConfigCustomSection(string name, IMenuItem[] items)
        {
            // The array is kept as given; later changes to it show through Items.
            Items   = items;
            Name    = name;
        }
    }
}
