/*
 * Plain classes shaped after the SPOT feed's JSON so it can be deserialised directly; a root holds
 * either a message response or an errors block. lasterror is not part of the feed: GetMessages
 * fills it from the errors block, a download failure or an exception.
 */
using System;

namespace LanraVia.Live.Spot.Json
{
    //
    // json Parsing as of Sep 2014
    //
    public class ResponseRoot
    {
        public Response response { get; set; }
        public string lasterror { get; set; } 
    }
    public class Errors 
    {
        public Error error { get; set; }
    }
    public class Error
    {
        public string code { get; set; }
        public string text { get; set; }
        public string description { get; set; }
        public override string ToString()
        {
            // For this one code only the text is shown. Every other code gives "code: text" on one
            // line and the description on the next.
            if (code == "E-0195")
                return text;

            return code + ": " + text + "\n" + description;
        }
    }
    public class Response
    {
        public Feedmessageresponse feedMessageResponse { get; set; }
        public Errors errors { get; set; }
    }
    public class Feedmessageresponse
    {
        /// <summary>
        /// TestConnection reports this value as the number of messages found.
        /// </summary>
        public int count { get; set; }
        public Feed feed { get; set; }
        public int totalCount { get; set; }
        public int activityCount { get; set; }
        public Messages messages { get; set; }
    }
    public class Feed
    {
        public string d { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string status { get; set; }
        public int usage { get; set; }
        public int daysRange { get; set; }
        public bool detailedMessageShown { get; set; }
    }
    public class Messages
    {
        /// <summary>
        /// Declared as an array; GetMessages reverses it in place after a successful fetch.
        /// </summary>
        public Message[] message { get; set; } // ommited array
    }
    public class Message
    {
        public string clientUnixTime { get; set; }
        public int id { get; set; }
        public string messengerId { get; set; }
        public string messengerName { get; set; }
        public int unixTime { get; set; }
        public string messageType { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        public string modelId { get; set; }
        public string showCustomMsg { get; set; }
        public DateTime dateTime { get; set; }
        public string batteryState { get; set; }
        public int hidden { get; set; }
        public string messageContent { get; set; }
    }
}
