using System.Collections.Generic;

namespace IxleVia {
    /// <summary>The company and job the export runs for, and the jobs the user may run, as the server lists them (ExportResponse).</summary>
    internal static class CompanyJobDetails {
        public static string selectedEnvironment = string.Empty;
        public static string selectedJobId = string.Empty;
        public static IDictionary<string, ExportResponseElement> jobs = new Dictionary<string, ExportResponseElement>();
    }
}
