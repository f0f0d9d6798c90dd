/*
 * Defines the XML shape of review notes kept with a model: an EORAPPROVAL note, a CEAPPROVAL note,
 * and a question comment with an image field, each mapped to an element of the same name under
 * InModelData. The beamData class pairs a Tekla beam and two connections with one such record.
 */
using System.Xml.Serialization;
using Tekla.Structures.Model;

namespace InspectVelnoto
{
    [XmlRoot("InModelData")]
    public class  InModelData
    {

        [XmlElement("EORAPPROVAL")]
        public EORAPPROVAL EORAPPROVAL { get; set; }

        [XmlElement("CEAPPROVAL")]
        public CEAPPROVAL CEAPPROVAL { get; set; }

        [XmlElement("QUESTIONS")]
        public QUESTIONS QUESTIONS { get; set; }

        /// <summary>
        /// Creating every section here means code can set a note without null checks, and
        /// serializing a fresh instance writes all three child elements, even while their strings
        /// are null.
        /// </summary>
        public InModelData()
        {
            EORAPPROVAL = new EORAPPROVAL();
            CEAPPROVAL = new CEAPPROVAL();
            QUESTIONS = new QUESTIONS();
        }
    }

    [XmlRoot("EORAPPROVAL")]
    public class EORAPPROVAL
    {
        [XmlElement("EORSUBMITTAL_NOTE")]
        public string EORSUBMITTAL_NOTE { get; set; }

    }

    [XmlRoot("CEAPPROVAL")]
    public class CEAPPROVAL
    {
        [XmlElement("CESUBMITTAL_NOTE")]
        public string CESUBMITTAL_NOTE { get; set; }

    }

    [XmlRoot("QUESTIONS")]
    public class QUESTIONS
    {
        [XmlElement("QUESTIONCOMMENT")]
        public string QUESTIONCOMMENT { get; set; }

        [XmlElement("QUESTIONIMAGES")]
        public string QUESTIONIMAGES { get; set; }
    }


    internal class beamData
    {
        internal Beam beam { get; set; }
        internal Connection connection1 { get; set; }
        internal Connection connection2 { get; set; }
        internal InModelData inmodeldata { get; set; }
        /// <summary>
        /// The references are stored as given, with no null checks, so any of them may be null.
        /// </summary>
        internal beamData(Beam beam, Connection connection1, Connection connection2, InModelData inmodeldata)
        {
            this.beam = beam;
            this.connection1 = connection1;
            this.connection2 =connection2;
            this.inmodeldata = inmodeldata;

        }
    }

}
