using System;
using System.Collections.Generic;


namespace LanraVia
{
    /// <summary>
    /// Interface for common OS function.
    /// </summary>
    public interface IHelperOS
    {
        /// <summary>
        /// Modal input box.
        /// </summary>
        void InputBox(string title, string message, List<string> nonames, Action<string> resultaction);

        /// <summary>
        /// Is internet access available.
        /// </summary>
        bool IsConnectedInternet(bool need_wifi);
    }
}
