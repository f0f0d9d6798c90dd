using System;
using System.IO;
using System.Text;
using System.Xml;

namespace CleanRibbon {
    class Program {

        static int Main(string[] args) {
            // 100 - missing args
            // 200 - file does not exist
            // 500 - loading or saving XML failed

            // ensure we got args
            if ( args == null || args.Length < 1 ) {
                return 100;
            }

            // parse user args
            string xmlPath = args[0].Trim();

            // ensure the file exists
            if ( !File.Exists( xmlPath ) ) {
                return 200;
            }

            // create an XML document
            XmlDocument xmlDoc = new XmlDocument();
            try {

                // load it in
                xmlDoc.Load( xmlPath );

                // find each matching dropdown button
                foreach ( XmlNode tabNode in xmlDoc.SelectNodes( "//DropdownButton[@Text='Velnoto']" ) ) {

                    // kill it
                    tabNode.ParentNode.RemoveChild( tabNode );
                }

                // save it back out, as UTF-8 without BOM
                StreamWriter innerXmlWriter = new StreamWriter( xmlPath, false, new UTF8Encoding( false ) );
                xmlDoc.Save( innerXmlWriter );
                innerXmlWriter.Close();
            } catch ( Exception ) {

                return 500;
            }

            return 0;
        }
    }
}
