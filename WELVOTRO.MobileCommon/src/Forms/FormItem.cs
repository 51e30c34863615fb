/*
 * Defines form items and the answers given to them as data contracts with short member names. A
 * FormItem holds a question, an integer type code, optional choices in QuestionItemList, and
 * conditions nested as FormItemAndCondition entries, each holding FormItemOrCondition entries that
 * name a QuestionID and optionally a QuestionItemID. A FormItemAnswer ties answer values to a
 * FormItemID; its FormIndex is kept out of serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon.Forms
{
    /// <summary>
    /// The numeric values form the contract, because FormItem.FormItemType stores a plain int;
    /// renumbering changes how stored items are read.
    /// </summary>
    public enum eFormItemType
    {
        Information = 0,
        PictureUploadQuestion = 1,
        MultiChoiceQuestion = 2,
        RadioButtonQuestion = 3,
        IntegerQuestion = 4,
        DateTimeQuestion = 5,
        DecimalQuestion = 6,
        VideoUploadQuestion = 7,
        FileUploadQuestion = 8,
        TextQuestion = 9,
        MultiPictureUploadQuestion = 10,
    }

    [DataContract]
    public class FormItem
    {
        [DataMember(Name = "_1")]
        public int FormItemID { get; set; }

        [DataMember(Name = "_2")]
        public int RowOrder { get; set; }

        [DataMember(Name = "_3")]
        public string Question { get; set; }

        /// <summary>
        /// Plain int rather than eFormItemType, so any value deserializes; cast to the enum before
        /// comparing.
        /// </summary>
        [DataMember(Name = "_4")]
        public int FormItemType { get; set; }

        /// <summary>
        /// No property here uses the names _5 or _8.
        /// </summary>
        [DataMember(Name = "_6")]
        public string Description { get; set; }

        [DataMember(Name = "_7")]
        public List<QuestionItem> QuestionItemList { get; set; }

        [DataMember(Name = "_9")]
        public List<string> FormItemQuestionProperties { get; set; }

        [DataMember(Name = "_10")]
        public List<FormItemAndCondition> FormItemAndConditionList { get; set; }

        /// <summary>
        /// Nullable here but non-nullable in FormItemOrCondition, which always carries a question
        /// ID.
        /// </summary>
        [DataMember(Name = "_11")]
        public int? QuestionID { get; set; }
    }

    [DataContract]
    public class FormItemAndCondition
    {
        [DataMember(Name = "_1")]
        public List<FormItemOrCondition> FormItemOrConditionList { get; set; }
    }

    [DataContract]
    public class FormItemOrCondition
    {
        /// <summary>
        /// Nullable, so a condition may name a question without a specific choice.
        /// </summary>
        [DataMember(Name = "_1")]
        public int? QuestionItemID { get; set; }

        [DataMember(Name = "_2")]
        public int QuestionID { get; set; }
    }

    [DataContract]
    public class FormItemAnswer
    {

        [DataMember(Name = "_1")]
        public List<QuestionItemAnswer> QuestionItemAnswerList { get; set; }

        [DataMember(Name = "_2")]
        public int FormItemID { get; set; }

        /// <summary>
        /// Excluded from serialization, so it is lost on a round trip and must be set again
        /// locally.
        /// </summary>
        [IgnoreDataMember]
        public int FormIndex { get; set; }
    }

    [DataContract]
    public class QuestionItem
    {
        [DataMember(Name = "_1")]
        public int RowOrder { get; set; }

        [DataMember(Name = "_2")]
        public string Value { get; set; }

        [DataMember(Name = "_3")]
        public int QuestionItemID { get; set; }
    }

    [DataContract]
    public class QuestionItemAnswer
    {
        [DataMember(Name = "_1")]
        public int QuestionItemID { get; set; }

        [DataMember(Name = "_2")]
        public string Value { get; set; }

        [DataMember(Name = "_3")]
        public string ValueType { get; set; }

        [DataMember(Name = "_4")]
        public int ValueOrder { get; set; }
    }
}
