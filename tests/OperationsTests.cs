/*
 * Exercises BlackhawkPointBankService through IPointsBankImpl. It checks that each of the thirteen
 * operations other than PointBalance answers the not-implemented status and writes its name plus
 * "Response" to standard error. It also checks that every operation, PointBalance included, turns
 * a null request into a process failure whose first detail names Blackhawk and ProcessingError.
 * Code and Data are shared with PointBalanceTests: Code reads the number out of an ErrorFields
 * string, and Data builds the request envelope. Test parallelization is off for the whole
 * assembly, so the swapped standard error writer here and the fixed listener address used by the
 * point balance tests are never in use by two tests at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Blackhawk;
using MarsFramework;
using MarsFramework.Entities;
using MarsFramework.Interfaces;
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.Performance;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Blackhawk.Tests
{
    public class OperationsTests
    {
        /// <summary>
        /// Takes the text before the first bar, so "100|Request completed|Success" gives 100.
        /// </summary>
        internal static int Code(string errorField)
        {
            return int.Parse(errorField.Split('|')[0]);
        }

        /// <summary>
        /// Each call gets a fresh EventID and TransactionID; StartDateTime is not set and stays
        /// DateTime.MinValue.
        /// </summary>
        internal static ImplementationDataObject Data(ParticipantIdentity identity)
        {
            return new ImplementationDataObject
            {
                MethodData = identity,
                appData = new ApplicationData(),
                iEvent = new MMSEvent { EventID = Guid.NewGuid(), TransactionID = Guid.NewGuid().ToString(), ClientName = "Tests" }
            };
        }

        /// <summary>
        /// Each closure captures the one service passed in. The key is the operation name that the
        /// log check appends "Response" to.
        /// </summary>
        static Dictionary<string, Func<ImplementationDataObject, ServiceStatus>> OtherOperations(IPointsBankImpl service)
        {
            return new Dictionary<string, Func<ImplementationDataObject, ServiceStatus>>
            {
                { "AccountInfo", d => service.AccountInfo(d).status },
                { "ServiceStatusCheck", d => service.ServiceStatusCheck(d).status },
                { "CancelPoints", d => service.CancelPoints(d).status },
                { "Demographics", d => service.Demographics(d).status },
                { "IssuePoints", d => service.IssuePoints(d).status },
                { "RedeemPoints", d => service.RedeemPoints(d).status },
                { "ReturnPoints", d => service.ReturnPoints(d).status },
                { "ReversePoints", d => service.ReversePoints(d).status },
                { "TransactionHistory", d => service.TransactionHistory(d).status },
                { "HoldPoints", d => service.HoldPoints(d).status },
                { "AccountBalances", d => service.AccountBalances(d).status },
                { "TransactionHistoryExtended", d => service.TransactionHistoryExtended(d).status },
                { "AccountBalancesByDescription", d => service.AccountBalancesByDescription(d).status },
            };
        }

        [Fact]
        public void OtherOperationsAnswerNotImplementedAndLogIt()
        {
            // Console.Error is process-wide, so the old writer is kept and put back in finally,
            // even when an assertion fails part way.
            TextWriter stderr = Console.Error;
            StringWriter log = new StringWriter();
            Console.SetError(log);
            try
            {
                foreach (var operation in OtherOperations(new BlackhawkPointBankService()))
                {
                    // Only an account identifier is given and accountParms stays null, yet every
                    // one of these operations must still answer not implemented.
                    ServiceStatus status = operation.Value(Data(new ParticipantIdentity { accountIdentifier = "6006491000000001" }));
                    Assert.Equal(Code(ErrorFields.NOT_IMPLEMENTED), status.StatusCode);
                    // The log keeps growing across iterations, so the text only has to appear
                    // somewhere in all output written so far.
                    Assert.Contains(operation.Key + "Response", log.ToString());
                }
            }
            finally
            {
                Console.SetError(stderr);
            }
        }

        [Fact]
        public void FailureInsideAnOperationAnswersProcessFailure()
        {
            IPointsBankImpl service = new BlackhawkPointBankService();
            var operations = OtherOperations(service);
            // PointBalance joins only here, because with a null request it fails before reaching
            // any provider.
            operations.Add("PointBalance", d => service.PointBalance(d).status);
            foreach (var operation in operations.Values)
            {
                // A null ImplementationDataObject must come back as a status, not as an exception
                // thrown out of the operation.
                ServiceStatus status = operation(null);
                Assert.Equal(Code(ErrorFields.PROCESS_FAILURE), status.StatusCode);
                // Indexing [0] requires at least one detailed message on the failure status.
                Assert.Contains("Blackhawk", status.DetailedMessage[0]);
                Assert.Contains("ProcessingError", status.DetailedMessage[0]);
            }
        }
    }
}
