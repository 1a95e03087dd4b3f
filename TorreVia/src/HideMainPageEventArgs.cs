/*
 * Event data carrying one flag: whether to hide the main page.
 */
using System;

namespace TorreVia
{
    public class HideMainPageEventArgs : EventArgs
    {
        public bool HideMainPage { get; set; }
    }
}
