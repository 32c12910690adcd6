/*
 * Selects which transport MailActionImpl.Send uses: SMTP, Extended MAPI or Simple MAPI.
 */
namespace Mivolix.Mail
{
    public enum MailMode
    {
        SMTP = 0,
        EXTENDED_MAPI = 1,
        MAPI = 2,
    }
}
