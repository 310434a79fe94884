// The platform's part: creates the service, calls one operation on it and prints the result.
using System;
using System.Collections.Generic;
using System.Reflection;
using Blackhawk;
using MarsFramework.Entities;
using MarsFramework.Interfaces;
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.Performance;
using Obvifen.MMS.Entities.PointsBank;

namespace Example
{
    static class Program
    {
        /// <summary>
        /// Returns 2 for a missing or unknown operation name. Otherwise it returns 0 after
        /// printing, whatever status code the service reports.
        /// </summary>
        static int Main(string[] args)
        {
            // The name must match an IPointsBankImpl method exactly, such as PointBalance;
            // otherwise operation is null.
            MethodInfo operation = args.Length == 0 ? null : typeof(IPointsBankImpl).GetMethod(args[0]);
            if (operation == null)
            {
                Console.Error.WriteLine("usage: Example.exe <Operation> [accountIdentifier] [externalClientNumber]");
                return 2;
            }
            ParticipantIdentity identity = new ParticipantIdentity
            {
                accountIdentifier = args.Length > 1 ? args[1] : null,
                accountParms = new List<AccountParm>()
            };
            if (args.Length > 2)
                identity.accountParms.Add(new AccountParm { parmName = "externalClientNumber", parmValue = args[2] });
            ImplementationDataObject data = new ImplementationDataObject
            {
                MethodData = identity,
                appData = new ApplicationData(),
                iEvent = new MMSEvent { EventID = Guid.NewGuid(), TransactionID = Guid.NewGuid().ToString(), ClientName = "Example", StartDateTime = DateTime.Now }
            };

            IPointsBankImpl service = new BlackhawkPointBankService();
            // Every interface operation takes one ImplementationDataObject, so this argument array
            // fits any of them. An exception thrown inside arrives wrapped in
            // TargetInvocationException.
            object result = operation.Invoke(service, new object[] { data });

            // Each operation has its own result type, so status is read by property name.
            ServiceStatus status = (ServiceStatus)result.GetType().GetProperty("status").GetValue(result);
            Console.WriteLine("Status code: " + status.StatusCode);
            Console.WriteLine("Status message: " + status.StatusMessage);
            foreach (string detail in status.DetailedMessage)
                Console.WriteLine("Detail: " + detail);
            Console.WriteLine("Display message: " + status.DisplayMessage);
            // Only PointBalance returns this type; for every other operation as gives null and no
            // balance is printed.
            PointBalanceSearchResult balance = result as PointBalanceSearchResult;
            if (balance != null && balance.participant.pointBalance != null && balance.participant.pointBalance.pointBalance != null)
                Console.WriteLine("Point balance: " + balance.participant.pointBalance.pointBalance);
            return 0;
        }
    }
}
