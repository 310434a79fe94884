/*
 * Adapts a points-bank interface to a remote card-details HTTP service. Only the point-balance
 * lookup does real work; every other operation answers with a NOT_IMPLEMENTED status. Each public
 * wrapper takes an ImplementationDataObject, unpacks MethodData, appData and iEvent, and calls the
 * matching typed overload, turning any exception from that call into a PROCESS_FAILURE status
 * instead of throwing. The point-balance path runs in a fixed order: validation, request building,
 * the HTTP GET, then response mapping. All statuses are built by PopulateStatus from
 * pipe-delimited ErrorFields strings. The typed overloads store the caller's event in the
 * marsEvent field, which the wrappers' error logging and the child provider event later read.
 */
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.PointsBank;
using MarsFramework;
using MarsFramework.Entities;
using MarsFramework.Helpers;
using MarsFramework.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using Obvifen.MMS.Entities.Performance.Interfaces;
using Obvifen.MMS.Entities.Performance;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using System.Net;
using System.Configuration;
using Blackhawk.ProviderObjects;

namespace Blackhawk
{
    /// <summary>
    /// Deriving from MarshalByRefObject means callers in another application domain reach an
    /// instance through a proxy rather than a copy, and the current domain's friendly name is
    /// written into every log entry as the source. Because marsEvent and providerEvent are instance
    /// fields that each call overwrites, calls that overlap on one instance share and replace each
    /// other's event state.
    /// </summary>
    public class BlackhawkPointBankService : MarshalByRefObject, IPointsBankImpl, IDisposable
    {
        #region Fields
        /// <summary>
        /// One serializer instance is reused for every response body, parsing JSON text into either
        /// a Card or an ErrorResponse in InvokeBlackhawkForPointBalance.
        /// </summary>
        private JavaScriptSerializer serializer = new JavaScriptSerializer();
        /// <summary>
        /// The caller's event for the operation in progress. Each typed overload assigns it on
        /// entry. The wrappers' catch blocks log against it, InitializeProviderEvent takes its
        /// ClientName from it, and its TransactionID becomes the RequestId header.
        /// </summary>
        IEvent marsEvent;
        /// <summary>
        /// A child event that times the outbound HTTP call. InitializeProviderEvent creates it
        /// before the request, and UpdateProviderEvent stamps its end time and outcome afterwards.
        /// </summary>
        IEvent providerEvent;
        #endregion

        #region Interface Methods

        /// <summary>
        /// Gets the account information of the participant with the provided information.
        /// </summary>
        /// <param name="data">An ImplementationDataObject inheritance of AccountInfoSearchOptions</param>
        /// <returns></returns>
        public AccountInfoSearchResult AccountInfo(ImplementationDataObject data)
        {
            // result stays null until the typed overload returns. So when the catch runs, the
            // assignment never completed, and the null check always builds a fresh result to carry
            // the failure status.
            AccountInfoSearchResult result = null;
            try
            {
                // A MethodData of another type becomes null through the as cast. That does no harm
                // here, because the typed AccountInfo ignores its identity argument and still
                // returns NOT_IMPLEMENTED. A null data argument throws before the call and is
                // handled by the catch below.
                result = AccountInfo(data.MethodData as ParticipantIdentity, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new AccountInfoSearchResult();

                // These three keys are the placeholder names that PopulateStatus looks for in the
                // detail template of PROCESS_FAILURE. The ErrorCode value is the numeric first
                // segment of that same ErrorFields string; for instance, an entry starting "42|"
                // yields "42".
                Dictionary<string, string> errorParameters = new Dictionary<string, string>();
                errorParameters.Add("ExternalServiceCallName", "Blackhawk");
                errorParameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                errorParameters.Add("ErrorDescription", "ProcessingError");
                // Passing true makes PopulateStatus fill DetailedMessage from the template, with
                // each key replaced by its value and the braces stripped.
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorParameters, true);
                // The entry is logged against the marsEvent field, which the typed overload sets
                // on entry. If the failure came before that assignment, as with a null data
                // argument, the entry goes to whatever event the previous call left in the field,
                // or null on a first call.
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Obvifen.MMS.Entities.Performance.Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Gets the status of the implementing service.
        /// </summary>
        /// <param name="data">An ImplementationDataObject inheritance of ServiceStatusCheckSearchOptions</param>
        /// <returns></returns>
        public ServiceStausSearchResult ServiceStatusCheck(ImplementationDataObject data)
        {
            ServiceStausSearchResult result = null;
            try
            {
                // This follows the same unpack, call and catch shape as AccountInfo. The cast to
                // ServiceStatusCheckSearchOptions has no effect on the outcome, because the typed
                // overload never reads its options.
                result = ServiceStatusCheck(data.MethodData as ServiceStatusCheckSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new ServiceStausSearchResult();

                Dictionary<string, string> errorParameters = new Dictionary<string, string>();
                errorParameters.Add("ExternalServiceCallName", "Blackhawk");
                errorParameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                errorParameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorParameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Obvifen.MMS.Entities.Performance.Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Cancels Points for the participant with the provided information.
        /// </summary>
        /// <param name="data">An ImplementationDataObject inheritance of CancelPointsSearchOptions</param>
        /// <returns></returns>
        public CancelPointsSearchResult CancelPoints(ImplementationDataObject data)
        {
            CancelPointsSearchResult result = null;
            try
            {
                // Any exception from the typed call, including one caused by a null data argument,
                // is absorbed here and reported as PROCESS_FAILURE. Callers of this wrapper
                // therefore always get a result object back rather than an exception.
                result = CancelPoints(data.MethodData as CancelPointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new CancelPointsSearchResult();

                Dictionary<string, string> errorParameters = new Dictionary<string, string>();
                errorParameters.Add("ExternalServiceCallName", "Blackhawk");
                errorParameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                errorParameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorParameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Obvifen.MMS.Entities.Performance.Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Gets the demographic information of the participant with the provided information.
        /// </summary>
        /// <param name="data">An ImplementationDataObject inheritance of DemographicsSearchOptions</param>
        /// <returns></returns>
        public DemographicsSearchResult Demographics(ImplementationDataObject data)
        {
            DemographicsSearchResult result = null;
            try
            {
                // MethodData is cast to ParticipantIdentity, the same type that AccountInfo,
                // PointBalance and AccountBalances use. The typed Demographics method ignores it.
                result = Demographics(data.MethodData as ParticipantIdentity, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new DemographicsSearchResult();

                Dictionary<string, string> errorParameters = new Dictionary<string, string>();
                errorParameters.Add("ExternalServiceCallName", "Blackhawk");
                errorParameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                errorParameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorParameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Obvifen.MMS.Entities.Performance.Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Issues Points for the participant with the provided information.
        /// </summary>
        /// <param name="data">An ImplementationDataObject inheritance of IssuePointsSearchOptions</param>
        /// <returns></returns>
        public IssuePointsSearchResult IssuePoints(ImplementationDataObject data)
        {
            IssuePointsSearchResult result = null;
            try
            {
                // The typed IssuePoints method returns NOT_IMPLEMENTED whatever the options hold,
                // so this catch only runs if that stub or its logging throws.
                result = IssuePoints(data.MethodData as IssuePointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new IssuePointsSearchResult();

                Dictionary<string, string> errorParameters = new Dictionary<string, string>();
                errorParameters.Add("ExternalServiceCallName", "Blackhawk");
                errorParameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                errorParameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorParameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Obvifen.MMS.Entities.Performance.Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Gets the point balance of the participant with the provided information.
        /// </summary>
        /// <param name="data">An ImplementationDataObject inheritance of PointBalanceSearchOptions</param>
        /// <returns></returns>
        public PointBalanceSearchResult PointBalance(ImplementationDataObject data)
        {
            PointBalanceSearchResult result = null;
            try
            {
                // Unlike the other wrappers, this one reaches real work. A wrong MethodData type
                // becomes a null identity, which ValidatePointBalanceRequest reports as a missing
                // accountIdentifier rather than failing here. Failures inside the HTTP exchange
                // are already turned into statuses by InvokeBlackhawkForPointBalance, so this
                // catch sees exceptions from validation, request building or response mapping.
                result = PointBalance(data.MethodData as ParticipantIdentity, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new PointBalanceSearchResult();

                Dictionary<string, string> errorParameters = new Dictionary<string, string>();
                errorParameters.Add("ExternalServiceCallName", "Blackhawk");
                errorParameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                errorParameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorParameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Obvifen.MMS.Entities.Performance.Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Redeems Points for the participant with the provided information.
        /// </summary>
        /// <param name="data">An ImplementationDataObject inheritance of RedeemPointsSearchOptions</param>
        /// <returns></returns>
        public RedeemPointsSearchResult RedeemPoints(ImplementationDataObject data)
        {
            RedeemPointsSearchResult result = null;
            try
            {
                // The typed RedeemPoints method reads neither the options nor appData, so the cast
                // result does not affect the outcome.
                result = RedeemPoints(data.MethodData as RedeemPointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new RedeemPointsSearchResult();

                Dictionary<string, string> errorParameters = new Dictionary<string, string>();
                errorParameters.Add("ExternalServiceCallName", "Blackhawk");
                errorParameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                errorParameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorParameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Obvifen.MMS.Entities.Performance.Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Returns Points for the participant with the provided information.
        /// </summary>
        /// <param name="data">An ImplementationDataObject inheritance of ReturnPointsSearchOptions</param>
        /// <returns></returns>
        public ReturnPointsSearchResult ReturnPoints(ImplementationDataObject data)
        {
            ReturnPointsSearchResult result = null;
            try
            {
                // This follows the same pattern as the other stub wrappers: the typed ReturnPoints
                // method answers NOT_IMPLEMENTED, and only an unexpected throw reaches the
                // PROCESS_FAILURE branch.
                result = ReturnPoints(data.MethodData as ReturnPointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new ReturnPointsSearchResult();

                Dictionary<string, string> errorParameters = new Dictionary<string, string>();
                errorParameters.Add("ExternalServiceCallName", "Blackhawk");
                errorParameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                errorParameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorParameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Obvifen.MMS.Entities.Performance.Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Reverses Points for the participant with the provided information.
        /// </summary>
        /// <param name="data">An ImplementationDataObject inheritance of ReversePointsSearchOptions</param>
        /// <returns></returns>
        public ReversePointsSearchResult ReversePoints(ImplementationDataObject data)
        {
            ReversePointsSearchResult result = null;
            try
            {
                // The cast to ReversePointsSearchOptions is passed through unchecked, because the
                // typed method does not use it.
                result = ReversePoints(data.MethodData as ReversePointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new ReversePointsSearchResult();

                Dictionary<string, string> errorParameters = new Dictionary<string, string>();
                errorParameters.Add("ExternalServiceCallName", "Blackhawk");
                errorParameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                errorParameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorParameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Obvifen.MMS.Entities.Performance.Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Gets the transaction by account for the given participant with the provided information.
        /// </summary>
        /// <param name="data">An ImplementationDataObject inheritance of TransactionSearchOptions</param>
        /// <returns></returns>
        public TransactionSearchResult TransactionHistory(ImplementationDataObject data)
        {
            TransactionSearchResult result = null;
            try
            {
                // The typed TransactionHistory method returns no transactions, only a
                // NOT_IMPLEMENTED status.
                result = TransactionHistory(data.MethodData as TransactionSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new TransactionSearchResult();

                Dictionary<string, string> errorParameters = new Dictionary<string, string>();
                errorParameters.Add("ExternalServiceCallName", "Blackhawk");
                errorParameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                errorParameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorParameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Obvifen.MMS.Entities.Performance.Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Holds Points for the participant with the provided information.
        /// </summary>
        /// <param name="data">An ImplementationDataObject inheritance of HoldPointsSearchOptions</param>
        /// <returns></returns>
        public HoldPointsSearchResult HoldPoints(ImplementationDataObject data)
        {
            HoldPointsSearchResult result = null;
            try
            {
                // The typed HoldPoints method creates no hold; it logs and returns
                // NOT_IMPLEMENTED.
                result = HoldPoints(data.MethodData as HoldPointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new HoldPointsSearchResult();

                Dictionary<string, string> errorParameters = new Dictionary<string, string>();
                errorParameters.Add("ExternalServiceCallName", "Blackhawk");
                errorParameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                errorParameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorParameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Obvifen.MMS.Entities.Performance.Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Gets the account balance of the participant with the provided information.
        /// </summary>
        /// <param name="data">An ImplementationDataObject inheritance of ParticipantIdentity</param>
        /// <returns></returns>
        public AccountBalancesSearchResult AccountBalances(ImplementationDataObject data)
        {
            AccountBalancesSearchResult result = null;
            try
            {
                // AccountBalances reuses the ParticipantIdentity cast, but the typed method
                // returns NOT_IMPLEMENTED without reading it.
                result = AccountBalances(data.MethodData as ParticipantIdentity, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new AccountBalancesSearchResult();

                Dictionary<string, string> errorParameters = new Dictionary<string, string>();
                errorParameters.Add("ExternalServiceCallName", "Blackhawk");
                errorParameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                errorParameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorParameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Obvifen.MMS.Entities.Performance.Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Gets the transactions by account for the given participant with the provided extended information.
        /// </summary>
        /// <param name="data">An ImplementationDataObject inheritance of TransactionExtendedSearchOptions</param>
        /// <returns></returns>
        public TransactionExtendedSearchResult TransactionHistoryExtended(ImplementationDataObject data)
        {
            TransactionExtendedSearchResult result = null;
            try
            {
                // The extended history search ignores its options and returns NOT_IMPLEMENTED,
                // just like TransactionHistory.
                result = TransactionHistoryExtended(data.MethodData as TransactionExtendedSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new TransactionExtendedSearchResult();

                Dictionary<string, string> errorParameters = new Dictionary<string, string>();
                errorParameters.Add("ExternalServiceCallName", "Blackhawk");
                errorParameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                errorParameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorParameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Obvifen.MMS.Entities.Performance.Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Gets the account balance of the participant with the provided boolean properties.
        /// </summary>
        /// <param name="data">An ImplementationDataObject inheritance of AccountBalancesByDescriptionSearchOptions</param>
        /// <returns></returns>
        public AccountBalancesByDescriptionSearchResult AccountBalancesByDescription(ImplementationDataObject data)
        {
            AccountBalancesByDescriptionSearchResult result = null;
            try
            {
                // The last wrapper follows the same shape. Its PROCESS_FAILURE result is built
                // with the same three error parameters as all the others.
                result = AccountBalancesByDescription(data.MethodData as AccountBalancesByDescriptionSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new AccountBalancesByDescriptionSearchResult();

                Dictionary<string, string> errorParameters = new Dictionary<string, string>();
                errorParameters.Add("ExternalServiceCallName", "Blackhawk");
                errorParameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                errorParameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorParameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Obvifen.MMS.Entities.Performance.Severity.Error);
                return result;
            }
            return result;
        }
        #endregion

        #region Methods
        /// <summary>
        /// The caller's event is recorded in marsEvent before anything else, so the wrapper's catch
        /// logs against this call's event. The method then answers NOT_IMPLEMENTED. No parameters
        /// are passed, so any placeholders and braces in that template stay as written.
        /// </summary>
        public AccountInfoSearchResult AccountInfo
        (ParticipantIdentity participantIdentity, ApplicationData appData, IEvent iEvent)
        {
            AccountInfoSearchResult response = null;
            try
            {
                marsEvent = iEvent;
                response = new AccountInfoSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                // The response, status included, is logged at Information severity under the
                // operation's own name. participantIdentity and appData are never read.
                EventServiceHelper.MakeLogEntry("AccountInfoResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Obvifen.MMS.Entities.Performance.Severity.Information);
            }
            catch
            {
                // A bare throw rethrows with the original stack trace, leaving the conversion into
                // a failure status to the public wrapper.
                throw;
            }
            return response;
        }
        /// <summary>
        /// Redemption is a stub: no points move. The returned status is NOT_IMPLEMENTED and is
        /// logged as RedeemPointsResponse.
        /// </summary>
        public RedeemPointsSearchResult RedeemPoints
        (RedeemPointsSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            RedeemPointsSearchResult response = null;
            try
            {
                marsEvent = iEvent;
                response = new RedeemPointsSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("RedeemPointsResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Obvifen.MMS.Entities.Performance.Severity.Information);
            }
            catch
            {
                throw;
            }
            return response;
        }
        /// <summary>
        /// This stub follows the same marsEvent-then-status order as AccountInfo and returns no
        /// demographic data.
        /// </summary>
        public DemographicsSearchResult Demographics
       (ParticipantIdentity participantIdentity, ApplicationData appData, IEvent iEvent)
        {
            DemographicsSearchResult response = null;
            try
            {
                marsEvent = iEvent;
                response = new DemographicsSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("DemographicsResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Obvifen.MMS.Entities.Performance.Severity.Information);
            }
            catch
            {
                throw;
            }
            return response;
        }
        /// <summary>
        /// ServiceStatusCheck neither contacts the remote service nor reads any configuration. It
        /// reports NOT_IMPLEMENTED like the other stubs, so its answer says nothing about whether
        /// the HTTP endpoint can be reached.
        /// </summary>
        public ServiceStausSearchResult ServiceStatusCheck
        (ServiceStatusCheckSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            ServiceStausSearchResult response = null;
            try
            {
                marsEvent = iEvent;
                response = new ServiceStausSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("ServiceStatusCheckResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Obvifen.MMS.Entities.Performance.Severity.Information);
            }
            catch
            {
                throw;
            }
            return response;
        }
        /// <summary>
        /// CancelPoints is a stub that returns NOT_IMPLEMENTED and logs it as CancelPointsResponse.
        /// </summary>
        public CancelPointsSearchResult CancelPoints
        (CancelPointsSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            CancelPointsSearchResult response = null;
            try
            {
                marsEvent = iEvent;
                response = new CancelPointsSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("CancelPointsResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Obvifen.MMS.Entities.Performance.Severity.Information);
            }
            catch
            {
                throw;
            }
            return response;
        }
        /// <summary>
        /// ReturnPoints is a stub that returns NOT_IMPLEMENTED and logs it as ReturnPointsResponse.
        /// </summary>
        public ReturnPointsSearchResult ReturnPoints
        (ReturnPointsSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            ReturnPointsSearchResult response = null;
            try
            {
                marsEvent = iEvent;
                response = new ReturnPointsSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("ReturnPointsResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Obvifen.MMS.Entities.Performance.Severity.Information);
            }
            catch
            {
                throw;
            }
            return response;
        }
        /// <summary>
        /// ReversePoints is a stub that returns NOT_IMPLEMENTED and logs it as
        /// ReversePointsResponse.
        /// </summary>
        public ReversePointsSearchResult ReversePoints
        (ReversePointsSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            ReversePointsSearchResult response = null;
            try
            {
                marsEvent = iEvent;
                response = new ReversePointsSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("ReversePointsResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Obvifen.MMS.Entities.Performance.Severity.Information);
            }
            catch
            {
                throw;
            }
            return response;
        }
        /// <summary>
        /// IssuePoints is a stub that returns NOT_IMPLEMENTED and logs it as IssuePointsResponse.
        /// </summary>
        public IssuePointsSearchResult IssuePoints
        (IssuePointsSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            IssuePointsSearchResult response = null;
            try
            {
                marsEvent = iEvent;
                response = new IssuePointsSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("IssuePointsResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Obvifen.MMS.Entities.Performance.Severity.Information);
            }
            catch
            {
                throw;
            }
            return response;
        }
        /// <summary>
        /// TransactionHistory is a stub that returns NOT_IMPLEMENTED and logs it as
        /// TransactionHistoryResponse.
        /// </summary>
        public TransactionSearchResult TransactionHistory
        (TransactionSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            TransactionSearchResult response = null;
            try
            {
                marsEvent = iEvent;
                response = new TransactionSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("TransactionHistoryResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Obvifen.MMS.Entities.Performance.Severity.Information);
            }
            catch
            {
                throw;
            }
            return response;
        }
        /// <summary>
        /// HoldPoints is a stub that returns NOT_IMPLEMENTED and logs it as HoldPointsResponse.
        /// </summary>
        public HoldPointsSearchResult HoldPoints
        (HoldPointsSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            HoldPointsSearchResult response = null;
            try
            {
                marsEvent = iEvent;
                response = new HoldPointsSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("HoldPointsResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Obvifen.MMS.Entities.Performance.Severity.Information);
            }
            catch
            {
                throw;
            }
            return response;
        }
        /// <summary>
        /// AccountBalances is a stub. It takes the same identity type as PointBalance but never
        /// calls the remote service, returning NOT_IMPLEMENTED instead.
        /// </summary>
        public AccountBalancesSearchResult AccountBalances
        (ParticipantIdentity participantIdentity, ApplicationData appData, IEvent iEvent)
        {
            AccountBalancesSearchResult response = null;
            try
            {
                marsEvent = iEvent;
                response = new AccountBalancesSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("AccountBalancesResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Obvifen.MMS.Entities.Performance.Severity.Information);
            }
            catch
            {
                throw;
            }
            return response;
        }
        /// <summary>
        /// TransactionHistoryExtended is a stub that returns NOT_IMPLEMENTED and logs it as
        /// TransactionHistoryExtendedResponse.
        /// </summary>
        public TransactionExtendedSearchResult TransactionHistoryExtended
        (TransactionExtendedSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            TransactionExtendedSearchResult response = null;
            try
            {
                marsEvent = iEvent;
                response = new TransactionExtendedSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("TransactionHistoryExtendedResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Obvifen.MMS.Entities.Performance.Severity.Information);
            }
            catch
            {
                throw;
            }
            return response;
        }
        /// <summary>
        /// AccountBalancesByDescription is a stub that returns NOT_IMPLEMENTED and logs it as
        /// AccountBalancesByDescriptionResponse.
        /// </summary>
        public AccountBalancesByDescriptionSearchResult AccountBalancesByDescription
        (AccountBalancesByDescriptionSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            AccountBalancesByDescriptionSearchResult response = null;
            try
            {
                marsEvent = iEvent;
                response = new AccountBalancesByDescriptionSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("AccountBalancesByDescriptionResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Obvifen.MMS.Entities.Performance.Severity.Information);
            }
            catch
            {
                throw;
            }
            return response;
        }
        /// <summary>
        /// Four steps run in order. First an empty result is built that echoes the identity, then
        /// the request is validated, then the request is built, and finally the remote service is
        /// called and its answer mapped. The request is built only after validation passes, because
        /// BuildPointBalanceRequest dereferences the externalClientNumber entry that validation
        /// proves exists.
        /// </summary>
        public PointBalanceSearchResult PointBalance
       (ParticipantIdentity participantIdentity, ApplicationData appData, IEvent iEvent)
        {
            PointBalanceSearchResult pointBalanceResponse = null;
            ServiceStatus validationStatus;
            CardDetailsRequest cardDetailsRequest = null;
            try
            {
                // This assignment must come first. InvokeBlackhawkForPointBalance reads marsEvent
                // for the provider event's parent and client name and for the RequestId header.
                marsEvent = iEvent;

                // Initialising before validation lets even a rejected request return the caller's
                // identity in participant.
                pointBalanceResponse = InitializePointBalanceResponse(participantIdentity);

                //Validate Request
                validationStatus = ValidatePointBalanceRequest(participantIdentity, appData);
                // StatusCode is compared against the numeric prefix of the SUCCESS entry, so a
                // match means validation produced exactly that code.
                if (validationStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {

                    cardDetailsRequest = BuildPointBalanceRequest(participantIdentity, appData);

                    ProcessPointBalanceResponse(cardDetailsRequest, pointBalanceResponse);
                }
                else
                {
                    // The validation failure replaces the status and no remote call is made, so
                    // participant.pointBalance stays unset.
                    pointBalanceResponse.status = validationStatus;
                }
            }
            catch
            {
                throw;
            }
            return pointBalanceResponse;
        }

        /// <summary>
        /// A null identity still produces a non-null participant, so later steps can assign
        /// participant.pointBalance without a null check. The status is not set here.
        /// </summary>
        private PointBalanceSearchResult InitializePointBalanceResponse(ParticipantIdentity participantIdentity)
        {
            PointBalanceSearchResult pointBalanceResponse = null;
            try
            {
                pointBalanceResponse = new PointBalanceSearchResult();
                pointBalanceResponse.participant = new Participant();
                if (participantIdentity != null)
                    pointBalanceResponse.participant.participantIdentity = participantIdentity;
            }
            catch
            {
                throw;
            }
            return pointBalanceResponse;
        }

        /// <summary>
        /// Returns SUCCESS only when both values the request needs are present. For anything else
        /// it returns MISSING_REQUIRED_FIELD, naming the missing field through the
        /// RequiredFieldName placeholder.
        /// </summary>
        private ServiceStatus ValidatePointBalanceRequest(ParticipantIdentity participantIdentity, ApplicationData appData)
        {
            ServiceStatus serviceStatus = null;
            try
            {
                // accountIdentifier becomes pid in the request, so a null or empty value is
                // rejected first. For example, an identity with accountIdentifier "" gets
                // MISSING_REQUIRED_FIELD with RequiredFieldName replaced by accountIdentifier.
                if (participantIdentity == null || string.IsNullOrEmpty(participantIdentity.accountIdentifier))
                {
                    serviceStatus = PopulateStatus(ErrorFields.MISSING_REQUIRED_FIELD,
                        new Dictionary<string, string>() { { "RequiredFieldName", "accountIdentifier" } }, true);
                    return serviceStatus;
                }
                else if (participantIdentity.accountParms == null || participantIdentity.accountParms.Count() == 0 ||
                    !participantIdentity.accountParms.Any(ap => ap.parmName != null && ap.parmName.Equals("externalClientNumber", StringComparison.CurrentCultureIgnoreCase)) ||
                    String.IsNullOrEmpty(participantIdentity.accountParms.FirstOrDefault(ap => ap.parmName != null && ap.parmName.Equals("externalClientNumber",
                    StringComparison.CurrentCultureIgnoreCase)).parmValue))
                {
                    // This branch is reached when accountParms is null or empty, when no entry is
                    // named externalClientNumber in any letter case, or when the first matching
                    // entry has an empty value. Only the first match is checked, so a list holding
                    // externalClientNumber="" followed by EXTERNALCLIENTNUMBER="77" is rejected.
                    serviceStatus = PopulateStatus(ErrorFields.MISSING_REQUIRED_FIELD,
                        new Dictionary<string, string>() { { "RequiredFieldName", "externalClientNumber" } }, true);
                    return serviceStatus;
                }
                else
                    serviceStatus = PopulateStatus(ErrorFields.SUCCESS, null, true);
            }
            catch
            {
                throw;
            }
            return serviceStatus;
        }

        /// <summary>
        /// productId is taken from the first externalClientNumber entry, matched case-insensitively
        /// exactly as in validation, and pid from accountIdentifier. Because it picks the same
        /// first entry, the value sent is always the one validation checked.
        /// </summary>
        private CardDetailsRequest BuildPointBalanceRequest(ParticipantIdentity participantIdentity, ApplicationData applicationData)
        {
            CardDetailsRequest cardDetailsRequest = null;
            try
            {
                cardDetailsRequest = new CardDetailsRequest();
                cardDetailsRequest.productId = participantIdentity.accountParms.FirstOrDefault(ap => ap.parmName != null && ap.parmName.Equals("externalClientNumber",  StringComparison.CurrentCultureIgnoreCase)).parmValue;
                cardDetailsRequest.pid = participantIdentity.accountIdentifier;
            }
            catch
            {
                throw;
            }
            return cardDetailsRequest;
        }

        /// <summary>
        /// This maps the outcome of the HTTP exchange onto the result, writing both the balance and
        /// the final status into pointBalanceResponse in place rather than returning a value.
        /// </summary>
        private void ProcessPointBalanceResponse(CardDetailsRequest cardDetailsRequest, 
            PointBalanceSearchResult pointBalanceResponse)
        {
            try
            {
                ServiceStatus serviceCallStatus;
                CardDetailsResponse cardDetailsResponse = InvokeBlackhawkForPointBalance(cardDetailsRequest, out serviceCallStatus);

                // SUCCESS from the invoker only means a response object was produced. An HTTP
                // error status still arrives here as SUCCESS, with its details carried in
                // errorResponse.
                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    // pointBalance is created before the response is inspected, so the error
                    // branches also return an empty ParticipantPointBalance.
                    pointBalanceResponse.participant.pointBalance = new ParticipantPointBalance();
                    // When the response has neither a card nor any errors, no branch assigns
                    // status. It keeps whatever value the new PointBalanceSearchResult started
                    // with.
                    if (cardDetailsResponse != null )
                    {
                        if(cardDetailsResponse.card != null)
                        {
                            // The balance is returned as text via ToString. The status is set with
                            // an empty dictionary, so no placeholder replacement or brace
                            // stripping happens on the SUCCESS template.
                            pointBalanceResponse.participant.pointBalance.pointBalance = cardDetailsResponse.card.balance.ToString();
                            pointBalanceResponse.status = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
                        }
                        else if(cardDetailsResponse.errorResponse!= null && cardDetailsResponse.errorResponse.errors != null
                            && cardDetailsResponse.errorResponse.errors.Count() > 0) 
                        {
                            // Only the first error in the list is mapped; any further errors do
                            // not appear in the status.
                            pointBalanceResponse.status = GetMarsStatusFromBlackhawkResponse(cardDetailsResponse.errorResponse.errors[0].errorCode);
                        }
                    }
                }
                else 
                {
                    // A transport failure, either TIMEOUT or SUBSYTEM_EXCEPTION, becomes the
                    // result status unchanged.
                    pointBalanceResponse.status = serviceCallStatus;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// This performs one GET against the configured card-details endpoint, authenticating with
        /// a client certificate. It never throws: every outcome is reported through
        /// serviceCallStatus, and the return value is null when an exception occurred.
        /// </summary>
        private CardDetailsResponse InvokeBlackhawkForPointBalance
            (CardDetailsRequest cardDetailsRequest, out ServiceStatus serviceCallStatus)
        {
            // A blank status is assigned first so the out parameter is definitely set; every path
            // below replaces it.
            serviceCallStatus = new ServiceStatus();
            string baseAddress = string.Empty;
            CardDetailsResponse cardDetailsResponse = null;
            HttpClient httpClientObj = null;
            HttpResponseMessage cardDetailsHttpResponse = null;
            try
            {
                // AppSettings returns null for a missing key. In that case new Uri below throws
                // inside the try, and the call ends as SUBSYTEM_EXCEPTION.
                baseAddress = ConfigurationManager.AppSettings["BaseAddress"];
                // The child provider event is created and recorded before the request is logged,
                // so the log entry attaches to it. Its service code is the provider type name and
                // CardDetailsByKeys joined by a dot.
                InitializeProviderEvent(marsEvent, "CardDetailsByKeys");
                
                EventServiceHelper.MakeLogEntry("Sending PointBalanceRequest to Blackhawk", providerEvent, AppDomain.CurrentDomain.FriendlyName, cardDetailsRequest, Obvifen.MMS.Entities.Performance.Severity.Information);

                // StartDateTime is reset after the log write, so the measured span covers the
                // certificate lookup and the HTTP exchange rather than the event setup.
                providerEvent.StartDateTime = DateTime.Now;
                //Get the certificate
                X509Store store;
                // Only an exact, case-sensitive "CurrentUser" selects the user store. Any other
                // value, including a missing key, selects LocalMachine.
                if (ConfigurationManager.AppSettings["X509StoreLocation"] == "CurrentUser")
                {
                    store = new X509Store(StoreLocation.CurrentUser);
                }
                else {
                    store = new X509Store(StoreLocation.LocalMachine); 
                }

                store.Open(OpenFlags.ReadOnly);
                // FindBySubjectName matches subjects that contain the configured text, and
                // validOnly true drops certificates that fail chain validation. If several
                // certificates remain, the first in store order is used.
                X509Certificate2Collection certs = store.Certificates.Find(X509FindType.FindBySubjectName, 
                    ConfigurationManager.AppSettings["CertSubjectName"], true);
               
                X509Certificate2 cert = null;
                if (certs.Count > 0)
                {
                    cert = certs[0];
                }

                // WebRequestHandler presents the certificate during the TLS handshake. The client
                // owns the handler, so disposing the client in the finally block releases both.
                httpClientObj = new HttpClient(new WebRequestHandler { ClientCertificates = { cert } });
                int tOut;
                // TimeOut is read in milliseconds. For example, "15000" gives 15 seconds, while a
                // missing or non-numeric value such as "15s" falls back to 60000 ms, which is one
                // minute.
                httpClientObj.Timeout = Int32.TryParse(ConfigurationManager.AppSettings["TimeOut"], out tOut)
                    ? TimeSpan.FromMilliseconds(tOut) : TimeSpan.FromMilliseconds(60000);

                // These headers go on every request this client sends. RequestId is the
                // transaction ID of marsEvent, which InitializeEvent also copied onto the provider
                // event, so both carry the same value.
                httpClientObj.DefaultRequestHeaders.Add("MerchantId", ConfigurationManager.AppSettings["MerchantId"]);
                httpClientObj.DefaultRequestHeaders.Add("RequestId", marsEvent.TransactionID);
                httpClientObj.DefaultRequestHeaders.Add("millisecondsToWait", ConfigurationManager.AppSettings["MillisecondsToWait"]);

                httpClientObj.BaseAddress = new Uri(baseAddress);
                // Both values are percent-encoded, and a null value becomes an empty string. For
                // example, pid "A B&1" with productId "77" gives "?pid=A%20B%261&productId=77".
                string queryString = "?pid=" + Uri.EscapeDataString(cardDetailsRequest.pid ?? string.Empty)
                    + "&productId=" + Uri.EscapeDataString(cardDetailsRequest.productId ?? string.Empty);
                
                // The relative CardDetailsByKeysUri is resolved against BaseAddress. .Result
                // blocks the calling thread until a response arrives or the timeout elapses.
                cardDetailsHttpResponse = httpClientObj.GetAsync(
                    ConfigurationManager.AppSettings["CardDetailsByKeysUri"] + queryString).Result;
                // The body is read as an untyped object before the status code is checked, so both
                // card and error bodies go through the same read. Its ToString text is what
                // JavaScriptSerializer then parses.
                dynamic blackhawkResponse = cardDetailsHttpResponse.Content.ReadAsAsync<Object>().Result;

               
                // Any status from 200 to 299 means the body is treated as a card record.
                if (cardDetailsHttpResponse.IsSuccessStatusCode)
                {
                    cardDetailsResponse = new CardDetailsResponse();
                    cardDetailsResponse.card = serializer.Deserialize<Card>(blackhawkResponse.ToString());
                    
                }
                else if (blackhawkResponse != null)
                {
                    // For a non-success status with a body, the body is parsed as the provider's
                    // error list, which ProcessPointBalanceResponse then reads.
                    ErrorResponse errorResponse = serializer.Deserialize<ErrorResponse>(blackhawkResponse.ToString());
                    cardDetailsResponse = new CardDetailsResponse { errorResponse = errorResponse };
                }
                else
                {
                    // With no body, a single synthetic error carries the HTTP reason phrase as its
                    // code. ProcessPointBalanceResponse therefore still finds one error to map,
                    // which becomes UNKNOWN_ERROR unless the phrase contains
                    // card.invalid.identifier.
                    cardDetailsResponse = new CardDetailsResponse();
                    cardDetailsResponse.errorResponse = new ErrorResponse();
                    cardDetailsResponse.errorResponse.errors = new ErrorDetails[1];
                    cardDetailsResponse.errorResponse.errors[0] = new ErrorDetails();
                    cardDetailsResponse.errorResponse.errors[0].errorCode = cardDetailsHttpResponse.ReasonPhrase;
                }

                // The provider event is marked Success whenever a response was received, including
                // 4xx and 5xx answers; only a thrown exception marks it Failure.
                UpdateProviderEvent(Obvifen.MMS.Entities.Performance.Mode.Success);

                EventServiceHelper.MakeLogEntry("Received PointBalanceResponse from Blackhawk", providerEvent, 
                    AppDomain.CurrentDomain.FriendlyName, cardDetailsResponse, Obvifen.MMS.Entities.Performance.Severity.Information);

                // SUCCESS is set last, so any exception thrown anywhere above leaves this line
                // unreached and lets a catch choose the status instead.
                serviceCallStatus = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
            }
            catch (WebException ex)
            {
                // The provider event is closed as Failure before the status is chosen, so its end
                // time is recorded even on error.
                UpdateProviderEvent(Obvifen.MMS.Entities.Performance.Mode.Failure);
                // A WebException whose Status is Timeout maps to TIMEOUT; every other WebException
                // maps to SUBSYTEM_EXCEPTION.
                if (ex != null && ex.Status == WebExceptionStatus.Timeout)
                {
                    serviceCallStatus = PopulateStatus(ErrorFields.TIMEOUT, new Dictionary<string, string>(), true);
                }
                else
                    serviceCallStatus = PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent, ex, AppDomain.CurrentDomain.FriendlyName, Obvifen.MMS.Entities.Performance.Severity.Error);
            }
            catch (Exception ex)
            {
                // Any other exception, such as a bad base address or a body that cannot be parsed,
                // ends as SUBSYTEM_EXCEPTION and is logged against the provider event rather than
                // rethrown.
                UpdateProviderEvent(Obvifen.MMS.Entities.Performance.Mode.Failure);
                serviceCallStatus = PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent, ex, AppDomain.CurrentDomain.FriendlyName, Obvifen.MMS.Entities.Performance.Severity.Error);
            }
            finally
            {
                // Disposing the client disposes its handler too, which closes its connections.
                if (cardDetailsHttpResponse != null)
                    cardDetailsHttpResponse.Dispose();
                if (httpClientObj != null)
                    httpClientObj.Dispose();
            }

            // On either failure branch cardDetailsResponse is still null. Callers must check
            // serviceCallStatus before reading it, as ProcessPointBalanceResponse does.
            return cardDetailsResponse;
        }

        /// <summary>
        /// Builds a child event with a new GUID, a ServiceID looked up from serviceCode, and
        /// Mode.Activity until its outcome is known. It copies the parent's TransactionID so parent
        /// and child share one transaction. parentEvent must not be null, because its TransactionID
        /// is read directly. A parent that is not an MMSEvent leaves ParentEvent null through the
        /// as cast but still passes on its transaction ID.
        /// </summary>
        private IEvent InitializeEvent(string serviceCode, string clientName, IEvent parentEvent)
        {
            IEvent newEvent = null;
            try
            {
                newEvent = new MMSEvent();
                newEvent.ParentEvent = parentEvent as MMSEvent;
                newEvent.EventID = Guid.NewGuid();
                newEvent.TransactionID = parentEvent.TransactionID;
                newEvent.ServiceID = EventServiceHelper.GetServiceIdFromServiceCode(serviceCode);
                newEvent.ClientName = clientName;
                newEvent.StartDateTime = DateTime.Now;
                newEvent.Mode = Mode.Activity;
            }
            catch
            {
                throw;
            }
            return newEvent;
        }

        /// <summary>
        /// The new child is stored in providerEvent and handed to CreateEvent straight away. The
        /// client name is taken from marsEvent rather than parentEvent; at the only call site the
        /// two are the same object.
        /// </summary>
        private void InitializeProviderEvent(IEvent parentEvent, string operationName)
        {
            try
            {
                string implementationTypeName = "Blackhawk";
                providerEvent = InitializeEvent(implementationTypeName + "." + operationName, marsEvent.ClientName, parentEvent);
                EventServiceHelper.CreateEvent(providerEvent as MMSEvent);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// This completes the event begun by InitializeProviderEvent, which must have run earlier
        /// in the same call or providerEvent will not be this call's event. The same event is
        /// passed to CreateEvent a second time, now carrying its end time and mode.
        /// </summary>
        private void UpdateProviderEvent(Mode mode)
        {
            try
            {
                providerEvent.EndDateTime = DateTime.Now;
                providerEvent.Mode = mode;
                EventServiceHelper.CreateEvent(providerEvent as MMSEvent);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Parses an ErrorFields string of the form code|detail template|status message. For
        /// example, "12|Field {RequiredFieldName} missing|Failed" with
        /// RequiredFieldName=accountIdentifier gives StatusCode 12, DetailedMessage "Field
        /// accountIdentifier missing" and StatusMessage "Failed".
        /// </summary>
        private ServiceStatus PopulateStatus(string errorMessage, Dictionary<String, String> parameters, bool populateDetailedMessage)
        {
            int eCode = 0;
            string detailMessage;
            ServiceStatus tempStatus = null;
            try
            {
                tempStatus = new ServiceStatus();
                // DetailedMessage is always created, even when no detail is added, so callers such
                // as GetMarsStatusFromBlackhawkResponse can add entries to it directly.
                tempStatus.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                string[] statusMessages = errorMessage.Split('|');
                if (statusMessages.Length != 0)
                {
                    // A first segment that is not numeric gives a StatusCode of 0.
                    tempStatus.StatusCode = Int32.TryParse(statusMessages[0], out eCode) ? eCode : 0;

                    if (populateDetailedMessage)
                    {
                        // Index 1 is read only when details are requested, but index 2 below is
                        // always read, so every ErrorFields entry passed here needs at least three
                        // segments.
                        detailMessage = statusMessages[1];
                        if (parameters != null)
                        {
                            foreach (KeyValuePair<string, string> entry in parameters)
                            {
                                // Each key is replaced wherever it occurs as plain text, so a key
                                // that is a substring of other words in the template is replaced
                                // there too.
                                detailMessage = detailMessage.Replace(entry.Key, entry.Value);
                                // Braces are stripped only inside the loop, so they disappear only
                                // when at least one parameter is given. With null or an empty
                                // dictionary, the template keeps its braces.
                                detailMessage = detailMessage.Replace("{", "");
                                detailMessage = detailMessage.Replace("}", "");
                            }
                        }
                        tempStatus.DetailedMessage.Add(detailMessage);
                    }
                    tempStatus.StatusMessage = statusMessages[2];
                }
            }
            catch
            {
                throw;
            }
            return tempStatus;
        }

        /// <summary>
        /// Builds the same status as the three-argument overload, then sets DisplayMessage to the
        /// given text.
        /// </summary>
        private ServiceStatus PopulateStatus(string errorMessage, Dictionary<String, String> parameters, bool populateDetailedMessage, string displayMessage)
        {
            ServiceStatus tempStatus = null;
            try
            {
                tempStatus = PopulateStatus(errorMessage, parameters, populateDetailedMessage);
                tempStatus.DisplayMessage = displayMessage;
            }
            catch
            {
                throw;
            }
            return tempStatus;
        }

        /// <summary>
        /// Returns the numeric first segment as a long, or 0 for null, blank or non-numeric input;
        /// for example, "12|x|y" gives 12. Callers use it to test a ServiceStatus against a known
        /// ErrorFields entry without building a full status.
        /// </summary>
        private long GetStatusCodeFromErrorMessage(string errorMessage)
        {
            long eCode = 0;
            try
            {
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    string[] statusMessages = errorMessage.Split('|');
                    if (statusMessages.Length != 0)
                    {
                        long.TryParse(statusMessages[0], out eCode);
                    }
                }
            }
            catch
            {
                throw;
            }
            return eCode;
        }

        /// <summary>
        /// Turns a provider error code into a status. An invalid card identifier becomes a
        /// participant error with a fixed display text; every other code becomes UNKNOWN_ERROR.
        /// </summary>
        private ServiceStatus GetMarsStatusFromBlackhawkResponse(string errorCode)
        {
            ServiceStatus serviceStatus = null;
            try
            {
                // This is a substring match, so any code containing card.invalid.identifier maps
                // to PARTICIPANT_ERROR. errorCode must be non-null, or Contains throws and the
                // exception reaches the PointBalance wrapper as PROCESS_FAILURE.
                if( errorCode.Contains("card.invalid.identifier")) {
                    // Passing false skips the detail template and leaves DetailedMessage empty, so
                    // the raw code added next is its only entry.
                    serviceStatus = PopulateStatus(ErrorFields.PARTICIPANT_ERROR, null, false);
                    serviceStatus.DetailedMessage.Add(errorCode);
                    serviceStatus.DisplayMessage = "Point Balance Unavailable";
                    return serviceStatus;
                }
                else {
                    // Any other code becomes UNKNOWN_ERROR, with the raw code shown as
                    // DisplayMessage and no detailed message.
                    serviceStatus = PopulateStatus(ErrorFields.UNKNOWN_ERROR, null, false);
                    serviceStatus.DisplayMessage = errorCode;
                }
            }
            catch
            {
                throw;
            }
            return serviceStatus;
        }
        #endregion

        #region Dispose Routine
        /// <summary>
        /// (Overriding Finalizer) Destructor, invoked by the runtime only 
        /// </summary>
        ~BlackhawkPointBankService()
        {
            // The finalizer passes false, as it runs without an explicit Dispose call.
            Dispose(false);
        }

        /// <summary>
        /// flag indicating whether object has been disposed
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Disposes the object and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) runs before SuppressFinalize, so an instance disposed explicitly skips
            // the finalizer.
            Dispose(true);

            // suppress finalization if need be
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose( bool disposeManagedResources ) 
        /// Derived classes should override this method
        /// </summary>
        /// <param name="disposeManagedResources">
        /// flag indicating whether only managed code should be disposed,
        /// or if manged and unmanged code should be disposed
        /// </param>
        protected virtual void Dispose(bool disposeManagedResources)
        {
            // The flag is set on the first call, whether from Dispose or the finalizer; later
            // calls do nothing. The HttpClient and response used for each request are disposed in
            // InvokeBlackhawkForPointBalance's finally block, not here.
            if (!disposed)
            {
                disposed = true;
            }
        }
        #endregion
    }
}
