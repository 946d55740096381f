// The client that a service reference to Exchange Web Services generates, cut down to the
// FindItem operation and the types and members that ExchangeCalendarService and the importer use.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace Exchange365WS
{
    internal static class Ns
    {
        internal const string Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
        internal const string Types = "http://schemas.microsoft.com/exchange/services/2006/types";
    }

    [ServiceContract(Namespace = Ns.Messages, ConfigurationName = "Exchange365WS.ExchangeServicePortType")]
    public interface ExchangeServicePortType
    {
        [OperationContract(Action = Ns.Messages + "/FindItem", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        [ServiceKnownType(typeof(CalendarItemType))]
        [ServiceKnownType(typeof(FindItemResponseMessageType))]
        FindItemResponse FindItem(FindItemRequest request);
    }

    public class ExchangeServicePortTypeClient : ClientBase<ExchangeServicePortType>, ExchangeServicePortType
    {
        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public FindItemResponse FindItem(FindItemRequest request) => Channel.FindItem(request);
    }

    [MessageContract(IsWrapped = false)]
    public class FindItemRequest
    {
        [MessageHeader(Namespace = Ns.Types)] public ExchangeImpersonationType ExchangeImpersonation;
        [MessageHeader(Namespace = Ns.Types)] public MailboxCultureType MailboxCulture;
        [MessageHeader(Namespace = Ns.Types)] public RequestServerVersion RequestServerVersion;
        [MessageHeader(Namespace = Ns.Types)] public TimeZoneContextType TimeZoneContext;
        [MessageHeader(Namespace = Ns.Types)] public DateTimePrecisionType DateTimePrecision;
        [MessageHeader(Namespace = Ns.Types)] public ManagementRoleType ManagementRole;
        [MessageBodyMember(Namespace = Ns.Messages, Order = 0)] public FindItemType FindItem;

        public FindItemRequest()
        {
        }

        public FindItemRequest(ExchangeImpersonationType exchangeImpersonation, MailboxCultureType mailboxCulture,
            RequestServerVersion requestServerVersion, TimeZoneContextType timeZoneContext, DateTimePrecisionType dateTimePrecision,
            ManagementRoleType managementRole, FindItemType findItem)
        {
            ExchangeImpersonation = exchangeImpersonation;
            MailboxCulture = mailboxCulture;
            RequestServerVersion = requestServerVersion;
            TimeZoneContext = timeZoneContext;
            DateTimePrecision = dateTimePrecision;
            ManagementRole = managementRole;
            FindItem = findItem;
        }
    }

    [MessageContract(IsWrapped = false)]
    public class FindItemResponse
    {
        [MessageBodyMember(Name = "FindItemResponse", Namespace = Ns.Messages, Order = 0)]
        public FindItemResponseType FindItemResponse1;
    }

    [XmlType(Namespace = Ns.Types)] public class ExchangeImpersonationType { }
    [XmlType(Namespace = Ns.Types)] public class MailboxCultureType { }
    [XmlType(Namespace = Ns.Types)] public class RequestServerVersion { }
    [XmlType(Namespace = Ns.Types)] public class TimeZoneContextType { }
    [XmlType(Namespace = Ns.Types)] public class ManagementRoleType { }

    [XmlType(Namespace = Ns.Types)]
    public enum DateTimePrecisionType { Seconds, Milliseconds }

    [XmlType(Namespace = Ns.Messages)]
    public class FindItemType
    {
        [XmlElement(Order = 0)] public ItemResponseShapeType ItemShape;

        [XmlElement("CalendarView", typeof(CalendarViewType), Namespace = Ns.Types, Order = 1)]
        public object Item;

        [XmlArray(Order = 2)]
        [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = Ns.Types, IsNullable = false)]
        public BaseFolderIdType[] ParentFolderIds;

        [XmlAttribute] public ItemQueryTraversalType Traversal;
    }

    [XmlType(Namespace = Ns.Types)]
    public class ItemResponseShapeType
    {
        public DefaultShapeNamesType BaseShape;
    }

    [XmlType(Namespace = Ns.Types)]
    public enum DefaultShapeNamesType { IdOnly, Default, AllProperties }

    [XmlType(Namespace = Ns.Types)]
    public enum ItemQueryTraversalType { Shallow, SoftDeleted, Associated }

    [XmlType(Namespace = Ns.Types)]
    public class CalendarViewType
    {
        [XmlAttribute] public int MaxEntriesReturned;
        [XmlIgnore] public bool MaxEntriesReturnedSpecified;
        [XmlAttribute] public DateTime StartDate;
        [XmlAttribute] public DateTime EndDate;
    }

    [XmlInclude(typeof(DistinguishedFolderIdType))]
    [XmlType(Namespace = Ns.Types)]
    public abstract class BaseFolderIdType { }

    [XmlType(Namespace = Ns.Types)]
    public class DistinguishedFolderIdType : BaseFolderIdType
    {
        [XmlAttribute] public DistinguishedFolderIdNameType Id;
    }

    [XmlType(Namespace = Ns.Types)]
    public enum DistinguishedFolderIdNameType { calendar, contacts, inbox, tasks }

    [XmlType(Namespace = Ns.Messages)]
    public class FindItemResponseType
    {
        public ArrayOfResponseMessagesType ResponseMessages;
    }

    [XmlType(Namespace = Ns.Messages)]
    public class ArrayOfResponseMessagesType
    {
        [XmlElement("FindItemResponseMessage", typeof(FindItemResponseMessageType))]
        public ResponseMessageType[] Items;
    }

    [XmlInclude(typeof(FindItemResponseMessageType))]
    [XmlType(Namespace = Ns.Messages)]
    public class ResponseMessageType
    {
        [XmlElement(Order = 0)] public string MessageText;
        [XmlElement(Order = 1)] public string ResponseCode;
        [XmlAttribute] public ResponseClassType ResponseClass;
    }

    [XmlType(Namespace = Ns.Types)]
    public enum ResponseClassType { Success, Warning, Error }

    [XmlType(Namespace = Ns.Messages)]
    public class FindItemResponseMessageType : ResponseMessageType
    {
        [XmlElement(Order = 2)] public FindItemParentType RootFolder;
    }

    [XmlType(Namespace = Ns.Types)]
    public class FindItemParentType
    {
        [XmlElement("Items", typeof(ArrayOfRealItemsType))]
        public object Item;
    }

    [XmlType(Namespace = Ns.Types)]
    public class ArrayOfRealItemsType
    {
        [XmlElement("CalendarItem", typeof(CalendarItemType))]
        public ItemType[] Items;
    }

    [XmlInclude(typeof(CalendarItemType))]
    [XmlType(Namespace = Ns.Types)]
    public class ItemType
    {
        [XmlElement(Order = 0)] public ItemIdType ItemId;
        [XmlElement(Order = 1)] public string Subject;
        [XmlArray(Order = 2)] [XmlArrayItem("String", IsNullable = false)] public string[] Categories;
    }

    [XmlType(Namespace = Ns.Types)]
    public class ItemIdType
    {
        [XmlAttribute] public string Id;
        [XmlAttribute] public string ChangeKey;
    }

    [XmlType(Namespace = Ns.Types)]
    public class CalendarItemType : ItemType
    {
        [XmlElement(Order = 3)] public DateTime Start;
        [XmlElement(Order = 4)] public DateTime End;
        [XmlElement(Order = 5)] public bool IsAllDayEvent;
        [XmlElement(Order = 6)] public string Location;
    }
}
