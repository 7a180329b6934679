/*
 * Runs an HTTP GET on a background thread and hands the pending response to an AsyncCallback
 * supplied by the caller. StartRequest stores the callback and URL in fields, and DoRequest reads
 * them on the new thread. DoRequest wraps the request and its thread in a RequestState and passes
 * it to BeginGetResponse, so the callback gets that state through AsyncState. A failure in either
 * step sets App.FrmAbout to null.
 */
using System;
using System.Net;
using System.Threading;

namespace ValdeRix.ViewModels {
    // Request object for async http request
    public class HttpWebRequest_BeginGetResponse {
        Thread _thread;
        AsyncCallback _callback = null;
        private string _url = "";
        public HttpWebRequest_BeginGetResponse() { }

        public void StartRequest(AsyncCallback callback, string url) {
            try {
                // Spawn thread and send request
                _callback = callback;
                _url = url;
                _thread = new Thread(new ThreadStart(DoRequest));
                // A background thread does not keep the process alive at exit.
                _thread.IsBackground = true;
                _thread.Start();
            } catch {
                App.FrmAbout = null;
            }
        }

        void DoRequest() {
            HttpWebRequest request = null;
            RequestState state = null;
            try {
                request = (HttpWebRequest)
                           HttpWebRequest.Create(_url);
                request.Method = "GET";

                // Create state object
                state = new RequestState();
                state.Thread = Thread.CurrentThread;
                state.request = request;

                // Async callback
                request.BeginGetResponse(_callback, state);
            } catch {
                App.FrmAbout = null;
                if (state != null && state.Thread != null) state.Thread.Abort();
            }
        }
    }
}
