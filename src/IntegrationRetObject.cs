using System.Runtime.Serialization;

namespace Integration
{
    public enum IntegrationReturnCode
    {
        Ok,
        Error
    }

    /// <summary>
    /// What every public job gives back: Ok or Error, a message, and the job's data as text.
    /// </summary>
    [DataContract]
    public class IntegrationRetObject
    {
        [DataMember]
        public IntegrationReturnCode ReturnCode;

        [DataMember]
        public string Message;

        [DataMember]
        public string JsonDataTable;

        [DataMember]
        public string JsonDataTableExtn;

        public IntegrationRetObject(IntegrationReturnCode returnCode, string message)
        {
            ReturnCode = returnCode;
            Message = message;
        }
    }
}
