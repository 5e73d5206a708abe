/*
 * Checks three rules directly, without the device: text encryption keyed by a string, the retry
 * behaviour of BaseService.DoRequest, and which sharing, revoke and message properties
 * TicketViewModel exposes for an unshared, a sent, a received and a resold ticket.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using DorvoTia.Wallet.Services;
using DorvoTia.Wallet.ViewModels;
using Xunit;

namespace DorvoTia.Wallet.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// An empty subclass, so the test has an instance on which to call the DoRequest it
        /// inherits from BaseService.
        /// </summary>
        class Service : BaseService { }

        [Fact]
        public void EncryptionRoundTripsOnlyWithTheSameKey()
        {
            var encryption = new EncryptionService();
            var encrypted = encryption.EncryptString("key-one", "123456-BC1-user@example.com");

            Assert.NotEqual("123456-BC1-user@example.com", encrypted);
            Assert.Equal("123456-BC1-user@example.com", encryption.DecryptString("key-one", encrypted));
            // ThrowsAny accepts any exception derived from CryptographicException, so the test
            // does not fix which subtype a wrong key produces.
            Assert.ThrowsAny<CryptographicException>(() => encryption.DecryptString("another", encrypted));
        }

        [Fact]
        public async Task DoRequestRetriesProtocolErrorsUpToTheLimit()
        {
            int calls = 0, retries = 0;
            // The first delegate is the request and the second runs between attempts. Here the
            // first two calls throw a protocol error and the third returns "ok", giving 3 calls
            // and 2 retry callbacks.
            var result = await new Service().DoRequest(async () =>
            {
                if (++calls < 3) throw new WebException("401", WebExceptionStatus.ProtocolError);
                return "ok";
            }, async () => retries++);
            Assert.Equal(("ok", 3, 2), (result, calls, retries));

            // When every attempt fails with a protocol error, DoRequest gives up after the third
            // call and the WebException reaches the caller, with the retry delegate run twice.
            calls = retries = 0;
            await Assert.ThrowsAsync<WebException>(() => new Service().DoRequest(async () =>
            {
                calls++;
                throw new WebException("401", WebExceptionStatus.ProtocolError);
            }, async () => retries++));
            Assert.Equal((3, 2), (calls, retries));

            calls = retries = 0;
            // A connection failure is not retried: one call, no retry callback, and the
            // WebException passes straight through.
            await Assert.ThrowsAsync<WebException>(() => new Service().DoRequest<string>(async () =>
            {
                calls++;
                throw new WebException("down", WebExceptionStatus.ConnectFailure);
            }, async () => retries++));
            Assert.Equal((1, 0), (calls, retries));
        }

        [Fact]
        public void TicketViewModelSharingRevokeAndMessageRules()
        {
            // With sharing allowed and nothing shared or received, the ticket and the sharing
            // option are both shown and the message is empty.
            var own = new TicketViewModel { AllowDigitalTicketSharing = true };
            Assert.True(own.ShowSharing);
            Assert.True(own.ShowTicket);
            Assert.Equal("", own.TicketMessage);

            // A ticket that has been shared, is still Open and is revocable hides sharing and the
            // ticket itself, offers revoke, and names the recipient in its message.
            var shared = new TicketViewModel { AllowDigitalTicketSharing = true, HasBeenShared = true, SharedWith = "b@example.com", State = "Open", Revocable = true };
            Assert.False(shared.ShowSharing);
            Assert.False(shared.ShowTicket);
            Assert.True(shared.ShowRevoke);
            Assert.Equal("This ticket has been shared with b@example.com", shared.TicketMessage);

            var received = new TicketViewModel { AllowDigitalTicketSharing = true, SharedFrom = "a@example.com", State = "Open" };
            Assert.False(received.ShowSharing);
            Assert.False(received.ShowRevoke);
            Assert.True(received.IsReceivedShare);
            Assert.Equal("This ticket has been shared by a@example.com", received.TicketMessage);

            // SharedFrom is set here too, yet the message is the resold one, so resale takes
            // precedence over the received-share message.
            var resale = new TicketViewModel { AllowDigitalTicketSharing = true, IsResale = true, SharedFrom = "c@example.com", State = "Resold" };
            Assert.False(resale.ShowSharing);
            Assert.Equal("This ticket has been resold", resale.TicketMessage);
        }
    }
}
