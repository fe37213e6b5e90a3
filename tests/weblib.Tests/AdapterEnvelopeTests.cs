/*
 * Runs the signage and device-care service adapters against a loopback HTTP host to check how each
 * reply becomes a response envelope. An API_OK body is parsed into data, while an API_FAIL body or
 * an error status marks a fault. A timeout is a fault but a cancellation is not, and an error code
 * inside a 200 reply is not a transport fault. Serve points the static signage address and port at
 * the host, and the host's handler saves each request's path and query in a shared field that the
 * tests check.
 */
using System;
using System.Net;
using System.Threading;
using StandIns;
using Xunit;
using ZennoLix.Weblib;
using ZennoLix.Weblib.ZennoLixCare;

namespace weblib.Tests
{
    public class AdapterEnvelopeTests
    {
        /// <summary>
        /// The host's handler thread writes this field, and the test reads it after the adapter
        /// call returns, so it holds only the most recent request.
        /// </summary>
        private string _lastPathAndQuery;

        /// <summary>Answers every request with the status and body after the delay, and keeps its path and query.</summary>
        private LoopbackHttpHost Serve(int status, string body, int delayMs = 0)
        {
            var server = new LoopbackHttpHost(ctx =>
            {
                _lastPathAndQuery = ctx.Request.Url.PathAndQuery;
                Thread.Sleep(delayMs);
                LoopbackHttpHost.Send(ctx, status, body);
            });
            // These are static settings, so every signage adapter call made after Serve goes to
            // this host until they are changed again.
            SAWebConstants.SignageAddress = "127.0.0.1";
            SAWebConstants.SignagePort = (ushort)server.Port;
            return server;
        }

        [Fact]
        public void ListPlayers_ApiOkReplyIsReadIntoTheResponse()
        {
            var id = Guid.NewGuid();
            using (var server = Serve(200, "{\"response\":\"API_OK\",\"data\":[{\"uuid\":\"" + id + "\",\"name\":\"Lobby\",\"channel_index\":\"c/index.smil\"}]}"))
            {
                var response = SAWebListPlayerAdapter.GetAllPlayers("net1");

                Assert.False(response.IsFault);
                // The adapter builds its path from SignageNetUri, then the network name, then
                // "/players".
                Assert.Equal(SAWebConstants.SignageNetUri + "/net1/players", _lastPathAndQuery);
                Assert.Equal(id, response.ResponseData.Data[0].PlayerID);
                Assert.Equal("Lobby", response.ResponseData.Data[0].PlayerName);
            }
        }

        [Fact]
        public void GetItem_ApiFailIsAFaultThatStillCarriesTheEnvelope()
        {
            using (Serve(200, "{\"response\":\"API_FAIL\",\"message\":\"File not found: a/index.smil\"}"))
            {
                var response = SAWebGetItemAdapter.CheckItemExistence("d1", "a/index.smil", CancellationToken.None);

                Assert.True(response.IsFault);
                // API_FAIL makes the envelope a fault and also means the item does not exist; the
                // API_OK reply below reads as existing.
                Assert.Equal(false, SAWebGetItemAdapter.IsItemExists(response));
            }
            using (Serve(200, "{\"response\":\"API_OK\",\"data\":\"x\"}"))
            {
                Assert.Equal(true, SAWebGetItemAdapter.IsItemExists(SAWebGetItemAdapter.CheckItemExistence("d1", "a/index.smil", CancellationToken.None)));
            }
        }

        [Fact]
        public void ErrorStatusIsAFaultWithItsCode()
        {
            using (Serve(503, "busy"))
            {
                var response = SAWebDeletePlayerAdapter.DeletePlayer(Guid.NewGuid().ToString());

                Assert.True(response.IsFault);
                Assert.Equal(HttpStatusCode.ServiceUnavailable, response.StatusCode);
                // With a 503 status the "busy" body is not read into data.
                Assert.Null(response.ResponseData);
            }
        }

        [Fact]
        public void NoReplyInTimeIsAFault_CancelIsNot()
        {
            using (var server = Serve(200, "{\"response\":\"API_OK\"}", 2000))
            {
                // The request is built by hand so its wait timeout can be shorter than the host's
                // 2000 ms delay.
                var request = new SAWebServiceAdapter<DBNull, SAWebDeletePlayerAdapter.SAWebDeletePlayerResponse>.SAWSRequest()
                {
                    Host = "127.0.0.1",
                    Port = (ushort)server.Port,
                    RequestUri = "/slow",
                    WaitTimeout = TimeSpan.FromMilliseconds(300),
                };

                // The wait is 300 ms and the reply comes after 2000 ms, so the call ends as a
                // fault carrying a TimeoutException, not as a cancel.
                var timedOut = SAWebDeletePlayerAdapter.SendRequestAsync(request);
                Assert.True(timedOut.IsFault);
                Assert.False(timedOut.IsCancel);
                Assert.IsType<TimeoutException>(timedOut.Exception);

                request.WaitTimeout = TimeSpan.FromSeconds(30);
                // The wait is now 30 s but the token cancels after 300 ms, so this call ends as a
                // cancel and is not flagged as a fault.
                var cancelled = SAWebDeletePlayerAdapter.SendRequestAsync(request, null, new CancellationTokenSource(300).Token);
                Assert.True(cancelled.IsCancel);
                Assert.False(cancelled.IsFault);
            }
        }

        [Fact]
        public void DeviceCareErrorCodeIsReadButIsNoTransportFault()
        {
            using (var server = Serve(200, "{\"error\":4001,\"errorMessage\":\"bad secret\",\"data\":null}"))
            {
                // Points the device-care base URL at the loopback host so this adapter also
                // reaches it.
                ZennoLixCareConstants.UpdateServerBaseUrl(server.BaseUri);

                var response = CreateApplicationTokenAdapter.GetApplicationToken();

                // The call succeeds at transport level because the status is 200, and the 4001
                // error appears only in the parsed data.
                Assert.False(response.IsFault);
                Assert.Equal(4001, response.ResponseData.Error);
                Assert.Equal("bad secret", response.ResponseData.ErrorMessage);
                Assert.Equal(ZennoLixCareConstants.APPLICATION_BASE_PATH + "token", _lastPathAndQuery);
            }
        }
    }
}
