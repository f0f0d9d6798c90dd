using System.Xml.Serialization;

namespace IxleVia {
    /// <summary>A &lt;Company&gt; element of the stored custom jobs (StoredJobs.CustomCompanies).</summary>
    [XmlRoot(ElementName = "Company")]
    public class Company {
    }
}
