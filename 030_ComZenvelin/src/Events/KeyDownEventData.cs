/*
 * Carries the modifier keys and the key of a key press as an event payload that is read-only after
 * construction.
 */
using EventCore;
using System.Windows.Input;

namespace Com.Zenvelin.Events
{
    internal class KeyDownEventData : EventData
    {
        private readonly ModifierKeys modifierKeys;
        private readonly Key key;

        public ModifierKeys GetModifierKeys
        {
            get
            {
                return modifierKeys;
            }
        }

        public Key GetKey
        {
            get
            {
                return key;
            }
        }

        /// <summary>
        /// Leaves both fields at their enum defaults, ModifierKeys.None and Key.None.
        /// </summary>
        public KeyDownEventData()
            : base()
        {
        }

        public KeyDownEventData(ModifierKeys modifierKeys, Key key)
        {
            this.key = key;
            this.modifierKeys = modifierKeys;           
        }
    }
}
