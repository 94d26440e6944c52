/*
 * Plain data classes that Newtonsoft.Json fills from, or writes to, the chat completion JSON.
 * Fields are matched by name, so renaming one changes the JSON key it maps to.
 */
using System.Collections.Generic;

namespace TormeLia.ChatGPT
{    
    public class Choice
    {
        public string finish_reason;
        public int index;
        public Message message;
    }

    public class Completion
    {
        public string model;
        public List<Message> messages;
        public double temperature;
    }

    public class CompletionResponse
    {
        public List<Choice> choices;
        public long created;
        public string id;
        public string model;
        /// <summary>
        /// "object" is a C# keyword, so the field is named obj and mapped to the JSON key
        /// explicitly.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "object")]
        public string obj;
        public Usage usage;
    }

    public class Message
    {
        public string role;
        public string content;
    }

    public class Usage
    {
        public int completion_tokens;
        public int prompt_tokens;
        public int total_tokens;
    }
}
