/*
 * Data contracts for a laboratory report tree. A Report carries an Identifier, a Version and an
 * Order, plus lists of Investigations and Samples; each Investigation lists Samples, each Sample
 * lists Analyses, each Analysis lists Cultures, and each Culture lists Resistences. Trace is not
 * referenced by any other type here. Every member is serialized under a short positional name such
 * as "_1", so the wire keys do not depend on the property names. All values, dates included, are
 * kept as strings, so no parsing or validation happens during deserialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon.EP
{
    /// <summary>
    /// Property names can be renamed freely, but changing a DataMember Name or reusing a number
    /// breaks compatibility with data already serialized under the old key.
    /// </summary>
    [DataContract]
    public class Analysis
    {
        [DataMember(Name = "_1")]
        public string DisciplineCode { get; set; }
        [DataMember(Name = "_2")]
        public string AnalysisCode { get; set; }
        [DataMember(Name = "_3")]
        public string AnalysisName { get; set; }
        /// <summary>
        /// The value and the reference bounds are strings, so any numeric comparison needs parsing
        /// first.
        /// </summary>
        [DataMember(Name = "_4")]
        public string Value { get; set; }
        [DataMember(Name = "_5")]
        public string ValueUnit { get; set; }
        [DataMember(Name = "_6")]
        public string ValueResultText { get; set; }
        /// <summary>
        /// Nullable, so a missing flag deserializes as null and stays distinct from false.
        /// </summary>
        [DataMember(Name = "_7")]
        public bool? ValueOutOfReference { get; set; }
        [DataMember(Name = "_8")]
        public string ReferenceMin { get; set; }
        [DataMember(Name = "_9")]
        public string ReferenceOperator { get; set; }
        [DataMember(Name = "_10")]
        public string ReferenceMax { get; set; }
        [DataMember(Name = "_11")]
        public string ReferenceUnstructured { get; set; }
        [DataMember(Name = "_12")]
        public bool? Accredited { get; set; }
        [DataMember(Name = "_13")]
        public string Comment { get; set; }
        /// <summary>
        /// No initializer, so this list, like every list in these contracts, is null unless the
        /// data supplies one; check it before iterating.
        /// </summary>
        [DataMember(Name = "_14")]
        public List<Culture> CultureList { get; set; }
    }

    [DataContract]
    public class Culture
    {
        [DataMember(Name = "_1")]
        public string Growth { get; set; }
        [DataMember(Name = "_2")]
        public string Finding { get; set; }
        [DataMember(Name = "_3")]
        public string Comment { get; set; }
        [DataMember(Name = "_4")]
        public bool? IsPathological { get; set; }
        [DataMember(Name = "_5")]
        public List<Resistence> ResistenceList { get; set; }
    }

    [DataContract]
    public class Identifier
    {
        [DataMember(Name = "_1")]
        public string PatientID { get; set; }
        [DataMember(Name = "_2")]
        public string LaboratoryRequisitionID { get; set; }
        [DataMember(Name = "_3")]
        public string ReportingLabUnitID { get; set; }
        /// <summary>
        /// Date-times are carried as raw strings throughout these contracts, in whatever format the
        /// sender produced.
        /// </summary>
        [DataMember(Name = "_4")]
        public string SampleDrawDateTime { get; set; }
    }

    [DataContract]
    public class Investigation
    {
        [DataMember(Name = "_1")]
        public string Name { get; set; }
        [DataMember(Name = "_2")]
        public string Comment { get; set; }
        /// <summary>
        /// Samples can appear both here under an investigation and directly on Report.SampleList.
        /// </summary>
        [DataMember(Name = "_3")]
        public List<Sample> InvestigationSampleList { get; set; }
    }

    [DataContract]
    public class Order
    {
        [DataMember(Name = "_1")]
        public string OrderID { get; set; }
        [DataMember(Name = "_2")]
        public string AnswerToUnitID { get; set; }
        [DataMember(Name = "_3")]
        public string AnswerToHealthCareUnitID { get; set; }
        [DataMember(Name = "_4")]
        public string AnswerToProfessionalName { get; set; }
        [DataMember(Name = "_5")]
        public string AnswerToProfessionalID { get; set; }
        [DataMember(Name = "_6")]
        public string PayingUnitCode { get; set; }
        [DataMember(Name = "_7")]
        public string Comment { get; set; }
        [DataMember(Name = "_8")]
        public string ArrivedToLabDateTime { get; set; }
    }

    [DataContract]
    public class Report
    {
        [DataMember(Name = "_1")]
        public string ReportStatusCode { get; set; }
        [DataMember(Name = "_2")]
        public string ReportingLabUnitName { get; set; }
        [DataMember(Name = "_3")]
        public string ReportingLabUnitVisitAddress { get; set; }
        [DataMember(Name = "_4")]
        public string ReportingLabUnitPostalCode { get; set; }
        [DataMember(Name = "_5")]
        public string ReportingLabUnitPostalCity { get; set; }
        [DataMember(Name = "_6")]
        public Identifier Identifier { get; set; }
        /// <summary>
        /// Inside this namespace the name Version binds to the EP Version class below, not
        /// System.Version, despite the using System directive.
        /// </summary>
        [DataMember(Name = "_7")]
        public Version Version { get; set; }
        [DataMember(Name = "_8")]
        public Order Order { get; set; }
        [DataMember(Name = "_9")]
        public List<Investigation> InvestigationList { get; set; }
        [DataMember(Name = "_10")]
        public List<Sample> SampleList { get; set; }
    }

    [DataContract]
    public class Resistence
    {
        [DataMember(Name = "_1")]
        public string AntibioticsName { get; set; }
        [DataMember(Name = "_2")]
        public string SIR { get; set; }
        [DataMember(Name = "_3")]
        public string MeasurementType { get; set; }
        [DataMember(Name = "_4")]
        public string MeasurementValue { get; set; }
        [DataMember(Name = "_5")]
        public string MeasurementValueUnit { get; set; }
        [DataMember(Name = "_6")]
        public string Comment { get; set; }
    }

    [DataContract]
    public class Sample
    {
        [DataMember(Name = "_1")]
        public string SampleID { get; set; }
        [DataMember(Name = "_2")]
        public string SpecimenDescription { get; set; }
        [DataMember(Name = "_3")]
        public string Comment { get; set; }
        [DataMember(Name = "_4")]
        public string DrawDateTime { get; set; }
        [DataMember(Name = "_5")]
        public List<Analysis> AnalysisList { get; set; }
    }

    [DataContract]
    public class Trace
    {
        [DataMember(Name = "_1")]
        public string MessageID { get; set; }
        [DataMember(Name = "_2")]
        public string FromSourceSystemID { get; set; }
        [DataMember(Name = "_3")]
        public string SentDateTime { get; set; }
    }

    [DataContract]
    public class Version
    {
        /// <summary>
        /// Nullable, so an absent sequence number is null rather than zero.
        /// </summary>
        [DataMember(Name = "_1")]
        public int? ReportSequenceNumber { get; set; }
        [DataMember(Name = "_2")]
        public string ReportCreatedDateTime { get; set; }
    }

}
