// Stand-in for the platform's framework assembly: only the types and members the plug-in uses.
// EventServiceHelper writes one line per call to standard error instead of the platform's event store.
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Threading;
using System.Web.Script.Serialization;
using MarsFramework.Entities;
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.PointsBank;
using Obvifen.MMS.Entities.Performance;
using Obvifen.MMS.Entities.Performance.Interfaces;

namespace MarsFramework
{
    /// <summary>
    /// Status strings of the form "code|detail|message"; a detail may hold {placeholders}.
    /// </summary>
    public static class ErrorFields
    {
        public const string SUCCESS = "100|Request completed|Success";
        public const string MISSING_REQUIRED_FIELD = "201|Missing required field {RequiredFieldName}|Missing Required Field";
        public const string PARTICIPANT_ERROR = "202|Participant error|Participant Error";
        public const string NOT_IMPLEMENTED = "301|Operation is not implemented by this points bank|Not Implemented";
        public const string PROCESS_FAILURE = "501|{ExternalServiceCallName} failed with {ErrorCode}: {ErrorDescription}|Process Failure";
        public const string SUBSYTEM_EXCEPTION = "502|The points bank provider could not be reached|Subsystem Exception";
        public const string TIMEOUT = "504|The points bank provider timed out|Timeout";
        public const string UNKNOWN_ERROR = "599|Unknown error from the points bank provider|Unknown Error";
    }
}

namespace MarsFramework.Entities
{
    public class ServiceStatus
    {
        public int StatusCode { get; set; }
        public Collection<string> DetailedMessage { get; set; }
        public string StatusMessage { get; set; }
        public string DisplayMessage { get; set; }
    }
}

namespace MarsFramework.Helpers
{
    public static class EventServiceHelper
    {
        static readonly JavaScriptSerializer serializer = new JavaScriptSerializer();
        static readonly ConcurrentDictionary<string, int> serviceIds = new ConcurrentDictionary<string, int>();
        static int lastServiceId;

        public static void MakeLogEntry(string message, IEvent iEvent, Exception ex, string source, Severity severity)
        {
            Write(severity.ToString(), message, iEvent, ex.ToString());
        }

        public static void MakeLogEntry(string message, IEvent iEvent, string source, object logged, Severity severity)
        {
            Write(severity.ToString(), message, iEvent, logged);
        }

        public static void CreateEvent(MMSEvent mmsEvent)
        {
            Write("Event", mmsEvent.ServiceID + " " + mmsEvent.Mode, mmsEvent, mmsEvent);
        }

        public static int GetServiceIdFromServiceCode(string serviceCode)
        {
            return serviceIds.GetOrAdd(serviceCode, code => Interlocked.Increment(ref lastServiceId));
        }

        static void Write(string severity, string message, IEvent iEvent, object logged)
        {
            Console.Error.WriteLine("{0} {1} [{2}] {3}", severity, message,
                iEvent == null ? "no event" : iEvent.TransactionID, serializer.Serialize(logged));
        }
    }
}

namespace MarsFramework.Interfaces
{
    public interface IPointsBankImpl
    {
        AccountInfoSearchResult AccountInfo(ImplementationDataObject data);
        ServiceStausSearchResult ServiceStatusCheck(ImplementationDataObject data);
        CancelPointsSearchResult CancelPoints(ImplementationDataObject data);
        DemographicsSearchResult Demographics(ImplementationDataObject data);
        IssuePointsSearchResult IssuePoints(ImplementationDataObject data);
        PointBalanceSearchResult PointBalance(ImplementationDataObject data);
        RedeemPointsSearchResult RedeemPoints(ImplementationDataObject data);
        ReturnPointsSearchResult ReturnPoints(ImplementationDataObject data);
        ReversePointsSearchResult ReversePoints(ImplementationDataObject data);
        TransactionSearchResult TransactionHistory(ImplementationDataObject data);
        HoldPointsSearchResult HoldPoints(ImplementationDataObject data);
        AccountBalancesSearchResult AccountBalances(ImplementationDataObject data);
        TransactionExtendedSearchResult TransactionHistoryExtended(ImplementationDataObject data);
        AccountBalancesByDescriptionSearchResult AccountBalancesByDescription(ImplementationDataObject data);
    }
}
