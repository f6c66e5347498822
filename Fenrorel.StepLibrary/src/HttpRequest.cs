/*
 * Fetches a URL with an asynchronous GET or POST and returns the body, decoded as UTF-8, in
 * ResultText. BeginStep picks the method. The chosen send method starts a timer and then a chain
 * of callbacks: for POST, request stream, write and response; for GET, the response directly. Both
 * then do repeated reads into a memory buffer. Success, any exception and timer expiry all finish
 * through TryCompletion, so whichever comes first ends the step and later ones do nothing.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using Fenrorel.StepBase;

namespace Fenrorel.StepLibrary
{
    [DesignerDescription("Retrieves content from a web server (HTTP 'GET' request). The output must be in Unicode (UTF-8)")]
    [DesignerDisplayName("HTTP Request")]
    [ReturnCodes(SuccessOutcome, FailOutcome, TimeOutOutcome)]
    [DesignerPaletteCategory("Communications")]
    [NonBlocking]
    public class HttpRequest : StepBase
    {
        public const string SuccessOutcome = "Success";
        public const string FailOutcome = "Fail";
        public const string TimeOutOutcome = "TimeOut";

        /// <summary>
        /// These fields hold the in-flight request state shared by the callbacks, so CloseResources
        /// and TimerExpired can reach whatever has been opened so far.
        /// </summary>
        private HttpWebRequest m_byteRequest;
        private WebResponse m_byteResponse;
        private Stream m_byteRequestStream;
        private Stream m_byteResponseStream;
        /// <summary>
        /// Each read fills m_buffer from the start, and the bytes read are appended to
        /// m_byteContents, which accumulates the whole body.
        /// </summary>
        private byte[] m_buffer = new byte[BufferSize];
        private MemoryStream m_byteContents = new MemoryStream();
        private const int BufferSize = 8000;
        /// <summary>
        /// _completed, guarded by _lockObj, records that the step has already been ended; see
        /// TryCompletion.
        /// </summary>
        private bool _completed = false;
        private object _lockObj = new object();

        private string _method;

        [Optional]
        [DesignerDescription("The request method to use to contact the Internet resource. The default value is GET.")]
        public string Method { set { _method = value; } }

        private string _data;

        [Optional]
        [DesignerDescription("The data to send to server using POST method")]
        public string Data { set { _data = value; } }

        private string _timeOut;

        [Optional]
        [DesignerDescription("The number of seconds to allow for the complete operation from connecting to receiving all the response data. Default = 10.")]
        public string Timeout { set { _timeOut = value; } }

        [DesignerDescription("The URL of the resource to retrieve.")]
        public string Url { set { _url = value; } }

        private string _url = "";

        [DesignerDescription("The result of the retrieving the resource.")]
        public string ResultText { get { return _resultText; } }

        private string _resultText = "";

        private void SendByGet()
        {
            // Anything from the first "?" onward is cut before tracing, so a query string is never
            // traced; "page?id=7" traces as "page...". A URL with no "?", or one starting with
            // "?", is not traced at all.
            string tracedUrl = _url ?? "";
            int pos = tracedUrl.IndexOf("?");
            if (pos > 0)
            {
                tracedUrl = tracedUrl.Substring(0, pos);
                StepTrace(string.Format("URL = {0}...", tracedUrl));
            }

            m_byteRequest = (HttpWebRequest)WebRequest.Create(_url);
            m_byteRequest.Method = "GET";

            // The timer starts before the request, so the limit covers the whole exchange, from
            // connecting to the final read.
            int timeout = LibraryUtility.ParseTimeoutSeconds(_timeOut, 10, 10, 600);
            StartTimer(timeout);

            bool error = false;
            try
            {
                // The response is handled in ResponseCallback. A synchronous throw here ends the
                // step as Fail at once.
                m_byteRequest.BeginGetResponse(new AsyncCallback(ResponseCallback), null);
            }
            catch (Exception x)
            {
                error = true;
                StepTrace(x.Message);
            }

            if (error)
            {
                HandleComplete(FailOutcome);
            }

        }

        private void SendByPost()
        {
            StepTrace(string.Format("URL = {0}...", _url));

            m_byteRequest = (HttpWebRequest)WebRequest.Create(_url);

            // The POST body is ASCII-encoded, so characters outside ASCII are sent as '?'. A null
            // Data makes GetBytes throw, and BeginStep's catch turns that into Fail.
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] data = encoding.GetBytes(_data);

            m_byteRequest.ContentType = "application/x-www-form-urlencoded";
            // The encoded byte count is also the length RequestStreamCallback writes, so the two
            // always agree.
            m_byteRequest.ContentLength = data.Length;
            m_byteRequest.Method = "POST";
            m_byteRequest.AllowWriteStreamBuffering = true;

            int timeout = LibraryUtility.ParseTimeoutSeconds(_timeOut, 10, 10, 600);
            StartTimer(timeout);

            bool error = false;
            try
            {
                // The encoded bytes travel as the async state, so RequestStreamCallback can write
                // them without another field.
                m_byteRequest.BeginGetRequestStream(new AsyncCallback(RequestStreamCallback), data);
            }
            catch (Exception x)
            {
                error = true;
                StepTrace(x.Message);
            }

            if (error)
            {
                HandleComplete(FailOutcome);
            }
        }

        // When the request stream is available, write the data to it
        private void RequestStreamCallback(IAsyncResult ar)
        {
            // Catch any errors                
            bool error = false;
            try
            {
                byte[] data = ar.AsyncState as byte[];

                // EndGetRequestStream rethrows any failure from the begin call, such as a refused
                // connection, and the catch turns it into Fail.
                m_byteRequestStream = m_byteRequest.EndGetRequestStream(ar);

                // Begin writing data.
                m_byteRequestStream.BeginWrite(data, 0, (int)m_byteRequest.ContentLength, new AsyncCallback(RequestWrittenCallback), null);
            }
            catch (Exception x)
            {
                error = true;
                StepTrace(x.Message);
            }

            if (error)
            {
                HandleComplete(FailOutcome);
            }
        }


        // Called once the request data has been written
        private void RequestWrittenCallback(IAsyncResult ar)
        {
            bool error = false;
            try
            {
                // Start the response, this starts the data coming back
                m_byteRequest.BeginGetResponse(new AsyncCallback(ResponseCallback), null);
            }
            catch (Exception x)
            {
                error = true;
                StepTrace(x.Message);

            }

            if (error)
            {
                HandleComplete(FailOutcome);
            }

        }

        public override void BeginStep()
        {
            bool error = false;
            try
            {
                // Only the exact string "POST" selects a POST. Null or anything else, including
                // "post", sends a GET, and Data is then ignored.
                if (_method == "POST")
                {
                    SendByPost();
                }
                else
                {
                    SendByGet();
                }
            }
            catch (Exception x)
            {
                StepTrace(x.Message);
                error = true;
            }

            // Any exception escaping either send method, for example from WebRequest.Create on a
            // malformed URL, ends the step as Fail.
            if (error)
            {
                HandleComplete(FailOutcome);
            }
        }

        /// <summary>
        /// Returns true to one caller only, the first. The flag never resets, so an instance
        /// completes once. The lock makes the test-and-set atomic when a callback and TimerExpired
        /// race.
        /// </summary>
        private bool TryCompletion()
        {
            lock (_lockObj)
            {
                if (!_completed)
                {
                    _completed = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each stream or response is closed only if it was obtained. Fields still null because the
        /// chain stopped early are skipped.
        /// </summary>
        private void CloseResources()
        {
            if (m_byteRequestStream != null)
                m_byteRequestStream.Close();

            if (m_byteResponseStream != null)
                m_byteResponseStream.Close();

            if (m_byteResponse != null)
                m_byteResponse.Close();

        }

        private void HandleComplete(string stepOutcome)
        {
            if (TryCompletion())
            {
                // StopTimer comes before EndStep so the timer does not fire after the outcome. If
                // it did, TryCompletion would reject it anyway.
                StopTimer();

                CloseResources();

                EndStep(stepOutcome);
            }
        }

        public override void TimerExpired()
        {
            if (TryCompletion())
            {
                try
                {
                    // Abort cancels the pending request. Its exceptions are ignored because the
                    // step ends as TimeOut regardless, and no StopTimer is needed since the timer
                    // has already fired.
                    m_byteRequest.Abort();
                }
                catch { };

                CloseResources();

                EndStep(TimeOutOutcome);
            }
        }

        // Called when the response arrives; starts reading the response stream
        private void ResponseCallback(IAsyncResult ar)
        {
            bool error = false;
            // For HttpWebRequest, EndGetResponse throws on connection failures and on error status
            // codes. Those therefore end as Fail through the catch, not as Success with an error
            // page.
            try
            {
                // Use the response to grab the web page stream
                m_byteResponse = m_byteRequest.EndGetResponse(ar);
                m_byteResponseStream = m_byteResponse.GetResponseStream();

                // Reading starts here and continues in ReadCallback, at most BufferSize (8000)
                // bytes per call.
                m_byteResponseStream.BeginRead(m_buffer, 0, BufferSize, new AsyncCallback(ReadCallback), null);
            }
            catch (Exception x)
            {
                error = true;
                StepTrace(x.Message);
            }

            if (error)
            {
                HandleComplete(FailOutcome);
            }
        }

        // This callback is used to get the rest of the buffers for the web page
        private void ReadCallback(IAsyncResult ar)
        {
            bool error = false;
            try
            {
                int read = m_byteResponseStream.EndRead(ar);

                // A zero-byte read marks the end of the body, and only then is the accumulated
                // data decoded. GetBuffer can be longer than the data, so Length bounds the
                // decode. An empty body gives an empty ResultText and still ends as Success.
                if (read == 0)
                {
                    Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
                    // Convert it into a string.
                    _resultText = encode.GetString(m_byteContents.GetBuffer(), 0, (int)m_byteContents.Length);
                    HandleComplete(SuccessOutcome);
                }
                else
                {
                    // Only the bytes actually read are copied, since the last read usually fills
                    // the buffer partly. The next read then reuses the same buffer.
                    m_byteContents.Write(m_buffer, 0, read);

                    //Continue reading the Web Page 
                    m_byteResponseStream.BeginRead(m_buffer, 0, BufferSize, new AsyncCallback(ReadCallback), null);
                }

            }
            catch (Exception x)
            {
                error = true;
                StepTrace(x.Message);
            }

            if (error)
            {
                HandleComplete(FailOutcome);
            }
        }



    }
}
