/*
 * Keeps window placement preferences in XML: a View element holds a title attribute and one Window
 * child whose four integer attributes give left offset, top offset, width and height. Each class
 * can be built fresh from a document, which creates new elements with defaults, or wrapped around
 * an existing node, which reads its attributes. Changes flow from ViewPref down to WindowPref,
 * which keeps its fields and its element's attributes in step. RECT edges are converted to an
 * offset plus a size and back.
 */
using System.Xml;

namespace InspectVelnoto
{
    public class PreferenceSet : XmlElement
    {
        public PreferenceSet(string prefix, string localName, string namespaceURI, XmlDocument doc) : base(prefix, localName, namespaceURI, doc) { }
    }

    public class WindowPref
    {
        public int iLeftOffset;
        public int iTopOffset;
        public int iWidth;
        public int iHeight;
        public XmlElement xmlWindowPref;

        public WindowPref(XmlDocument doc, int leftoffset = 60, int topoffset = 60, int width = 500, int height = 300)
        {
            xmlWindowPref = doc.CreateElement("Window");
            iLeftOffset = leftoffset;
            iTopOffset = topoffset;
            iWidth = width;
            iHeight = height;
            xmlWindowPref.SetAttribute("leftoffset", iLeftOffset.ToString());
            xmlWindowPref.SetAttribute("topoffset", iTopOffset.ToString());
            xmlWindowPref.SetAttribute("width", iWidth.ToString());
            xmlWindowPref.SetAttribute("height", iHeight.ToString());        
        }

        public WindowPref(XmlNode windownode)
        {
            xmlWindowPref = windownode as XmlElement;
            // Missing or non-numeric attributes fail TryParse and fall back to the same defaults
            // the other constructor uses: 60, 60, 500, 300.
            if (!int.TryParse(xmlWindowPref.GetAttribute("leftoffset"), out iLeftOffset))
                iLeftOffset = 60;
            if (!int.TryParse(xmlWindowPref.GetAttribute("topoffset"), out iTopOffset))
                iTopOffset = 60;
            if (!int.TryParse(xmlWindowPref.GetAttribute("width"), out iWidth))
                iWidth = 500;
            if (!int.TryParse(xmlWindowPref.GetAttribute("height"), out iHeight))
                iHeight = 300;
        }

        public void SetWindow(int leftoffset, int topoffset, int width, int height)
        {
            iLeftOffset = leftoffset;
            iTopOffset = topoffset;
            iWidth = width;
            iHeight = height;
            
            // RemoveAll clears all attributes and children first, so afterwards the element holds
            // exactly the four attributes written below.
            xmlWindowPref.RemoveAll();
            xmlWindowPref.SetAttribute("leftoffset", iLeftOffset.ToString());
            xmlWindowPref.SetAttribute("topoffset", iTopOffset.ToString());
            xmlWindowPref.SetAttribute("width", iWidth.ToString());
            xmlWindowPref.SetAttribute("height", iHeight.ToString());
            
        }

        public void UpdatePrefs(RECT pos )
        {
            // Converts edges to a size. For example, Left 100 and Right 600 give a width of 500.
            this.SetWindow(pos.Left, pos.Top, pos.Right - pos.Left, pos.Bottom - pos.Top);            
        }
        
        /// <summary>
        /// Inverse of UpdatePrefs: a left offset of 60 and a width of 500 give Right 560.
        /// </summary>
        public void GetRect(ref RECT pos)
        {
            pos.Left = iLeftOffset;
            pos.Right = iLeftOffset + iWidth;
            pos.Top = iTopOffset;
            pos.Bottom = iTopOffset + iHeight;
        }    
            
    }

    public class ViewPref
    {
        public XmlElement xmlViewPref;
        public string sTitle;
        public WindowPref cWindow;
        
        public ViewPref(XmlDocument doc, string title, int leftoffset = 60, int topoffset = 60, int width = 500, int height = 300)
        {
            sTitle = title;
            xmlViewPref = doc.CreateElement("View");
            xmlViewPref.SetAttribute("title", sTitle);
            cWindow = new WindowPref(doc, leftoffset, topoffset, width, height);
            // The Window element becomes a child of View, so later SetWindow calls change this
            // same node inside the View tree.
            xmlViewPref.AppendChild(cWindow.xmlWindowPref);
        }

        public ViewPref(XmlNode viewnode)
        {
            xmlViewPref = viewnode as XmlElement;
            sTitle = xmlViewPref.GetAttribute("title");
            // The XPath is relative to the View node and takes its first Window child only.
            XmlNode windownode = xmlViewPref.SelectSingleNode("child::Window");
            cWindow = new WindowPref(windownode);
        }

        public void UpdatePrefs(RECT pos)
        {
            cWindow.UpdatePrefs(pos);
        }
        
        public void GetRect(ref RECT pos)
        {
            cWindow.GetRect(ref pos);
        }
    
    }


}
