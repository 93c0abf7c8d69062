/*
 * A mutable value type carrying a session id, user id, origin and payload, plus result-content and
 * sort-order options. The shorter constructors chain into the full one with a null payload,
 * ResultContent.Full and no sort-order change. Every constructor starts Sender equal to Origin and
 * Completed as false. Because Message is a struct, each copy has its own fields: setting Completed
 * on a copy leaves the original unchanged, although Payload still refers to the same object.
 */
namespace wpcommon.communication
{
    /// <summary>
    /// default(Message) or new Message() skips these constructors, leaving the strings and payload
    /// null, Completed false and Resultcontent at the enum's zero value.
    /// </summary>
    public struct Message
    {
        public Message(string sessionid, Nornenia.API.NorneniaUserId userId, string origin) :
            this(sessionid, userId, origin, null, Nornenia.API.ResultContent.Full, false)
        {
        }

        public Message(string sessionid, Nornenia.API.NorneniaUserId userId, string origin, object payload) :
            this(sessionid, userId, origin, payload, Nornenia.API.ResultContent.Full, false)
        {
        }

        public Message(string sessionid, Nornenia.API.NorneniaUserId userId, string origin, object payload, Nornenia.API.ResultContent resultContent, bool changeSortOrder)
        {
            this._sessionid = sessionid;
            this._norneniaUserId = userId;
            // Sender and Origin start with the same value and can diverge later through their
            // setters.
            this._sender = this._origin = origin;
            this._payload = payload;
            this._completed = false;
            this._resultcontent = resultContent;
            this._changeSortOrder = changeSortOrder;
        }


        Nornenia.API.NorneniaUserId _norneniaUserId;
        public Nornenia.API.NorneniaUserId NorneniaUserId
        {
            get { return _norneniaUserId; }
            set { _norneniaUserId = value; }
        }

        string _origin;
        public string Origin
        {
            get { return _origin; }
            set { _origin = value; }
        }

        string _sender;
        public string Sender
        {
            get { return _sender; }
            set { _sender = value; }
        }

        string _sessionid;
        public string Sessionid
        {
            get { return _sessionid; }
            set { _sessionid = value; }
        }

        object _payload;
        public object Payload
        {
            get { return _payload; }
            set { _payload = value; }
        }

        bool _completed;
        /// <summary>
        /// Only the constructor and this setter change it.
        /// </summary>
        public bool Completed
        {
            get { return _completed; }
            set { _completed = value; }
        }

        Nornenia.API.ResultContent _resultcontent;
        public Nornenia.API.ResultContent Resultcontent
        {
            get { return _resultcontent; }
            set { _resultcontent = value; }
        }

        bool _changeSortOrder;
        public bool ChangeSortOrder
        {
            get { return _changeSortOrder; }
            set { _changeSortOrder = value; }
        }
    }
}
