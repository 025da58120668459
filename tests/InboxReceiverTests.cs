/*
 * Starts the page's host once per test class, then posts SMS-shaped XML to the page and scrapes
 * three values from the returned HTML. These are the sender input's value, the message textarea's
 * text and the error label's text. The fixture's shared HttpClient is reused by every test, so
 * each test is one blocking POST compared against an expected tuple.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Automtatic_Receive.Tests
{
    // Starts the page's host once through ./start.sh and plays the SMS gateway against it.
    public class HostFixture : IDisposable
    {
        public const string Url = "http://localhost:8080/Automatic_Receive.aspx";
        public readonly HttpClient Client = new HttpClient();
        private readonly Process host;

        public HostFixture()
        {
            // Climbs four directories from the test output folder to the folder expected to hold
            // start.sh.
            string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
            host = Process.Start(new ProcessStartInfo(Path.Combine(root, "start.sh")) { WorkingDirectory = root });
            // Polls once a second for up to three minutes and stops early if the script exits; the
            // first successful GET returns with the host left running.
            for (DateTime end = DateTime.Now.AddMinutes(3); DateTime.Now < end && !host.HasExited; Thread.Sleep(1000))
            {
                try
                {
                    if (Client.GetAsync(Url).Result.IsSuccessStatusCode)
                        return;
                }
                catch (AggregateException) { }
            }
            // A constructor that throws leaves no fixture for xUnit to dispose, so the host is
            // killed here first.
            Dispose();
            throw new Exception("the page did not answer at " + Url);
        }

        public void Dispose()
        {
            // Passing true ends the whole process tree, so processes started by the script stop
            // too.
            host.Kill(true);
        }
    }

    public class InboxReceiverTests : IClassFixture<HostFixture>
    {
        private const string SenderEmpty = "فيلد شماره فرستنده خالي است";
        private const string ReceiverEmpty = "فيلد شماره گيرنده خالي است";
        private readonly HttpClient client;

        public InboxReceiverTests(HostFixture host)
        {
            client = host.Client;
        }

        /// <summary>
        /// A tag that is not found yields an empty string because a failed Match has empty groups,
        /// so an absent error label reads as "".
        /// </summary>
        private (string sender, string message, string error) Post(string xml)
        {
            string html = client.PostAsync(HostFixture.Url, new StringContent(xml, Encoding.UTF8, "text/xml")).Result.Content.ReadAsStringAsync().Result;
            // Isolating the input tag first ensures the value attribute is read from that tag and
            // no other.
            string input = Regex.Match(html, "<input[^>]*id=\"txtsendernumber\"[^>]*>").Value;
            return (Regex.Match(input, "value=\"([^\"]*)\"").Groups[1].Value,
                    Regex.Match(html, "id=\"txtMessage\">\\s*(.*?)</textarea>", RegexOptions.Singleline).Groups[1].Value,
                    Regex.Match(html, "<span id=\"lblError\">(.*?)</span>", RegexOptions.Singleline).Groups[1].Value);
        }

        private static string Sms(string dest, string orig, string message, string binary = "false")
        {
            // Values are concatenated without XML escaping.
            return "<sms><destAddrNbr>" + dest + "</destAddrNbr><origAddr>" + orig + "</origAddr><message binary=\"" + binary + "\">" + message + "</message></sms>";
        }

        [Fact]
        public void PlainSmsShowsSenderAndMessage()
        {
            Assert.Equal(("09121234567", "salam", ""), Post(Sms("+983000", "989121234567", "salam")));
        }

        [Fact]
        public void BinarySmsIsDecodedFromUcs2()
        {
            // The hex holds four digits per character, so its sixteen digits give the four
            // expected characters.
            Assert.Equal(("09121234567", "سلام", ""), Post(Sms("983000", "989121234567", "0633064406270645", "true")));
        }

        [Theory]
        [InlineData("+989121234567")]
        [InlineData("0989121234567")]
        [InlineData("00989121234567")]
        [InlineData("09121234567")]
        public void SenderPrefixesBecomeZero(string orig)
        {
            Assert.Equal("09121234567", Post(Sms("3000", orig, "salam")).sender);
        }

        [Fact]
        public void EmptyReceiverShowsOnlyItsError()
        {
            Assert.Equal(("", "", ReceiverEmpty), Post(Sms("", "989121234567", "salam")));
        }

        [Fact]
        public void EmptySenderShowsErrorAndStillTheMessage()
        {
            Assert.Equal(("", "salam", SenderEmpty), Post(Sms("3000", "", "salam")));
        }

        [Theory]
        [InlineData("not xml")]
        [InlineData("<sms><destAddrNbr>3000</destAddrNbr><origAddr>09121234567</origAddr><message>(empty)</message></sms>")]
        public void NoMessageIsShownForBadBodyOrPlaceholder(string body)
        {
            Assert.Equal("", Post(body).message);
        }
    }
}
