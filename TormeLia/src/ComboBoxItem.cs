using System;

namespace TormeLia
{
    /// <summary>
    /// Wrapper class for a simulation parameter combobox item.
    /// </summary>
    public class ComboBoxItem
    {
        /// <summary>
        /// The GUID.
        /// </summary>
        public Guid guid;
        /// <summary>
        /// The key.
        /// </summary>
        public String key;
        /// <summary>
        /// The value.
        /// </summary>
        public String value;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComboBoxItem"/> class.
        /// </summary>
        /// <param name="guid">The Guid.</param>
        /// <param name="value">The value.</param>
        public ComboBoxItem(Guid guid, String value)
        {
            // The key stays null for items built from a GUID.
            this.guid = guid;
            this.value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComboBoxItem"/> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public ComboBoxItem(String key, String value)
        {
            // The GUID stays empty for items built from a key.
            this.key = key;
            this.value = value;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override String ToString()
        {
            // The combo box shows the value text, never the key or GUID.
            return value;
        }
    }
}
