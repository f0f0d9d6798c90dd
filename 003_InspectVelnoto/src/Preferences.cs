/*
 * Loads the preferences file, if present, into one XmlDocument and makes a ViewPref for each View
 * child of the root, keyed by its title. Without a file it starts a document holding only an empty
 * Preferences root. Views asked for later get default nodes appended to the same document, so Save
 * writes them together with the loaded ones.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace InspectVelnoto
{
    // The window and view preferences file: <Preferences><View title="..."><Window leftoffset=".." .../></View>...</Preferences>
    public class Preferences
    {
        public string sFileName;
        public XmlDocument xmlDoc = new XmlDocument();
        public Dictionary<string, ViewPref> cViews = new Dictionary<string, ViewPref>();

        public Preferences(string filename)
        {
            sFileName = filename;
            if (File.Exists(sFileName))
            {
                xmlDoc.Load(sFileName);
                foreach (XmlNode viewnode in xmlDoc.DocumentElement.SelectNodes("child::View"))
                {
                    ViewPref view = new ViewPref(viewnode);
                    // If two View nodes share a title, the later one replaces the earlier in the
                    // dictionary.
                    cViews[view.sTitle] = view;
                }
            }
            else
            {
                xmlDoc.AppendChild(xmlDoc.CreateElement("Preferences"));
            }
        }

        // The preferences of the view with this title (the defaults when it has none yet).
        public ViewPref GetViewPref(string title)
        {
            ViewPref view;
            if (!cViews.TryGetValue(title, out view))
            {
                view = new ViewPref(xmlDoc, title);
                // Appending the new node to the document is what makes Save write this view's
                // defaults.
                xmlDoc.DocumentElement.AppendChild(view.xmlViewPref);
                cViews[title] = view;
            }
            return view;
        }

        public void Save()
        {
            // XmlDocument.Save does not create missing folders, so the folder is created first.
            Directory.CreateDirectory(Path.GetDirectoryName(sFileName));
            xmlDoc.Save(sFileName);
        }
    }
}
