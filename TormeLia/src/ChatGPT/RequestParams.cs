/*
 * Holds one queued request: its serialized JSON body, the name of the variable that receives the
 * answer, and the API key.
 */
namespace TormeLia.ChatGPT
{
    public class RequestParams
    {
        public string json;
        public string resultVar;
        public string apikey;

        public RequestParams(string json, string resultVar, string apikey)
        {
            this.json = json;
            this.resultVar = resultVar;
            this.apikey = apikey;
        }
    }
}
