/*
 * Sends a chat conversation to the Gemini web API on a separate thread and stores the reply in an
 * Lvar. The constructor turns "role:text" strings into a Completion body, serializes it and queues
 * it with the target variable name and API key. MakeCallAsync then starts a thread that dequeues
 * that request, posts it, and writes the reply text through SimVarCache.AddOrUpdateLvar. Any
 * failure is swallowed and leaves the variable unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Net;
using System.IO;
using System.Text;
using System.Dynamic;
using Newtonsoft.Json;
using TormeLia.Scripting;

namespace TormeLia.Gemini
{
    public class GoogleGeminiQueryHandler
    {
        private readonly AutoResetEvent _signal = new AutoResetEvent(true);
        /// <summary>
        /// Each constructor call adds one request and each worker thread takes at most one, so a
        /// second MakeCallAsync on the same instance finds the queue empty and does nothing.
        /// </summary>
        private readonly ConcurrentQueue<RequestParams> _params = new ConcurrentQueue<RequestParams>();
        //
        // GoogleGeminiQueryHandler constructor
        //
        public GoogleGeminiQueryHandler(List<string> messages, string resultVar, string apiKey)
        {
            Completion body = new Completion();
            body.contents = new List<Message>();
            foreach (string m in messages)
            {
                // chat message must be [ROLE]:[message]
                // ROLE must be either 'user' or 'model'
                int index = m.IndexOf(":");
                // Example: "user: Hello" gives role "user" and text "Hello"; only the text is
                // trimmed, so "user :Hi" gives role "user ". Without a colon IndexOf returns -1
                // and Substring(0, -1) throws.
                Part p = new Part();
                p.text = m.Substring(index + 1).Trim();
                Message msg = new Message();
                msg.role = m.Substring(0, index);
                msg.parts = new List<Part>();
                msg.parts.Add(p);
                body.contents.Add(msg);
            }
            // The body has the shape {"contents":[{"role":...,"parts":[{"text":...}]}]}, because
            // the public field names become the JSON keys.
            RequestParams req = new RequestParams(JsonConvert.SerializeObject(body), resultVar, apiKey);
            _params.Enqueue(req);
        }

        //
        // Main method to call the Gemini Web Api
        //
        public void MakeCallAsync()
        {
            // set the flag so the query can run
            _signal.Set();
            // create thread to run web request
            Thread t = new Thread(new ThreadStart(ThreadProcWebAPI));
            t.Start();
        }

        //
        // This method runs on a Thread, to do some asynchronous web request & response
        //
        private void ThreadProcWebAPI()
        {
            try
            {
                RequestParams p;
                // An empty queue ends the thread without making any call.
                if (_params.TryDequeue(out p)) {
                    HttpWebRequest request = null;
                    HttpWebResponse response = null;
                    try {
                        // The API key goes as a query-string parameter on the configured endpoint.
                        string url = Definitions.Instance.GoogleGeminiApiURL + "?key=" + p.apikey;
                        // prepare web request
                        request = (HttpWebRequest)WebRequest.Create(url);
                        request.ContentType = "application/json";
                        request.Method = "POST";
                        // write data to web request
                        byte[] data = new System.Text.UTF8Encoding(false).GetBytes(p.json);
                        // ContentLength is the UTF-8 byte count, not the character count: an "é"
                        // in the text counts as two bytes.
                        request.ContentLength = data.Length;
                        using (Stream stream = request.GetRequestStream()) {
                            stream.Write(data, 0, data.Length);
                        }
                        // get response
                        response = (HttpWebResponse)request.GetResponse();
                        // reader response
                        if (response != null) {
                            StreamReader reader = new StreamReader(response.GetResponseStream());
                            // The reply is read as an object whose "text" member is a Part; if
                            // that member is absent, cr.text is null and the exception is
                            // swallowed below.
                            CompletionResponse cr = JsonConvert.DeserializeObject<CompletionResponse>(reader.ReadToEnd());
                            // This write is the only way the caller sees the answer; an HTTP error
                            // status throws from GetResponse, so nothing is written then.
                            SimVarCache.AddOrUpdateLvar(p.resultVar, cr.text.text);
                        }
                        response.Close();
                    } catch {
                        // suppress
                    } finally {
                        // Also reached when an exception left the response open; the inner try
                        // keeps a failing Close from escaping the thread.
                        if (response != null) {
                            try {response.Close();} catch {}
                        }
                    }
                }
            }
            catch
            {
                // suppress
            }
        }
    }

    /// <summary>
    /// One queued request: the serialized body, the Lvar name that receives the reply, and the API
    /// key.
    /// </summary>
    public class RequestParams
    {
        public string json;
        public string resultVar;
        public string apikey;
        public RequestParams(string json, string resultVar, string apikey) {
            this.json = json;
            this.resultVar = resultVar;
            this.apikey = apikey;
        }
    }

    /// <summary>
    /// Request body; its field names are the JSON keys.
    /// </summary>
    public class Completion
    {
        public List<Message> contents;
    }

    public class Part
    {
        public string text;
    }

    /// <summary>
    /// Expected reply shape: a top-level "text" object whose own text field holds the answer.
    /// </summary>
    public class CompletionResponse
    {
        public Part text;
    }

    public class Message
    {
        public string role;
        public List<Part> parts;
    }
}
