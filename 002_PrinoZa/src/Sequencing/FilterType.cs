using System;
using System.Xml.Serialization;

namespace PrinoZa.Sequencing {
    // Filter Type Enumeration
    public enum FilterType { Normal, ReverseFilter }
}
