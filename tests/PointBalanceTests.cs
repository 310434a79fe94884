/*
 * Runs PointBalance end to end against an in-process CardProvider that answers from cards.txt in
 * the test output folder, at the BaseAddress app setting. The PointBalance helper builds the
 * identity, creates a fresh provider for the single call, and stops it afterwards, so the fixed
 * address is free for the next call. The tests cover a balance read, the mapping of provider
 * errors to platform statuses, missing required fields and an unreachable provider. The card
 * numbers used here must match rows of that cards file.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.NetworkInformation;
using MarsFramework;
using MarsFramework.Interfaces;
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.PointsBank;
using Provider;
using Xunit;

namespace Blackhawk.Tests
{
    /// <summary>
    /// PointBalance through IPointsBankImpl against the card provider stand-in on BaseAddress,
    /// with the rows of its cards.txt.
    /// </summary>
    public class PointBalanceTests
    {
        /// <summary>
        /// A null productId leaves out the externalClientNumber parameter. With providerRunning
        /// false the provider is still built and reads the cards file, but nothing listens on
        /// BaseAddress.
        /// </summary>
        static PointBalanceSearchResult PointBalance(string pid, string productId, bool providerRunning = true)
        {
            ParticipantIdentity identity = new ParticipantIdentity { accountIdentifier = pid, accountParms = new List<AccountParm>() };
            if (productId != null)
                identity.accountParms.Add(new AccountParm { parmName = "externalClientNumber", parmValue = productId });
            // This is built outside the try, so a missing cards file throws out of the helper
            // before the service is called.
            CardProvider provider = new CardProvider(ConfigurationManager.AppSettings["BaseAddress"],
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cards.txt"));
            if (providerRunning)
                provider.Start();
            try
            {
                IPointsBankImpl service = new BlackhawkPointBankService();
                return service.PointBalance(OperationsTests.Data(identity));
            }
            finally
            {
                // Stopping in finally frees the listener prefix even when the call throws, which
                // lets the next call bind the same address.
                if (providerRunning)
                    provider.Stop();
            }
        }

        [Fact]
        public void BalanceFromTheCardsFileComesBackWithSuccess()
        {
            PointBalanceSearchResult result = PointBalance("6006491000000001", "PRD-100");
            Assert.Equal(OperationsTests.Code(ErrorFields.SUCCESS), result.status.StatusCode);
            // The balance comes back as a string, compared with the value from the card's row in
            // cards.txt.
            Assert.Equal("125.75", result.participant.pointBalance.pointBalance);
            Assert.Equal("6006491000000001", result.participant.participantIdentity.accountIdentifier);
            // The call leaves no connection to the provider open on this side.
            int port = new Uri(ConfigurationManager.AppSettings["BaseAddress"]).Port;
            // This looks at every active TCP connection to the provider's port. CloseWait would
            // mean the provider side has closed while this side still holds its socket. Any other
            // process connected to that port would also fail the check.
            Assert.DoesNotContain(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(), connection =>
                connection.RemoteEndPoint.Port == port && (connection.State == TcpState.Established || connection.State == TcpState.CloseWait));
        }

        [Fact]
        public void ProviderErrorsMapToPlatformStatuses()
        {
            PointBalanceSearchResult unknownCard = PointBalance("6006491000000099", "PRD-100");
            Assert.Equal(OperationsTests.Code(ErrorFields.PARTICIPANT_ERROR), unknownCard.status.StatusCode);
            Assert.Equal("Point Balance Unavailable", unknownCard.status.DisplayMessage);
            Assert.Contains("card.invalid.identifier", unknownCard.status.DetailedMessage);

            // For a provider error code other than card.invalid.identifier, the code itself
            // becomes the display message under the unknown-error status.
            PointBalanceSearchResult otherError = PointBalance("6006491000000003", "PRD-100");
            Assert.Equal(OperationsTests.Code(ErrorFields.UNKNOWN_ERROR), otherError.status.StatusCode);
            Assert.Equal("card.inactive", otherError.status.DisplayMessage);

            PointBalanceSearchResult noBody = PointBalance("6006491000000004", "PRD-100");
            Assert.Equal(OperationsTests.Code(ErrorFields.UNKNOWN_ERROR), noBody.status.StatusCode);
            Assert.Equal("Service Unavailable", noBody.status.DisplayMessage);
            // On this provider-error path the pointBalance object exists and only its value is
            // null; the missing-field case below leaves pointBalance itself null.
            Assert.Null(noBody.participant.pointBalance.pointBalance);
        }

        [Fact]
        public void MissingFieldsAreNamedBeforeTheProviderIsCalled()
        {
            // The detail fills the field name into the missing-field placeholder, here
            // accountIdentifier.
            PointBalanceSearchResult noAccount = PointBalance(null, "PRD-100");
            Assert.Equal(OperationsTests.Code(ErrorFields.MISSING_REQUIRED_FIELD), noAccount.status.StatusCode);
            Assert.Contains("accountIdentifier", noAccount.status.DetailedMessage[0]);

            PointBalanceSearchResult noProduct = PointBalance("6006491000000001", null);
            Assert.Equal(OperationsTests.Code(ErrorFields.MISSING_REQUIRED_FIELD), noProduct.status.StatusCode);
            Assert.Contains("externalClientNumber", noProduct.status.DetailedMessage[0]);
            Assert.Null(noProduct.participant.pointBalance);
        }

        [Fact]
        public void ProviderStoppedGivesSubsystemException()
        {
            // With nothing listening, the call cannot connect and must map to the subsystem
            // status, code 502 (the constant name keeps its spelling).
            PointBalanceSearchResult result = PointBalance("6006491000000001", "PRD-100", providerRunning: false);
            Assert.Equal(OperationsTests.Code(ErrorFields.SUBSYTEM_EXCEPTION), result.status.StatusCode);
        }
    }
}
