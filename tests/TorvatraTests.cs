/*
 * Tests for the library's command, view-model base, environment codes, coded errors, logger, byte
 * conversion, path extension, XML and HTTP request helpers, written as xUnit facts and theories
 * that assert exact strings and error codes. LogCapture points the shared log stream at a memory
 * buffer for one action and returns the text written. EnvironmentScope resets the static OS,
 * browser and service code instances through reflection before and after a block. LocalServer runs
 * an HttpListener on a free loopback port that echoes method, raw URL and body back to
 * HttpRequestUtil.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using TORVATRA.Common;
using TORVATRA.Environment;
using TORVATRA.Error;
using TORVATRA.Log;
using TORVATRA.Util;
using Xunit;

// The libraries keep shared static state (log stream, environment codes, analytics front), so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class CommandTests
    {
        [Fact]
        public void RunsItsActionAndAnswersFromItsPredicate()
        {
            object seen = null;
            // The action stores whatever parameter Execute receives, and the predicate answers
            // true only for the string "yes".
            Command command = new Command(p => seen = p, p => "yes".Equals(p));
            int changed = 0;
            command.CanExecuteChanged += (s, e) => changed++;

            command.Execute("arg");
            // Raising the event once must reach the handler exactly once, so changed is expected
            // to be 1.
            command.RaiseCanExecuteChanged();

            Assert.Equal("arg", seen);
            Assert.True(command.CanExecute("yes"));
            Assert.False(command.CanExecute("no"));
            // Built with only an action, a command is expected to allow execution for any
            // parameter, including null.
            Assert.True(new Command(p => { }).CanExecute(null));
            Assert.Equal(1, changed);
        }

        [Fact]
        public void LogsAnActionsErrorWithItsDisplayMessageInsteadOfThrowing()
        {
            // The action throws a library error, and Execute is expected to catch it and log it at
            // Error level instead of letting it escape. With argument index 4 and null type 1 the
            // number part is 4*100+1, giving 0401.
            string log = LogCapture.Run(() => new Command(p => { throw new ArgumentNullAssert("x", 4, MajorCode.Play, MinorCode.STSS, ProcessType.MediaModel); }).Execute(null));

            Assert.Contains("Error  [TORVATRA.Common.Command", log);
            Assert.Contains("xArgument is null.", log);
            Assert.Contains("Error code:6642-0401\n", log);
        }

        [Fact]
        public void NullArgumentsGiveTheirCodedErrors()
        {
            // The three constructor slots give argument indices 0, 1 and 2, so a null in each
            // yields 0001, 0101 and 0201.
            Assert.Equal("8108-0001", Assert.Throws<ArgumentNullAssert>(() => new Command(null)).Code);
            Assert.Equal("8108-0101", Assert.Throws<ArgumentNullAssert>(() => new Command(null, p => true)).Code);
            Assert.Equal("8108-0201", Assert.Throws<ArgumentNullAssert>(() => new Command(p => { }, null)).Code);
        }
    }

    public class ViewModelBaseTests
    {
        /// <summary>
        /// An empty subclass is enough, since only members inherited from ViewModelBase are
        /// exercised.
        /// </summary>
        private class Model : ViewModelBase { }

        [Fact]
        public void RaisesPropertyChangedWithTheNameGiven()
        {
            Model model = new Model();
            List<string> names = new List<string>();
            model.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            model.RaisePropertyChanged("Title");

            Assert.Equal(new[] { "Title" }, names);
        }
    }

    public class EnvironmentCodeTests
    {
        [Fact]
        public void CodesAppearInTheDisplayMessage()
        {
            // The scope clears codes set by other tests, so only the three initialized below
            // appear in the message.
            using (new EnvironmentScope())
            {
                OSVersion.Initialize(OSVersion.Type.Windows, 6, 1, 7601);
                BrowserVersion.Initialize("Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/50.0.2661.102 Safari/537.36");
                ServiceCode.Initialize(ServiceCode.AppType.Silverlight5, ServiceCode.RunType.Install, ServiceCode.ServiceType.LOD, ServiceCode.Language.English, "1.0.0");

                CommonError error = new CommonError("m", MajorCode.WebAPI, MinorCode.OnlyST, ProcessType.CultureSettings, 201);

                // The display message joins the OS, browser, service and error segments with " :
                // ". The OS segment is built from the type and the 6, 1, 7601 version parts, and
                // the explicit number 201 is padded to four digits as 0201.
                Assert.Equal("Error code:1-6-1-7601 : 2-50.0.2661.102-21 : 5232-1.0.0 : 1203-0201\n", error.DisplayMessage);
            }
        }

        /// <summary>
        /// The Edge agent also contains a Chrome token but is expected to be read as IE with the
        /// Edge version, so the order of the token checks matters. The last Trident row has no rv
        /// token and expects a null version.
        /// </summary>
        [Theory]
        [InlineData("Mozilla/5.0 (Windows NT 10.0) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/46.0 Safari/537.36 Edge/13.10586", BrowserVersion.BrowserType.IE, "13.10586")]
        [InlineData("Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1)", BrowserVersion.BrowserType.IE, "8.0")]
        [InlineData("Mozilla/5.0 (Macintosh) AppleWebKit/601.6.17 (KHTML, like Gecko) Version/9.1.1 Safari/601.6.17", BrowserVersion.BrowserType.Safari, "601.6.17")]
        [InlineData("Mozilla/5.0 (Windows NT 6.1; rv:46.0) Gecko/20100101 Firefox/46.0", BrowserVersion.BrowserType.Firefox, "46.0")]
        [InlineData("Mozilla/5.0 (Windows NT 6.1; Trident/7.0; rv:11.0) like Gecko", BrowserVersion.BrowserType.IE, "11.0")]
        [InlineData("Mozilla/5.0 (Windows NT 6.1; Trident/7.0) like Gecko", BrowserVersion.BrowserType.IE, null)]
        public void BrowserBranchesTakeTheFirstMatchingToken(string userAgent, BrowserVersion.BrowserType type, string version)
        {
            BrowserVersion browser = new BrowserVersion(userAgent);

            Assert.Equal(type, browser.BrowserTypeValue);
            Assert.Equal(version, browser.Version);
            // With a null version, string.Format renders an empty segment, so the expected code
            // becomes "N--11".
            Assert.Equal(string.Format("{0}-{1}-11", (uint)type, version), browser.Code);
        }

        [Fact]
        public void SmartphoneTokensAndBlankAgentsSkipDetection()
        {
            string iPhone = "Mozilla/5.0 (iPhone; CPU iPhone OS 9_1) AppleWebKit/601.1.46 (KHTML, like Gecko) Version/9.0 Mobile Safari/601.1";
            BrowserVersion phone = new BrowserVersion(iPhone);
            // A whitespace-only agent counts as blank and yields the code "unknown".
            BrowserVersion blank = new BrowserVersion("  ");

            Assert.Equal(BrowserVersion.BrowserType.Other, phone.BrowserTypeValue);
            // For a smartphone agent, the code is expected to be the raw user agent string rather
            // than a composed code.
            Assert.Equal(iPhone, phone.Code);
            Assert.Equal("unknown", blank.Code);
            Assert.Equal("2-50.0-22", new BrowserVersion("Mozilla/5.0 (Windows NT 6.1; WOW64; x64) Chrome/50.0 Safari/537.36").Code);
        }
    }

    public class ErrorTests
    {
        /// <summary>
        /// Every test in this class shares these codes, which is where the 1203 prefix in the
        /// expectations comes from.
        /// </summary>
        private static readonly ErrorCodesAndType Type = new ErrorCodesAndType(MajorCode.WebAPI, MinorCode.OnlyST, ProcessType.CultureSettings);

        [Fact]
        public void NumbersAreArgumentTimesHundredPlusTheType()
        {
            Assert.Equal("1203-0001", new ArgumentNullAssert("a", 0, Type).Code);
            Assert.Equal("1203-0102", new ArgumentEmptyAssert("a", 1, Type).Code);
            Assert.Equal("1203-0205", new ArgumentAssert("a", 2, Type, CommonType.ArgumentParse).Code);
            Assert.Equal("1203-0305", new ArgumentParseAssert("a", 3, null, Type).Code);
            Assert.Equal("1203-0211", new ParameterNullException("p", 2, Type).Code);
            Assert.Equal("1203-0012", new ParameterEmptyException("p", 0, Type).Code);
            Assert.Equal("1203-0315", new ParameterException("p", 3, Type, CommonType.ParameterParse).Code);
            Assert.Equal("1203-0115", new ParameterParseFailed("p", 1, null, Type).Code);
            // An explicit number above four digits is not cut short: 10001 appears in full.
            Assert.Equal("1203-10001", new CommonError("m", Type, 10001).Code);
            // This combination of Other codes and InitParam is expected to map to the fixed code
            // 9901-9999.
            Assert.Equal("9901-9999", new CommonError("m", MajorCode.Other, MinorCode.Other, ProcessType.InitParam, CommonType.Other).Code);
        }

        [Fact]
        public void MessagesAndArgumentDetailsAreKept()
        {
            InvalidOperationException inner = new InvalidOperationException();
            ArgumentAssert error = new ArgumentAssert("position", 2, inner, Type, CommonType.ArgumentRange);

            // The argument name is prefixed directly to the fixed text, with no separator between
            // them.
            Assert.Equal("positionArgument Assert.", error.Message);
            Assert.Same(inner, error.InnerException);
            Assert.Equal(CommonType.ArgumentRange, ((IArgumentError)error).Type);
            Assert.Equal("pParameter is empty.", new ParameterEmptyException("p", 0, Type).Message);
            Assert.Equal(CommonType.ParameterEmpty, new ParameterEmptyException("p", 0, Type).Type);
            Assert.Equal("aArgument Parse Failed.", new ArgumentParseAssert("a", 3, inner, Type).Message);
            Assert.Equal("", error.InnerMessage);
        }

        [Fact]
        public void DisplayMessageWithoutContextAndWithExtraValues()
        {
            using (new EnvironmentScope())
            {
                Assert.Equal("Error code:1203-0001\n", new ArgumentNullAssert("a", 0, Type).DisplayMessage);
                // Extra values follow the code, one per line. A whitespace-only string is shown as
                // EMPTY and 42 as "42".
                Assert.Equal("Error code:1203-0001\nEMPTY\n42\n", new ArgumentNullAssert("a", 0, Type, " ", 42).DisplayMessage);
                // The two extra values, null and an empty string, together produce only a single
                // EMPTY line.
                Assert.Equal("Error code:1203-0001\nEMPTY\n", new ArgumentNullAssert("a", 0, Type, null, "").DisplayMessage);

                // Only the service code is set, and its version is null. The segment therefore
                // ends after its dash, and no OS or browser segments appear.
                ServiceCode.Initialize(ServiceCode.AppType.WinStoreApp, ServiceCode.RunType.Browser, ServiceCode.ServiceType.TORVATRA, ServiceCode.Language.Japanese, null);
                Assert.Equal("Error code:2111- : 1203-0001\n", new ArgumentNullAssert("a", 0, Type).DisplayMessage);
            }
        }
    }

    public class LoggerTests
    {
        [Fact]
        public void WritesTimeLevelAndClassLinesToTheSharedStream()
        {
            string log = LogCapture.Run(() => new Logger("Player").Info("started"));

            // The level is padded so that "Info" plus its spaces spans seven characters. The name
            // is padded inside the brackets to 50 characters: "Player" (6) plus 44 spaces.
            Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d\.\d{3} Info   \[Player {44}\] started\n$", log);
        }

        [Fact]
        public void ThresholdsDropLowerLevels()
        {
            string log = LogCapture.Run(() =>
            {
                // With a file threshold of Worm, Debug and Info are dropped while Worm and Fatal
                // are written.
                Logger logger = new Logger(typeof(LoggerTests)) { FileOutputLevel = LogLevel.Worm };
                logger.Debug("d");
                logger.Info("i");
                logger.Worm("w");
                logger.Fatal("f");
                // Setting both outputs to NONE suppresses even Fatal.
                Logger quiet = new Logger("Quiet") { ConsoleOutputLevel = LogLevel.NONE, FileOutputLevel = LogLevel.NONE };
                quiet.Fatal("never");
            });

            Assert.DoesNotContain(" d\n", log);
            Assert.DoesNotContain(" i\n", log);
            // A logger built from a Type is named by the type's full name.
            Assert.Contains("Worm   [Tests.LoggerTests", log);
            Assert.Contains(" f\n", log);
            Assert.DoesNotContain("never", log);
        }

        [Fact]
        public void ExceptionsAddTheirTextAndLibraryErrorsTheirDisplayMessage()
        {
            string log = LogCapture.Run(() =>
            {
                Logger logger = new Logger("L");
                logger.Worm("plain", new InvalidOperationException("boom"));
                logger.Error("coded", new ArgumentEmptyAssert("a", 1, MajorCode.Setting, MinorCode.Common, ProcessType.LogSettings));
                logger.Fatal("none", null);
            });
            // Each entry spans one or more lines, so entries are located by index after splitting
            // on newlines.
            string[] lines = log.Split('\n');

            Assert.EndsWith("plain", lines[0]);
            // A plain exception adds a line holding its type and message.
            Assert.Equal("System.InvalidOperationException: boom", lines[1]);
            Assert.EndsWith("coded", lines[2]);
            Assert.Equal("TORVATRA.Error.ArgumentEmptyAssert: aArgument is empty.", lines[3]);
            // A library error adds its display message after its type and message. Index 5 is not
            // asserted, and the null-exception entry is expected at index 6.
            Assert.Equal("Error code:5104-0102", lines[4]);
            Assert.EndsWith("none", lines[6]);
        }

        [Fact]
        public void ArgumentErrors()
        {
            // Each null or blank argument maps to its own slot. The string constructor uses index
            // 2, with type 1 for null and type 2 for whitespace.
            Assert.Equal("0104-0001", Assert.Throws<ArgumentNullAssert>(() => Logger.initialize(null)).Code);
            Assert.Equal("0104-0101", Assert.Throws<ArgumentNullAssert>(() => new Logger((Type)null)).Code);
            Assert.Equal("0104-0201", Assert.Throws<ArgumentNullAssert>(() => new Logger((string)null)).Code);
            Assert.Equal("0104-0202", Assert.Throws<ArgumentEmptyAssert>(() => new Logger(" ")).Code);
        }
    }

    public class ByteConvertUtilTests
    {
        [Fact]
        public void ConvertsBytesToStringAndBack()
        {
            byte[] bytes = ByteConvertUtil.ConvertStringToByte("abcdefghij");

            // Plain ASCII letters convert to their one-byte codes.
            Assert.Equal(new byte[] { 97, 98, 99 }, ByteConvertUtil.ConvertStringToByte("abc"));
            Assert.Equal("abcdefghij", ByteConvertUtil.ConvertByteToString(bytes));
            Assert.Equal("defg", ByteConvertUtil.ConvertByteToString(bytes, 3, 4));
            // A length past the end is clipped: from offset 3, a length of 20 still returns the
            // seven remaining characters.
            Assert.Equal("defghij", ByteConvertUtil.ConvertByteToString(bytes, 3, 20));
            // For U+3042 the first byte is expected to be 0x42, the low byte of the character
            // code.
            Assert.Equal(0x42, ByteConvertUtil.ConvertStringToByte("\u3042")[0]);
        }

        [Fact]
        public void RangeNullAndEmptyErrors()
        {
            // Null or empty input returns an empty string before the negative offset is checked. A
            // non-empty array with offset -1 throws instead.
            Assert.Equal("", ByteConvertUtil.ConvertByteToString(null, -1));
            Assert.Equal("", ByteConvertUtil.ConvertByteToString(new byte[0], -1));
            Assert.Equal("8105-0003", Assert.Throws<ArgumentAssert>(() => ByteConvertUtil.ConvertByteToString(new byte[] { 1 }, -1)).Code);
            Assert.Equal("8105-0101", Assert.Throws<ArgumentNullAssert>(() => ByteConvertUtil.ConvertStringToByte(null)).Code);
            Assert.Equal("8105-0102", Assert.Throws<ArgumentEmptyAssert>(() => ByteConvertUtil.ConvertStringToByte(" ")).Code);
        }
    }

    public class PathExtensionsTests
    {
        [Fact]
        public void MatchesNamesAndUrisWithoutTheirQuery()
        {
            // Matching ignores case and accepts any one of the listed extensions.
            Assert.True("movie.MP4".HasExtension(".wmv", ".mp4"));
            // With no extensions given, nothing matches.
            Assert.False("movie.mp4".HasExtension());
            // For a Uri only the path is checked: the .wmv at the end of the query is ignored in
            // both of these cases.
            Assert.True(new Uri("http://localhost/a.ism/Manifest.xml?t=1.wmv").HasExtension(".xml"));
            Assert.False(new Uri("http://localhost/a.mp4?x.wmv").HasExtension(".wmv"));
        }
    }

    public class XMLUtilTests
    {
        /// <summary>
        /// Fixture holding a plain value, a number, a whitespace value, a non-numeric value and a
        /// nested element.
        /// </summary>
        private static readonly XElement Root = XElement.Parse("<root><name>clip</name><count>12</count><blank> </blank><bad>x1</bad><deep><inner>1</inner></deep></root>");

        [Fact]
        public void ReadsValues()
        {
            Assert.Equal("clip", XMLUtil.getValue(Root, "name"));
            Assert.Equal(12, XMLUtil.getIntValue(Root, "count"));
            // A whitespace-only value is read as null.
            Assert.Null(XMLUtil.getValue(Root, "blank"));
            // inner is not a direct child of root, so it is expected not to be found.
            Assert.Null(XMLUtil.getValue(Root, "inner"));
            // A missing element gives -1 from the integer reader when it is not required.
            Assert.Equal(-1, XMLUtil.getIntValue(Root, "missing"));
        }

        [Fact]
        public void RequiredParseAndArgumentErrors()
        {
            // Passing true makes a blank value an error, and the parameter name embeds the element
            // name.
            ParameterNullException required = Assert.Throws<ParameterNullException>(() => XMLUtil.getValue(Root, "blank", true));
            // "x1" cannot be parsed, so the failure wraps the FormatException from parsing.
            ParameterParseFailed parse = Assert.Throws<ParameterParseFailed>(() => XMLUtil.getIntValue(Root, "bad"));

            Assert.Equal("8107-0211", required.Code);
            Assert.Equal("XML Element Value(blank)", required.ParameterName);
            Assert.Equal("8107-0515", parse.Code);
            Assert.IsType<FormatException>(parse.InnerException);
            // A missing required element in the integer reader gives the same code as a blank
            // required value in getValue.
            Assert.Equal("8107-0211", Assert.Throws<ParameterNullException>(() => XMLUtil.getIntValue(Root, "missing", true)).Code);
            Assert.Equal("8107-0001", Assert.Throws<ArgumentNullAssert>(() => XMLUtil.getValue(null, "a")).Code);
            Assert.Equal("8107-0102", Assert.Throws<ArgumentEmptyAssert>(() => XMLUtil.getValue(Root, "")).Code);
            Assert.Equal("8107-0301", Assert.Throws<ArgumentNullAssert>(() => XMLUtil.getIntValue(null, "a")).Code);
            Assert.Equal("8107-0401", Assert.Throws<ArgumentNullAssert>(() => XMLUtil.getIntValue(Root, null)).Code);
        }
    }

    public class HttpRequestUtilTests
    {
        [Fact]
        public void GetSendsParametersInTheQueryAndHandsOnTheBody()
        {
            using (LocalServer server = new LocalServer())
            {
                // For GET, the parameters are appended to the URL as a query. The body is empty,
                // hence the trailing space in the echo.
                string body = Request(server.Url("x"), new Dictionary<string, string> { { "a", "1" }, { "b", "2" } }, "GET");

                Assert.Equal("ok GET /x?a=1&b=2 ", body);
            }
        }

        [Fact]
        public void PostSendsAFormBody()
        {
            using (LocalServer server = new LocalServer())
            {
                // For POST, the query already in the URL is kept, and the parameters travel as a
                // form-encoded body.
                string body = Request(server.Url("x?q=1"), new Dictionary<string, string> { { "a", "1" } }, "POST");

                Assert.Equal("ok POST /x?q=1 a=1", body);
                Assert.Equal("application/x-www-form-urlencoded", server.LastContentType);
            }
        }

        [Fact]
        public void WithoutParametersTheTickCountIsSent()
        {
            using (LocalServer server = new LocalServer())
            {
                // Without parameters, the query is expected to be digits only.
                Assert.Matches(@"^ok GET /x\?\d+ $", Request(server.Url("x"), null, "GET"));
            }
        }

        [Fact]
        public void CookiesAreKeptInTheSharedContainer()
        {
            using (LocalServer server = new LocalServer())
            {
                // The container is static and shared by all requests. It is reset in the finally
                // block so later tests send no cookies.
                HttpRequestUtil.Cookie = new CookieContainer();
                try
                {
                    Request(server.Url("login"), null, "GET");
                    Request(server.Url("x"), null, "GET");
                }
                finally
                {
                    HttpRequestUtil.Cookie = null;
                }

                // The first request receives sid=42 from /login, and the second is expected to
                // carry it back.
                Assert.Equal("sid=42", server.LastCookie);
            }
        }

        [Fact]
        public void FailuresGoToTheFailedAction()
        {
            using (LocalServer server = new LocalServer())
            {
                // A 404 reaches the failure callback with the status name and description. A port
                // with nothing listening reaches it with a message that has no status code.
                Assert.Equal("failed: Http Request failed.Code=NotFound, Description=Not Found", Request(server.Url("missing"), null, "GET"));
                Assert.Equal("failed: Http Request failed. Description=untrusted SSL/TLS", Request(new Uri("http://127.0.0.1:" + LocalServer.FreePort() + "/x"), null, "GET"));
            }
        }

        [Fact]
        public void ArgumentErrors()
        {
            Uri uri = new Uri("http://127.0.0.1/");
            Action<string> ok = s => { };

            Assert.Equal("8106-0001", Assert.Throws<ArgumentNullAssert>(() => HttpRequestUtil.request(null, ok, ok)).Code);
            Assert.Equal("8106-0101", Assert.Throws<ArgumentNullAssert>(() => HttpRequestUtil.request(uri, null, ok)).Code);
            // The constructor's third argument, the failure action, is index 2, so a null there
            // gives 0201.
            Assert.Equal("8106-0201", Assert.Throws<ArgumentNullAssert>(() => new HttpRequestUtil(uri, ok, null, null, "POST")).Code);
            Assert.Equal("8106-0301", Assert.Throws<ArgumentNullAssert>(() => HttpRequestUtil.request(uri, ok, ok, null, null)).Code);
            Assert.Equal("8106-0302", Assert.Throws<ArgumentEmptyAssert>(() => HttpRequestUtil.request(uri, ok, ok, null, " ")).Code);
            // The method must match exactly: lowercase "get" is rejected with type 19 at index 3.
            Assert.Equal("8106-0319", Assert.Throws<ArgumentAssert>(() => HttpRequestUtil.request(uri, ok, ok, null, "get")).Code);
        }

        /// <summary>
        /// Turns the callback API into a wait. TrySetResult keeps a second callback from throwing,
        /// and the assert fails with "no callback" after ten seconds.
        /// </summary>
        private static string Request(Uri uri, IDictionary<string, string> parameter, string method)
        {
            TaskCompletionSource<string> result = new TaskCompletionSource<string>();
            HttpRequestUtil.request(uri, s => result.TrySetResult(s), s => result.TrySetResult("failed: " + s), parameter, method);
            Assert.True(result.Task.Wait(TimeSpan.FromSeconds(10)), "no callback");
            return result.Task.Result;
        }
    }

    /// <summary>
    /// Sets the shared log stream to a buffer for one action and returns what was written.
    /// </summary>
    internal static class LogCapture
    {
        /// <summary>
        /// Each call installs a fresh stream. The buffer is read as soon as the action returns, so
        /// only writes made by then are captured.
        /// </summary>
        public static string Run(Action action)
        {
            MemoryStream stream = new MemoryStream();
            Logger.initialize(stream);
            action();
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }

    /// <summary>
    /// Clears the shared OS, browser and service codes on entry and exit.
    /// </summary>
    internal sealed class EnvironmentScope : IDisposable
    {
        /// <summary>
        /// Clearing on entry as well as on exit keeps codes left by earlier tests from leaking into
        /// the block.
        /// </summary>
        public EnvironmentScope()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Each class's static Instance property is set to null through reflection, so the
            // property must exist with a setter that reflection can reach.
            typeof(OSVersion).GetProperty("Instance").SetValue(null, null);
            typeof(BrowserVersion).GetProperty("Instance").SetValue(null, null);
            typeof(ServiceCode).GetProperty("Instance").SetValue(null, null);
        }
    }

    /// <summary>
    /// An HTTP server on 127.0.0.1 that answers "ok METHOD PATH BODY", sets a cookie on /login and
    /// answers 404 on /missing.
    /// </summary>
    internal sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string prefix;

        public string LastCookie { get; private set; }
        public string LastContentType { get; private set; }

        public LocalServer()
        {
            // The prefix ends in a slash, and Url appends paths and queries to it.
            prefix = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(prefix);
            listener.Start();
            // Serve runs on the thread pool. Since the listener has already started, requests made
            // right after construction are queued for it.
            Task.Run(Serve);
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the OS choose a free port, and stopping the probe releases it
            // for reuse.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public Uri Url(string path)
        {
            return new Uri(prefix + path);
        }

        /// <summary>
        /// Handles one request at a time until the listener closes. GetContextAsync failing after
        /// Close ends the loop.
        /// </summary>
        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                HttpListenerRequest request = context.Request;
                // The header and content type of the latest request are kept for the tests to
                // inspect afterwards.
                LastCookie = request.Headers["Cookie"];
                LastContentType = request.ContentType;
                string body = new StreamReader(request.InputStream).ReadToEnd();
                // A 404 still carries the echo body, because the status is set before the common
                // write below.
                if (request.Url.AbsolutePath == "/missing")
                {
                    context.Response.StatusCode = 404;
                }
                if (request.Url.AbsolutePath == "/login")
                {
                    context.Response.AppendHeader("Set-Cookie", "sid=42; Path=/");
                }
                // RawUrl includes the query, so tests can check exactly what was sent.
                byte[] answer = Encoding.UTF8.GetBytes("ok " + request.HttpMethod + " " + request.RawUrl + " " + body);
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // Closing stops the listener, which makes the pending GetContextAsync in Serve throw
            // and return.
            listener.Close();
        }
    }
}
