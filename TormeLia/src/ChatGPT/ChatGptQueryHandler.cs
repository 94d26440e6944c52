/*
 * Sends one chat completion request on a background thread and writes the reply into a variable of
 * the SimVar cache. The constructor turns "role: content" strings into a Completion, serializes it
 * and queues a single request. MakeCallAsync starts a thread that dequeues it and POSTs it to the
 * URL from Definitions, with the API key as a bearer token. The first choice's text is flattened
 * and stored under resultVar, an answer with no choices stores an empty string, and any exception
 * leaves the variable untouched. Since only one request is queued per instance, a second
 * MakeCallAsync finds the queue empty and does nothing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace TormeLia.ChatGPT
{
    public class ChatGptQueryHandler
    {
        private readonly ConcurrentQueue<RequestParams> _params = new ConcurrentQueue<RequestParams>();
        private readonly AutoResetEvent _signal = new AutoResetEvent(true);        

        public ChatGptQueryHandler(List<string> messages, string resultVar, string apiKey, string engine)
        {
            // Op basis van de messages stellen we een Completion samen
            Completion completion = new Completion();
            completion.model = engine;
            // The temperature is fixed at 0.7 for every request.
            completion.temperature = 0.7;
            completion.messages = new List<Message>();
            foreach(string message in messages)
            {
                // Splits at the first colon only, so "user: a: b" gives role "user" and content
                // "a: b". Content is trimmed but role is not, and a message with no colon makes
                // Substring throw out of the constructor.
                int pos = message.IndexOf(":");
                Message msg = new Message();
                msg.role = message.Substring(0, pos);
                msg.content = message.Substring(pos + 1).Trim();
                completion.messages.Add(msg);               
            }
            // The body is serialized once here, so later changes to the input list do not affect
            // the request.
            RequestParams reqp = new RequestParams(JsonConvert.SerializeObject(completion), resultVar, apiKey);
            _params.Enqueue(reqp);
        }

        public void MakeCallAsync()
        {
            _signal.Set();
            // Each call runs on a fresh thread and returns at once; the caller sees the result
            // only through the cached variable.
            Thread thread = new Thread(new ThreadStart(ThreadProcWebAPI));
            thread.Start();
        }
                
        private void ThreadProcWebAPI()
        {
            try
            {
                // Returns silently when nothing is queued.
                if (_params.TryDequeue(out RequestParams reqp) && reqp != null)
                {
                    HttpWebRequest httpWebRequest = null;
                    HttpWebResponse httpResponse = null;
                    try
                    {
                        httpWebRequest = (HttpWebRequest)WebRequest.Create(Definitions.Instance.ChatGptApiURL);
                        httpWebRequest.ContentType = "application/json";
                        httpWebRequest.Headers.Add("Authorization", "Bearer " + reqp.apikey);
                        httpWebRequest.Method = "POST";
                        
                        // The body is UTF-8-encoded, so non-ASCII characters in the prompt are
                        // sent intact.
                        byte[] byteArray = Encoding.UTF8.GetBytes(reqp.json);
                        // The length comes from the encoded byte count, which differs from the
                        // string length whenever non-ASCII characters occur.
                        httpWebRequest.ContentLength = byteArray.Length;
                        using (Stream stream = httpWebRequest.GetRequestStream())
                        {
                            stream.Write(byteArray, 0, byteArray.Length);
                        }

                        // GetResponse throws WebException for error status codes; the empty catch
                        // below swallows it, so nothing is written to resultVar.
                        httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                        if (httpResponse != null)
                        {
                            var result = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
                            CompletionResponse completionResponse = JsonConvert.DeserializeObject<CompletionResponse>(result);
                            if (completionResponse.choices != null && completionResponse.choices.Count > 0)
                            {
                                // Line breaks and tabs become spaces and apostrophes become
                                // "&apos;", so the answer is stored as a single line without a raw
                                // apostrophe.
                                SimVarCache.AddOrUpdateLvar(reqp.resultVar, completionResponse.choices[0].message.content.Replace("\r"," ").
                                        Replace("\n"," ").Replace("\t"," ").Replace("'", "&apos;")
                                );
                            }
                            else
                            {
                                // failing...
                                SimVarCache.AddOrUpdateLvar(reqp.resultVar, "");
                            }
                        }
                        httpResponse.Close();
                    }
                    catch
                    {                        
                    }
                    finally
                    {
                        // Also closes the response when reading or deserializing threw after the
                        // response was received.
                        if (httpResponse != null)
                        {
                            try
                            {
                                httpResponse.Close();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }        
    }
}
