using System;
using System.Data;
using System.IO;
using Tekla.Structures.Model;

namespace Velnoto
{
    // The error log of a session read back into a table: one row per line the plug-in or Velnoto Connect wrote,
    // with the GUID of the session's component it belongs to (empty when none was made).
    public class ErrorTable
    {
        public DataTable cTable;

        public ErrorTable(Log log)
        {
            // cTable stays null when the log has no file name or the file is gone, so readers must
            // check it.
            if (string.IsNullOrEmpty(log.Filename) || !File.Exists(log.Filename))
            {
                return;
            }
            cTable = new DataTable("errors");
            foreach (string column in new[] { "error_level", "component_id", "connection_id", "main_guid", "secondary_guid", "part_type", "part_id", "message", "component_guid" })
            {
                cTable.Columns.Add(column, typeof(string));
            }
            foreach (string line in File.ReadAllLines(log.Filename))
            {
                string[] fields = line.Split('\t');
                // Only the first eight tab-separated fields are read, in column order from
                // error_level to message. Shorter lines are skipped and extra fields are dropped.
                if (fields.Length < 8)
                {
                    continue;
                }
                DataRow row = cTable.NewRow();
                for (int i = 0; i < 8; i++)
                {
                    row[i] = fields[i];
                }
                // Field 1 is the component id. It is matched against the Name attribute of the
                // components listed for the run.
                row["component_guid"] = FindComponent(fields[1]);
                cTable.Rows.Add(row);
            }
        }

        // The component of this session that has the component id as its name.
        private static string FindComponent(string componentId)
        {
            // Selects each listed component in turn, and the first whose Name equals the id wins.
            // An empty string means none matched or none could be selected.
            foreach (string guid in Velnoto.lComponentList)
            {
                Connection comp = Velnoto.GetComponent(guid);
                string name = string.Empty;
                if (comp != null && comp.GetAttribute("Name", ref name) && name == componentId)
                {
                    return guid;
                }
            }
            return string.Empty;
        }
    }
}
