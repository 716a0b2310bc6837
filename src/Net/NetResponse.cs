/*
 * Result of one NetManager request: whether it succeeded, which error occurred if not, and either
 * the server's reply text or a readable error description.
 */
namespace Solrenix.Net
{
    public enum NetResponseType
    {
        Ok,
        Error,
    }

    public enum NetErrorType
    {
        NoError,
        UnknownError,
        WrongLoginPassword,
        LoginExist,
        EmailExist,
        EmptyArea,
        WrongSignature,
        ClientIDNotExist,
        WrongParams,
        IncorrectTourneyID,
        InternetReachability,
        ServerReachability,
    }

    public struct NetResponse
    {
        public NetResponseType ResponseType;
        public NetErrorType ErrorType;
        public string Text;
    }
}
