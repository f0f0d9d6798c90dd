/*
 * Builds a JSON sync request from a model name, a sync name, a baseline flag and the connection
 * ids of a dictionary of connections. It then POSTs the request to a URL taken from application
 * settings and returns the raw response text. On any failure it writes the exception to the
 * console, shows a message box and returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace InspectVelnoto
{
    public class sSync
    {
        public int Code;
        public string Msg;
    }
    class SyncRequest
    {
        private string _modelName, _syncName;
        private List<int> _specs;
        private bool _isbaseline;
        public SyncRequest(string modelName, string syncName, Dictionary<string, ConnectionData> data, bool isbaseline)
        {
            // Keeps only the text before the first dot, so "Plant.db1" becomes "Plant"; a name
            // without a dot is kept whole.
            _modelName = modelName.Split(new Char[] { '.' })[0];
            _syncName = syncName;
            _isbaseline = isbaseline;
            _specs = new List<int>();
            // Only each value's iConnectionId is kept, in dictionary enumeration order; keys are
            // dropped and duplicate ids stay.
            foreach (var s in data)
            {
                _specs.Add(s.Value.iConnectionId);
            }
        }

        public string toJSON()
        {
            string vRet = "";
            vRet += " {";
            vRet += "\"MN\":\"" + json.JsonHelper.EscapeString(this._modelName) + "\", ";
            vRet += "\"SNM\":\"" + json.JsonHelper.EscapeString(this._syncName) + "\", ";
            // The bool is concatenated as "True" or "False" and quoted, so it is sent as a JSON
            // string, not a JSON boolean.
            vRet += "\"BASELINE\":\"" + this._isbaseline + "\", ";

            vRet += "\"SPECS\":[";
            for (int i = 0; i < this._specs.Count; i++)
            {
                // Ids are quoted too: ids 4 and 7 give "SPECS":["4", "7"], and an empty list gives
                // [].
                vRet += "\"" + this._specs[i] + "\"";
                if (i != this._specs.Count - 1) vRet += ", ";
            }
            vRet += "] }";


            return vRet;
        }

        public string Post()
        {
            try
            {
                var data = Encoding.UTF8.GetBytes(this.toJSON());
                // The URL is the "velnoto" setting followed directly by the "sync" setting, with
                // no separator added.
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(Convert.ToString(Convert.ToString(ConfigurationManager.AppSettings["velnoto"], CultureInfo.InvariantCulture) + Convert.ToString(ConfigurationManager.AppSettings["sync"])));

                httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                // The length is the UTF-8 byte count, not the character count, and must be set
                // before the body is written.
                httpWebRequest.ContentLength = data.Length;
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";

                // The request stream must be closed before GetResponse is called.
                using (var stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }


                using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var streamReader = new StreamReader(stream))
                {
                    return streamReader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                MessageBox.Show("There was an error connecting to the Velnoto server. Please try again later or contact Velnoto support.");

                // Callers cannot tell this empty result from a server that returned an empty body.
                return "";
            }
        }
    }
}
