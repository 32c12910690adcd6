/*
 * Defines a MailActionBase subclass that stores a private profile name and overrides Send with an
 * empty body.
 */
using Mivolix.Action;


namespace Mivolix.Mail
{
    class MapiMailAction : MailActionBase
    {
        string _profileName;

        public MapiMailAction()
        {
        }

        private string ProfileName
        {
            get { return _profileName; }
            set { _profileName = value; }
        }

        public override void Send()
        {
        }
    }
}
