using System;
using System.Drawing;

namespace InspectVelnoto
{
    // One Velnoto view: the Tekla model view of that title and its window, placed where the preferences say.
    public class IQView
    {
        public string sTitle;
        public ViewPref cViewPref;
        public Tekla.Structures.Model.UI.View cTeklaView;
        public IntPtr hWindow = IntPtr.Zero;
        public bool bMDIChild;
        // client size of the view window in pixels (the zoom is worked out from it)
        public Size cSize;

        /// <summary>
        /// Starts with the saved size, so a zoom can be worked out before the window is found.
        /// </summary>
        public IQView(string title, Preferences prefs)
        {
            sTitle = title;
            cViewPref = prefs.GetViewPref(title);
            RECT pos = new RECT();
            cViewPref.GetRect(ref pos);
            cSize = (Size)pos;
        }

        public void SetView(Tekla.Structures.Model.UI.View view)
        {
            cTeklaView = view;
        }

        // Finds the view (or makes it with the create-view macro), then finds its window and puts it in place.
        public void UpdateView()
        {
            // A view that no longer selects is looked up again by its title.
            if (cTeklaView == null || !cTeklaView.Select())
            {
                cTeklaView = ViewHandler.GetView(sTitle);
            }
            if (cTeklaView == null)
            {
                cTeklaView = ViewHandler.RunCreateViewMacro();
                if (cTeklaView != null)
                {
                    // Named after the title so that later lookups by title find it.
                    cTeklaView.Name = sTitle;
                    cTeklaView.Modify();
                }
            }

            // The view windows are Tekla's Win32 windows
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;

            hWindow = ViewHandler.GetTeklaViewWindow(sTitle, out bMDIChild);
            if (hWindow == IntPtr.Zero)
                return;
            RECT pos = new RECT();
            cViewPref.GetRect(ref pos);
            // Width and height come from the saved rectangle. For example, Left 100 and Right 900
            // give 800.
            ViewHandler.MoveView(hWindow, pos.Left, pos.Top, pos.Right - pos.Left, pos.Bottom - pos.Top);
            ViewHandler.CheckView(hWindow, pos, bMDIChild);
            RECT now;
            // Read back after MoveView and CheckView, either of which may have changed it.
            if (NativeMethods.GetWindowRect(hWindow, out now))
            {
                cSize = (Size)now;
            }
        }
    }
}
