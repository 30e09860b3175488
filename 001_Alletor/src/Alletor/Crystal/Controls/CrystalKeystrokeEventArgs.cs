using System;

namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// Keystroke EventArgs
    /// </summary>
    public class CrystalKeystrokeEventArgs:EventArgs
    {
        /// <summary>
        /// Contains current message loop data that is flaged for actions
        /// </summary>
        public System.Windows.Forms.Message msg;
        /// <summary>
        /// Contains the current keys that were pressed
        /// </summary>
        public System.Windows.Forms.Keys keyData;

        /// <summary>
        /// CrystalKeystrokeEventArgs constructor
        /// </summary>
        /// <param name="message">Message message loop</param>
        /// <param name="keys">Keys pressed</param>
        public CrystalKeystrokeEventArgs(System.Windows.Forms.Message message, System.Windows.Forms.Keys keys)
        {
            // Message is a struct, so msg holds a copy; a handler that changes it does not alter
            // the caller's message.
            this.msg = message;
            this.keyData = keys;
        }
    }
}
