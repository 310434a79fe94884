// Stand-in for the platform's entity assemblies: only the types and members the plug-in uses.
using System;
using System.Collections.Generic;
using MarsFramework.Entities;
using Obvifen.MMS.Entities.Performance;
using Obvifen.MMS.Entities.Performance.Interfaces;

namespace Obvifen.MMS.Entities.Core
{
    public class ImplementationDataObject
    {
        public object MethodData { get; set; }
        public ApplicationData appData { get; set; }
        public IEvent iEvent { get; set; }
    }

    public class ApplicationData { }

    public class ParticipantIdentity
    {
        public string accountIdentifier { get; set; }
        public List<AccountParm> accountParms { get; set; }
    }

    public class AccountParm
    {
        public string parmName { get; set; }
        public string parmValue { get; set; }
    }
}

namespace Obvifen.MMS.Entities.PointsBank
{
    using Obvifen.MMS.Entities.Core;

    public class AccountInfoSearchResult { public ServiceStatus status { get; set; } }
    public class ServiceStausSearchResult { public ServiceStatus status { get; set; } }
    public class CancelPointsSearchResult { public ServiceStatus status { get; set; } }
    public class DemographicsSearchResult { public ServiceStatus status { get; set; } }
    public class IssuePointsSearchResult { public ServiceStatus status { get; set; } }
    public class RedeemPointsSearchResult { public ServiceStatus status { get; set; } }
    public class ReturnPointsSearchResult { public ServiceStatus status { get; set; } }
    public class ReversePointsSearchResult { public ServiceStatus status { get; set; } }
    public class TransactionSearchResult { public ServiceStatus status { get; set; } }
    public class HoldPointsSearchResult { public ServiceStatus status { get; set; } }
    public class AccountBalancesSearchResult { public ServiceStatus status { get; set; } }
    public class TransactionExtendedSearchResult { public ServiceStatus status { get; set; } }
    public class AccountBalancesByDescriptionSearchResult { public ServiceStatus status { get; set; } }

    public class PointBalanceSearchResult
    {
        public ServiceStatus status { get; set; }
        public Participant participant { get; set; }
    }

    public class Participant
    {
        public ParticipantIdentity participantIdentity { get; set; }
        public ParticipantPointBalance pointBalance { get; set; }
    }

    public class ParticipantPointBalance { public string pointBalance { get; set; } }

    public class ServiceStatusCheckSearchOptions { }
    public class CancelPointsSearchOptions { }
    public class IssuePointsSearchOptions { }
    public class RedeemPointsSearchOptions { }
    public class ReturnPointsSearchOptions { }
    public class ReversePointsSearchOptions { }
    public class TransactionSearchOptions { }
    public class HoldPointsSearchOptions { }
    public class TransactionExtendedSearchOptions { }
    public class AccountBalancesByDescriptionSearchOptions { }
}

namespace Obvifen.MMS.Entities.Performance
{
    public enum Severity { Information, Error }

    public enum Mode { Activity, Success, Failure }

    public class MMSEvent : IEvent
    {
        public IEvent ParentEvent { get; set; }
        public Guid EventID { get; set; }
        public string TransactionID { get; set; }
        public int ServiceID { get; set; }
        public string ClientName { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public Mode Mode { get; set; }
    }
}

namespace Obvifen.MMS.Entities.Performance.Interfaces
{
    public interface IEvent
    {
        IEvent ParentEvent { get; set; }
        Guid EventID { get; set; }
        string TransactionID { get; set; }
        int ServiceID { get; set; }
        string ClientName { get; set; }
        DateTime StartDateTime { get; set; }
        DateTime EndDateTime { get; set; }
        Mode Mode { get; set; }
    }
}
