using System;
using System.Collections.Generic;
using System.Text;

using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Tekla.Structures.Geometry3d;

using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Management;
using System.Windows.Forms;
using System.Threading;

namespace InspectVelnoto
{
    // Simple class to manage creating and redrawing the views
    public class ViewHandler
    {
        /// <summary>
        /// These statics are shared by all instances. Each constructor overwrites iProcessId, which
        /// every static lookup below uses.
        /// </summary>
        public static bool bUseMacro = false;
        public static uint iProcessId = 0;
        public Model model;
        public IQView cTopView;
        public IQView cFrontView;
        public String sTopTitle;
        public String sFrontTitle;
        public static IntPtr iMDIWindow = IntPtr.Zero;

        static public String createViewMacroPath = String.Empty;

        public const double workAreaOffset = 60 * 2.54; // inches->cm
        /// <summary>
        /// 120 × 2.54 = 304.8, used both as view depth and as padding for zoom. workAreaOffset is
        /// 152.4.
        /// </summary>
        public const double viewAreaOffset = 120 * 2.54;
        public const double zoomFactor = 0.8;

        // get any preferences that have been set
        public Preferences cPreferences;

        public ViewHandler(uint processId, Model thismodel, Preferences prefs)
        {
            cPreferences = prefs;

            sTopTitle = "Velnoto Top View";
            sFrontTitle = "Velnoto Front View";

            iProcessId = processId;
            model = thismodel;

            InitializeViews();
        }

        /// <summary>
        /// Both IQView objects are created first. A view only replaces cTeklaView when an existing
        /// model view matches, and with several matches the last one wins.
        /// </summary>
        private void InitializeViews()
        {
            cTopView = new IQView(sTopTitle, cPreferences);
            cFrontView = new IQView(sFrontTitle, cPreferences);

            //check if views already exist
            ModelViewEnumerator viewEnum = Tekla.Structures.Model.UI.ViewHandler.GetAllViews();

            //trims any spaces and (numbers) from inside the brackets
            char[] trimChars = { '(', ')', ' ' };
            while (viewEnum.MoveNext())
            {
                Tekla.Structures.Model.UI.View thisView = viewEnum.Current;
                // Trim strips these characters only from the ends, so "(Velnoto Top View)" becomes
                // "Velnoto Top View". Characters inside the name are left as they are.
                String sTrimName = thisView.Name.Trim(trimChars);
                if (sTrimName == sTopTitle)
                {
                    cTopView.SetView(thisView);
                }
                else if (sTrimName == sFrontTitle)
                {
                    cFrontView.SetView(thisView);
                }
            }


        }

        /// <summary>
        /// Returns the first view whose trimmed name equals viewname, or null when none does.
        /// </summary>
        public static Tekla.Structures.Model.UI.View GetView(string viewname)
        {
            //check if views already exist
            Tekla.Structures.Model.UI.ModelViewEnumerator viewEnum = Tekla.Structures.Model.UI.ViewHandler.GetAllViews();

            //trims any spaces and (numbers) from inside the brackets
            char[] trimChars = { '(', ')', ' ' };
            while (viewEnum.MoveNext())
            {
                Tekla.Structures.Model.UI.View thisView = viewEnum.Current;
                String sTrimName = thisView.Name.Trim(trimChars);
                if (sTrimName == viewname)
                {
                    return thisView;
                }
            }

            return null;
        }

        // Function to get "Limits" of plan view for a beam
        public void ShowViewData(int iId, bool bConnEnd1)
        {
            // The views are refreshed before the beam lookup. An unknown id throws after they are
            // already refreshed.
            cTopView.UpdateView();
            cFrontView.UpdateView();

            Beam newBeam = new Beam();
            newBeam.Identifier.ID = iId;
            if (!newBeam.Select())
            {
                throw new Exception("Could not find filler beam: " + iId);
            }

            GetTopView(newBeam, bConnEnd1);
            GetFrontView(newBeam, bConnEnd1);

        }

        /// <summary>
        /// If a report property is missing, that extent stays 0 and the box covers only the axis
        /// line plus the buffer.
        /// </summary>
        private AABB GetBoundingBox(ModelObject obj)
        {
            CoordinateSystem coords = obj.GetCoordinateSystem();

            double height = 0;
            // Get the profile height of the object
            obj.GetReportProperty("PROFILE.HEIGHT", ref height);

            double width = 0;
            // Get the profile width of the object
            obj.GetReportProperty("PROFILE.WIDTH", ref width);

            return GetMinPoint(coords, height, width, workAreaOffset);
        }
        /// <summary>
        /// Treats AxisX as the vector from Origin to the far end of the part. For each axis, min
        /// and max come from whichever of Origin and Origin+AxisX is smaller. With Origin.X = 1000,
        /// AxisX.X = -500 and buffer 152.4, this gives Xmin = 347.6 and Xmax = 1152.4.
        /// </summary>
        private AABB GetMinPoint(CoordinateSystem coords, double height, double width, double buffer)
        {
            double Xmin, Xmax, Ymin, Ymax, Zmin, Zmax;
            if (coords.AxisX.X >= 0)
            {
                Xmin = coords.Origin.X - buffer;
                Xmax = coords.Origin.X + coords.AxisX.X + buffer;
            }
            else
            {
                Xmin = coords.Origin.X + coords.AxisX.X - buffer;
                Xmax = coords.Origin.X + buffer;
            }
            if (coords.AxisX.Y >= 0)
            {
                Ymin = coords.Origin.Y - buffer;
                Ymax = coords.Origin.Y + coords.AxisX.Y + buffer;
            }
            else
            {
                Ymin = coords.Origin.Y + coords.AxisX.Y - buffer;
                Ymax = coords.Origin.Y + buffer;
            }
            if (coords.AxisX.Z >= 0)
            {
                Zmin = coords.Origin.Z - buffer;
                Zmax = coords.Origin.Z + coords.AxisX.Z + buffer;
            }
            else
            {
                Zmin = coords.Origin.Z + coords.AxisX.Z - buffer;
                Zmax = coords.Origin.Z + buffer;
            }

            // Height is laid along AxisY and width along AxisX × AxisY. Both are added with
            // absolute components to each side, so a rotated profile still gets an axis-aligned
            // box that fully contains it.
            Tekla.Structures.Geometry3d.Vector OtherDimension1 = coords.AxisY.GetNormal();
            Tekla.Structures.Geometry3d.Vector OtherDimension2 = coords.AxisX.Cross(OtherDimension1);

            OtherDimension1.Normalize(height);
            OtherDimension2.Normalize(width);

            Xmin -= Math.Abs(OtherDimension1.X);
            Xmax += Math.Abs(OtherDimension1.X);
            Ymin -= Math.Abs(OtherDimension1.Y);
            Ymax += Math.Abs(OtherDimension1.Y);
            Zmin -= Math.Abs(OtherDimension1.Z);
            Zmax += Math.Abs(OtherDimension1.Z);

            Xmin -= Math.Abs(OtherDimension2.X);
            Xmax += Math.Abs(OtherDimension2.X);
            Ymin -= Math.Abs(OtherDimension2.Y);
            Ymax += Math.Abs(OtherDimension2.Y);
            Zmin -= Math.Abs(OtherDimension2.Z);
            Zmax += Math.Abs(OtherDimension2.Z);

            return new AABB(new Tekla.Structures.Geometry3d.Point(Xmin, Ymin, Zmin), new Tekla.Structures.Geometry3d.Point(Xmax, Ymax, Zmax));
        }
        private void GetTopView(Beam beam, bool bConnEnd1)
        {
			// Re-reads the beam so the coordinate system reflects the current model.
			beam.Select();

            if (cTopView.cTeklaView == null) { return; }

            // get view camera to modify it's direction
            ViewCamera cam = new ViewCamera();
            cam.View = cTopView.cTeklaView;
            cam.Select();

            // Get the coordinates of the beam
			CoordinateSystem viewCoords = beam.GetCoordinateSystem();

            // viewCoords is "upside down" relative to out original plan
            if (viewCoords.AxisY.Z < 0)
            {
                viewCoords.AxisY = -1 * viewCoords.AxisY;
            }

            // Give the viewpoint the Origin of the beam
            cTopView.cTeklaView.ViewCoordinateSystem.Origin = viewCoords.Origin;
			cTopView.cTeklaView.ViewCoordinateSystem.AxisX = viewCoords.AxisX.GetNormal();
            // The Y will be the same since we are basically keeping the same plane
            cTopView.cTeklaView.ViewCoordinateSystem.AxisY = viewCoords.AxisY.Cross(viewCoords.AxisX).GetNormal();

            // give extra data to the view depth so we have full coverage
            cTopView.cTeklaView.ViewDepthDown = viewAreaOffset;
            cTopView.cTeklaView.ViewDepthUp = viewAreaOffset;

            // Get the limits to figure out the boundary box of the view
            AABB boundbox = GetBoundingBox(beam);

            // The work area uses the flipped-free beam coordinates from GetBoundingBox, not
            // viewCoords.
            cTopView.cTeklaView.WorkArea = boundbox;

            // Get the "global DOWN" vector to get to our view
            Vector viewdown = viewCoords.AxisY.GetNormal();

            // Look from Down to Up
            cam.DirectionVector = -1 * viewdown;

            // make the up Y axis so everything is viewed "cleanly"
            cam.UpVector = cTopView.cTeklaView.ViewCoordinateSystem.AxisY;

            // This is a fixed 360 in (914.4) viewing length, not the beam's real length. The
            // camera sits half of it (457.2) along the axis.
            double beamLength = 360 * 2.54;


            // look from the far side back towards the center of the beam
            if (bConnEnd1)
            {
                // look from end of the beam towards center
                cam.Location = viewCoords.Origin + 0.5 * beamLength * viewCoords.AxisX.GetNormal();
            }
            else
            {
				// Origin + AxisX is the far end, so this places the camera 457.2 back from that
				// end toward the start.
				cam.Location = viewCoords.Origin + viewCoords.AxisX
											+ (-0.5 * beamLength * viewCoords.AxisX.GetNormal());
            }

            // adjust zoom factor based on width of viewport (in metric)
            double zoomFactor1 = zoomFactor * (beamLength + viewAreaOffset) / cTopView.cSize.Width;
            double height = 0;
            // The top view fits to the profile width, the front view to the profile height. Both
            // fall back to 304.8 when the property is missing or 0.
            if (!beam.GetReportProperty("PROFILE.WIDTH", ref height) || height == 0)
                height = viewAreaOffset;
            double zoomFactor2 = zoomFactor * (height + viewAreaOffset * 2) / cTopView.cSize.Height;
            // The larger factor wins so both the length and the cross-section fit. Example: (914.4
            // + 304.8) × 0.8 / 800 = 1.219, and (200 + 609.6) × 0.8 / 600 = 1.079, so 1.219 is
            // used.
            cam.ZoomFactor = Math.Max(zoomFactor1, zoomFactor2);

            // apply property changes to view (so we can see them) & camera edits to the pic
            cTopView.cTeklaView.Modify();
            cam.Modify();
            cam.Modify();
        }
        private void GetFrontView(Beam beam, bool bConnEnd1)
        {
            beam.Select();

            if (cFrontView.cTeklaView == null) { return; }

            // The view is applied once before the camera is selected, so the camera reads the
            // updated work area.
            cFrontView.cTeklaView.Select();

			CoordinateSystem beamCoords = beam.GetCoordinateSystem();

            if (beamCoords.AxisY.Z < 0)
            {
                beamCoords.AxisY = -1 * beamCoords.AxisY;
            }

			cFrontView.cTeklaView.ViewCoordinateSystem.Origin = beamCoords.Origin;


            // give extra data to the view depth so we have full coverage
            cFrontView.cTeklaView.ViewDepthDown = viewAreaOffset;
            cFrontView.cTeklaView.ViewDepthUp = viewAreaOffset;

            // Get the limits to figure out the boundary box of the view
            AABB boundbox = GetBoundingBox(beam);

            cFrontView.cTeklaView.WorkArea = boundbox;
            cFrontView.cTeklaView.Modify();

            ViewCamera cam = new ViewCamera();
            cam.View = cFrontView.cTeklaView;
            cam.Select();

            // Looks along the negative of AxisX × AxisY, with the flipped AxisY as up. This keeps
            // the front view level.
            Vector viewright = -1 * (beamCoords.AxisX.Cross(beamCoords.AxisY)).GetNormal();
            cam.DirectionVector = viewright;
            cam.UpVector = beamCoords.AxisY.GetNormal();

            double beamLength = 360 * 2.54;
            // look from the far side back towards the center of the beam


            if (bConnEnd1)
            {
                // look from end of the beam towards center
                cam.Location = beamCoords.Origin + 0.5 * beamLength * beamCoords.AxisX.GetNormal();
            }
            else
            {
                // look from the end of the beam towards center
				cam.Location = beamCoords.Origin + (Tekla.Structures.Geometry3d.Point)beamCoords.AxisX
											+ (-0.5 * beamLength * beamCoords.AxisX.GetNormal());
            }

            // adjust zoom factor based on width of viewport (in metric)
            double zoomFactor1 = zoomFactor * (beamLength + viewAreaOffset) / cFrontView.cSize.Width;
            double height = 0;
            if (!beam.GetReportProperty("PROFILE.HEIGHT", ref height) || height == 0)
                height = viewAreaOffset;
            double zoomFactor2 = zoomFactor * (height + viewAreaOffset * 2) / cFrontView.cSize.Height;
            cam.ZoomFactor = Math.Max(zoomFactor1, zoomFactor2);

            // apply property changes to view (so we can see them) & camera edits to the pic
            cFrontView.cTeklaView.Modify();
            cam.Modify();
            cam.Modify();
        }

        // Simple class for storing window info
        internal class ApiWindow
        {
            public IntPtr hWnd = IntPtr.Zero;
            public uint iPID = 0;
            public string MainWindowTitle = "";
            public string ClassName = "";
        }

        /// <summary>
        /// Class that allows us to iterate over the windows of our high (main window), get
        /// the list, and return their associated properties for later use.
        /// </summary>
        internal class WindowsEnumerator
        {
            List<ApiWindow> _listChildren = new List<ApiWindow>();
            List<ApiWindow> _listThreadWindows = new List<ApiWindow>();
            List<ApiWindow> _listTopLevel = new List<ApiWindow>();

            //list to store the top most windows in the parent
            string _topLevelClass="";
            //helper string to store the given className
            string _childClass = "";

            // Looks at window itself
            public List<ApiWindow> GetTopLevelWindows(string className = "" )
            {
                // _listTopLevel is never reset, so each call on the same instance appends to what
                // earlier calls found.
                _topLevelClass=className;
                //enumerates over every top level window using given callback function
                NativeMethods.EnumWindows(new NativeMethods.EnumCallBackDelegate(EnumWindowProc), (IntPtr)0);
                return _listTopLevel;
            }

            public List<ApiWindow> GetChildWindows(IntPtr hwnd)
            {
                _listChildren = new List<ApiWindow>();
                // do equivalent EnumWindows, but for the children of given window pointer hwnd
                NativeMethods.EnumChildWindows(hwnd, new NativeMethods.EnumCallBackDelegate(EnumChildWindowProc), IntPtr.Zero);
              return _listChildren;
            }

            public List<ApiWindow> GetThreadWindows(int thread)
            {
                _listThreadWindows = new List<ApiWindow>();
                NativeMethods.EnumThreadWindows(thread, new NativeMethods.EnumThreadWindowsCallback(EnumThreadWindowProc), IntPtr.Zero);
                return _listThreadWindows;
            }

            /// <summary>
            /// Depth-first search of the window tree for the MDI client. Returns IntPtr.Zero when
            /// none exists.
            /// </summary>
            public static IntPtr GetMDIClientWindow(IntPtr parent_hwnd)
            {
                IntPtr result = NativeMethods.FindWindowEx(parent_hwnd, IntPtr.Zero, "MDIClient", null);
                if (result != IntPtr.Zero)
                    return result;

                // do this recursively
                for (IntPtr child = NativeMethods.FindWindowEx(parent_hwnd, IntPtr.Zero, null, null); child != IntPtr.Zero; child = NativeMethods.FindWindowEx(parent_hwnd, child, null, null))
                {
                    result = GetMDIClientWindow(child);
                    if (result != IntPtr.Zero)
                        return result;
                }

                return result;
            }

            //overload of GetChildWindows, takes in another string parameter containing the className of the children to find
            public List<ApiWindow> GetChildWindows(IntPtr hwnd, string childClass)
            {
                // _childClass is kept on the instance, so a later GetChildWindows(hwnd) still
                // filters by this class.
                _childClass = childClass;
                return GetChildWindows(hwnd);
            }

            //callback function for GetTopLevelWindows, sets "_listTopLevel" to be the top most level windows that 
            //are currently opened
            private int EnumWindowProc(IntPtr hwnd, int lParam)
            {
                // Only parentless, visible windows are kept. Class names compare
                // case-insensitively, and an empty filter keeps all.
                if ((int)NativeMethods.GetParent(hwnd) == 0 && Convert.ToBoolean(NativeMethods.IsWindowVisible(hwnd)))
                {
                    ApiWindow win = GetWindowIdentification(hwnd);

                    if ((_topLevelClass.Length == 0) || (win.ClassName.ToUpperInvariant() == _topLevelClass.ToUpperInvariant()))
                        _listTopLevel.Add(win); 
                }



                return 1;
            }

            //callback function for GetChildWindows, sets "_listChildren" to be the children windows of the given 
            //window pointer hwnd, has some logic to make sure the class of the window found matches the given className
            private int EnumChildWindowProc(IntPtr hwnd, int lParam)
            {
                //get the 'information' of the windows found in our NativeMethods.EnumChildWindows function
                ApiWindow win = GetWindowIdentification(hwnd);

                //if className has no chars(empty string) OR it's equivalent to caps-ified window name return true
                if (_childClass.Length == 0 || win.ClassName.ToUpperInvariant() == _childClass.ToUpperInvariant())
                    _listChildren.Add(win);

                return 1;
            }

            //callback function for windows with a given thread id, when the class name isn't known
            //don't EVER use this function to just check every process, that is a terrible idea
            //this function is optimized to work with the thread id and class namemade by the NativeMethods.EnumChildWindows
            //since we know the current process + thread id associated, we can iterate through those windows until we find
            //the correct class association for a particular view window
            private int EnumThreadWindowProc(IntPtr hwnd, int lParam)
            {
                //"sorts" the windows into useful things like title, className etc...
                ApiWindow win = GetWindowIdentification(hwnd);

                //if the window's title is empty , it means it's not the view window we're trying to find, so
                //we can safely ignore it and then move forward
                if (!string.IsNullOrWhiteSpace(win.MainWindowTitle))
                {
                    // Only windows with a non-blank title are collected.
                    _listThreadWindows.Add(win);
                }
                return 1;
            }

            // Get the UINT id of a thread running a given window
            public int GetWindowThread(int hwnd)
            {
                //super minimal function to check the thread associated with a given window pointer
                //we need this so we can iterate over similar threads and find other window pointers associated with the thread
                uint pIDIgnored = 0;
                // Returns the thread id; the process id is discarded.
                return (int)NativeMethods.GetWindowThreadProcessId((IntPtr)hwnd, out pIDIgnored);
            }


            //returns the className of a given window pointer via Marshalling
            private ApiWindow GetWindowIdentification(IntPtr hwnd)
            {
                //make a temporary window to return
                ApiWindow newApp = new ApiWindow();

                //call the same functions from the window i.e,...
                //NativeMethods.EnumThreadWindows -> this function -> GetWindowIdentification -> NativeMethods.SendMessage
                // -> NativeMethods.GetClassName -> back to this function -> NativeMethods.EnumThreadWindows
                // The string builder is used because marshalling class names is difficult to do with a plain old string
                // so we need the help of string builders
                StringBuilder sbTitle = new StringBuilder();
                int nLen = NativeMethods.SendMessage((int)hwnd, 14, 0, 0);
                if (nLen > 0)
                {
                    // Capacity is one more than nLen. When nLen is 0 or less, the title stays
                    // empty.
                    sbTitle = new StringBuilder(nLen + 1);
                    NativeMethods.SendMessage((int)hwnd, 13, sbTitle.Capacity, sbTitle);
                } //<- this native call fills the sbTitle with the window's title

                //we call GetClassName because it's a specific type of title that contains more specific information
                StringBuilder sbClass = new StringBuilder(64);
                // The 64-character buffer cuts off longer class names.
                NativeMethods.GetClassName((int)hwnd, sbClass, 64);

                //set the className of the class name we called above (needed to preface this next call)
                UInt32 nPid = 0;
                //again minimal function, we just need the Pid from the window pointer & sets it to "nPid" via reference
                NativeMethods.GetWindowThreadProcessId(hwnd, out nPid);

                //initialize new Window
                newApp.ClassName = sbClass.ToString();
                newApp.MainWindowTitle = sbTitle.ToString();
                newApp.hWnd = hwnd;
                newApp.iPID = nPid;


                //return the new temp app
                return newApp;
            }
        }

        //gets the pointer to the TeklaWindow associated with our API
        public IntPtr GetTeklaWindow(string name, bool ischild = true)
        {
            //get the main window, might not need to do this part each time
            IntPtr pTeklaHandle = Process.GetProcessById((int)iProcessId).MainWindowHandle;
            WindowsEnumerator app = new WindowsEnumerator();

            //loop through the children of the mainwindow until we find the TeklaView window
            if (ischild)
            {
                List<ApiWindow> children = app.GetChildWindows(pTeklaHandle);
                foreach (ApiWindow win in children)
                {
                    //we look for the views only because we want to move them into a set position
                    if (win.MainWindowTitle.EndsWith(name, StringComparison.OrdinalIgnoreCase))
                    {
                        return win.hWnd;
                    }

                }
            }

            //failsafe to look at everyhwnd from the Tekla Process(es) if somehow the views are top level
            List<ApiWindow> lastchance = app.GetTopLevelWindows();
            foreach (ApiWindow win in lastchance)
            {
                if (!ischild)
                {
                    int thread = app.GetWindowThread((int)win.hWnd);
                    List<ApiWindow> twin = app.GetThreadWindows(thread);
                    foreach (ApiWindow aboutwindow in twin)
                    {
                        if (aboutwindow.MainWindowTitle.EndsWith(name, StringComparison.OrdinalIgnoreCase))
                            return aboutwindow.hWnd;
                    }
                }
                else
                {
                    string title = win.MainWindowTitle;
                    if (!String.IsNullOrWhiteSpace(title))
                    {
                        // With no process id, any top-level window whose title starts with "Tekla"
                        // is searched.
                        if (((iProcessId == 0) && (title.StartsWith("Tekla", StringComparison.Ordinal))) ||
                            (iProcessId == win.iPID))
                        {

                            List<ApiWindow> views = app.GetChildWindows(win.hWnd);
                            foreach (ApiWindow view in views)
                            {
                                if (view.MainWindowTitle.EndsWith(name, StringComparison.OrdinalIgnoreCase))
                                    return view.hWnd;
                            }
                        }
                    }
                }
            }

            //search the title to check for our views
            return IntPtr.Zero;
        }

        /// <summary>
        /// MDIChild is true only when the view is a direct child of the main window. It is false
        /// for a top-level match or no match.
        /// </summary>
        public static IntPtr GetTeklaViewWindow(string name, out bool MDIChild)
        {
            IntPtr pTeklaHandle = Process.GetProcessById((int)iProcessId).MainWindowHandle;
            WindowsEnumerator app = new WindowsEnumerator();

            // Get views are MDIWindows (some rare settings?)
            List<ApiWindow> children = app.GetChildWindows(pTeklaHandle);
            foreach (ApiWindow win in children)
            {
                //we look for the views only because we want to move them into a set position
                if (win.MainWindowTitle.EndsWith(name, StringComparison.OrdinalIgnoreCase))
                {
                    MDIChild = true;
                    return win.hWnd;
                }
            }

            // Get views as top level windows
            MDIChild = false;
            List<ApiWindow> threads = app.GetTopLevelWindows();
            foreach (ApiWindow win in threads)
            {
                int thread = app.GetWindowThread((int)win.hWnd);
                List<ApiWindow> twin = app.GetThreadWindows(thread);
                foreach (ApiWindow aboutwindow in twin)
                {
                    if (aboutwindow.MainWindowTitle.EndsWith(name, StringComparison.OrdinalIgnoreCase))
                        return aboutwindow.hWnd;
                }
            }

            return IntPtr.Zero;
        }

        public static RECT GetMDIWindowRect()
        {
            // Default rect
            RECT rectangle = new RECT();

            // Get the MDI window if we need it
            if (iMDIWindow == IntPtr.Zero)
            {
                Process currprocess = Process.GetProcessById((int)iProcessId);
                IntPtr pTeklaHandle = currprocess.MainWindowHandle;

                // The MDI client handle is cached after the first successful lookup and reused on
                // later calls. A failed lookup stays Zero and is retried next time.
                iMDIWindow = WindowsEnumerator.GetMDIClientWindow(pTeklaHandle);
            }

            // Get the current rect position
            NativeMethods.GetWindowRect(iMDIWindow, out rectangle);

            // Return the rect
            return rectangle;
        }

        //function that moves a given window pointer hView to a new X,Y, width, heigth
        public static void MoveView(IntPtr hView, int X, int Y, int nWidth, int nHeight)
        {
            // IsWindow skips handles whose windows were already destroyed.
            if ((hView != IntPtr.Zero) && NativeMethods.IsWindow(hView))
            {
                // moves the view to the proper physical location
                NativeMethods.MoveWindow(hView, X, Y, nWidth, nHeight, true);
            }
        }

        //sees if the user can still see the title bar of the window, or is somehow stuck "off screen"
        //if the title bar is off-screen, start at 0,0 with the current width/height
        public static void CheckView(IntPtr hView, RECT currpos, bool mdi_window)
        {
            RECT clientpos = new RECT();
            if (mdi_window)
            {
                clientpos = GetMDIWindowRect();
            }

            //set the structure size so we don't get an arguement exception in the native call
            TITLEBARINFO tbi = new TITLEBARINFO();
            tbi.cbSize = (UInt32)Marshal.SizeOf(tbi);

            //set the position of the thing we need to check
            RECT posToCheck;
            //get the bounding box of the window we want to make sure is visible
            //if we can't, we will try to bound the entire window
            if (NativeMethods.GetTitleBarInfo(hView, ref tbi))
            {
                // Title bar coordinates are screen-based, so they are compared against the MDI
                // client's screen rect as they are.
                posToCheck = new RECT(tbi.rcTitleBar);
            }
            else
            {
                posToCheck = new RECT(currpos);

                if (mdi_window)
                {
                    // currpos is treated as relative to the MDI client here, so the client's
                    // screen origin is added.
                    posToCheck.Left += clientpos.Left;
                    posToCheck.Top += clientpos.Top;
                }
            }

            if (mdi_window)
            {
                // At least 40% of the checked area must be visible, otherwise the window is moved.
                if (IsInClientRect(posToCheck, clientpos, .4))
                    return;
            }
            else if (IsOnScreen(posToCheck, .4))
            {
                return;
            }

            // set our current size so we keep the same width/height
            System.Drawing.Size size = (System.Drawing.Size)currpos;

            // reset the initial guess to just be 0,0
            currpos.Left = 0;
            currpos.Top = 0;
            currpos.Right = size.Width;
            currpos.Bottom = size.Height;

            // 0,0 is the client's top-left for an MDI child and the primary screen's top-left
            // otherwise. The size is kept.
            NativeMethods.MoveWindow(hView, 0, 0, size.Width, size.Height, true);
            return;
        }

        //returns the process of the current Tekla Structures instance running
        public static UInt32 GetTeklaPid()
        {
            // Takes the first instance WMI returns. This assumes at least one instance is running.
            string ExName = "TeklaStructures.exe";
              string query = string.Format("SELECT ProcessId FROM Win32_Process WHERE Name = '{0}'", ExName);

              ManagementObjectSearcher objsearch = new ManagementObjectSearcher("root\\CIMV2", query);
              ManagementObjectCollection.ManagementObjectEnumerator colenum = objsearch.Get().GetEnumerator();
              colenum.MoveNext();

            return (UInt32)colenum.Current["ProcessId"];
        }

        // tests if a RECT is contained within another RECT and has a minimum percentage of the rect entirely visible
        public static bool IsInClientRect(RECT rect, RECT clientrect, double percentNeeded = .4)
        {
            // convert the two rects to a cool c# rect thingy
            Rectangle window = new Rectangle(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);
            Rectangle client = new Rectangle(clientrect.Left, clientrect.Top, clientrect.Right - clientrect.Left, clientrect.Bottom - clientrect.Top);

            Rectangle inter = Rectangle.Intersect(window, client);

            int area = 0;
            if (inter.Width > 0 && inter.Height > 0)
            {
                area = inter.Width * inter.Height;
            }

            // Example: a 200×100 rect needs 8000 pixels of overlap at 0.4. A rect with zero area
            // always passes.
            return area >= window.Width * window.Height * percentNeeded;
        }

        public static bool IsOnScreen(RECT rect, double percentNeeded = .4)
        {
            double area = 0;

            Rectangle window = new Rectangle(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);
            foreach (Screen current in Screen.AllScreens)
            {
                Rectangle inter = Rectangle.Intersect(window, current.WorkingArea);
                if (inter.Width > 0 && inter.Height > 0)
                {
                    // Overlap is summed over every screen's working area, so a window spanning two
                    // monitors counts both parts.
                    area += inter.Width * inter.Height;
                }
            }


            return area >= window.Width * window.Height * percentNeeded;
        }

        public static void SetCreateViewMacro()
        {
            string macroPath = null;
            string viewMacro = @"VelnotoCreateView.cs";
            try
            {
                // Only the first entry of the semicolon-separated directory list is used, with a
                // "modeling" subfolder added.
                if (!Tekla.Structures.TeklaStructuresSettings.GetAdvancedOption("XS_MACRO_DIRECTORY", ref macroPath) ||
                    string.IsNullOrEmpty(macroPath))
                {
                    throw new Exception("Could not get the macro directory for TeklaStructures.");
                }

                macroPath = macroPath.Split(';')[0];
                macroPath = Path.Combine(macroPath, "modeling\\");

                if (!Directory.Exists(macroPath))
                {
                    Directory.CreateDirectory(macroPath);
                }

                createViewMacroPath = Path.Combine(macroPath, viewMacro);
                if (File.Exists(createViewMacroPath))
                    return;

                string macro = @"namespace Tekla.Technology.Akit.UserScript
{
    public class Script
    {
        public static void Run(Tekla.Technology.Akit.IScript akit)
        {
            akit.Callback(""acmd_display_dialog"", ""dia_view_dialog"", ""main_frame"");

			akit.ValueChange(""dia_view_dialog"", ""v1_name"", ""VelnotoView"");
				akit.ValueChange(""dia_view_dialog"", ""v1_perspective"", ""0"");
				akit.ValueChange(""dia_view_dialog"", ""v1_share"", ""0"");
				akit.ValueChange(""dia_view_dialog"", ""v1_view_type"", ""1"");
				//            akit.PushButton(""v1_apply"", ""dia_view_dialog"");
				akit.PushButton(""v1_ok"", ""dia_view_dialog"");

				akit.Callback(""acmd_create_view_to_workplane"", """", ""main_frame"");
				//                                                    akit.Callback(""acmd_create_selected_part_basic_view"", """", ""View_01 window_1"");
			}

	}
	}";

                File.WriteAllText(createViewMacroPath, macro);
            }
            catch
            {
                // An empty path marks the macro as unavailable, and RunCreateViewMacro then
                // returns null.
                createViewMacroPath = string.Empty;
            }
        }

        public static Tekla.Structures.Model.UI.View RunCreateViewMacro()
        {
            // While the path is empty, every call retries writing the macro.
            if (createViewMacroPath == string.Empty)
                SetCreateViewMacro();

            try
            {
                if (string.IsNullOrWhiteSpace(createViewMacroPath))
                    return null;

                // The bare file name is resolved against the macro directory, matching where
                // SetCreateViewMacro wrote it.
                Tekla.Structures.Model.Operations.Operation.RunMacro("VelnotoCreateView.cs");

                // Polls every 50 ms with no timeout, blocking the calling thread until the macro
                // finishes.
                while (Tekla.Structures.Model.Operations.Operation.IsMacroRunning())
                {
                    Thread.Sleep(50);
                }

            }
            catch
            {
                return null;
            }
            return GetView("VelnotoView");
        }

        public static void RunBeamMarkMacro()
        {
            try
            {
                // The path is relative to the modeling macro directory. It does not wait for the
                // macro to finish, and any failure is silently ignored.
                Tekla.Structures.Model.Operations.Operation.RunMacro(@"..\drawings\BeamMarksV2.cs");
            }
            catch
            {
                return;
            }
        }
    }
}
