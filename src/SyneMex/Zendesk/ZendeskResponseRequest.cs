namespace SyneMex.Zendesk
{
    [System.Serializable]
    public struct ZendeskResponseRequest
    {
        /// <summary>
        /// Represents the request id from Zendesk response'
        /// </summary>
        public string id;

        /// <summary>
        /// Represents the status of the request from Zendesk response. This can be "open", "solved", ...
        /// </summary>
        public string status;

        /// <summary>
        /// RepresentsThe id of the requester, the player
        /// </summary>
        public string requester_id;
    }
 }
