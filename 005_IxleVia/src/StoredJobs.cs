using System.Collections.Generic;
using System.Xml.Serialization;

namespace IxleVia {
    [XmlRoot(ElementName = "StoredJobs")]
    public class StoredJobs {
        [XmlElement(ElementName = "MainSettings")]
        public MainSettings MainSettings { get; set; }
        [XmlElement(ElementName = "CustomCompanies")]
        public CustomCompanies CustomCompanies { get; set; }
    }

    [XmlRoot(ElementName = "MainSettings")]
    public class MainSettings {
        [XmlElement(ElementName = "useCustomJobs")]
        public bool UseCustomJobs { get; set; }
    }

    [XmlRoot(ElementName = "CustomCompanies")]
    public class CustomCompanies {
        [XmlElement(ElementName = "Company")]
        public List<Company> Company { get; set; }
    }
}
