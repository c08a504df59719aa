/*
 * Holds the result of a server call as either an error code or a session string. The session
 * constructor sets Errors to ServerError.NoError, and the error constructor leaves Session null.
 */
namespace FlasherGui
{
    public class ServerResponse
    {
        private ServerError errors;
        private string session;

        public ServerResponse(ServerError errors)
        {
            this.errors = errors;
            this.session = null;
        }

        public ServerResponse(string session)
        {
            this.session = session;
            this.errors = ServerError.NoError;
        }

        public ServerError Errors
        {
            get
            {
                return errors;
            }
        }

        public string Session
        {
            get
            {
                return session;
            }
        }
    }
}
