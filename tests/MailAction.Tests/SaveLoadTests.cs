/*
 * Saves actions to XML and reads them back the way the host does. The first case checks that the
 * id, name, subject, body, size options, manual flag and recipient addresses, in order, all come
 * back. The second checks that an action with no recipients still loads.
 */
using System.Linq;
using Mivolix.Mail;
using Xunit;

namespace MailAction.Tests
{
    public class SaveLoadTests
    {
        [Fact]
        public void SavedActionLoadsBackWhole()
        {
            MailActionImpl action = Helpers.NewAction();
            action.Name = "Daily";
            action.MaxTotalFileSize = 123;
            action.UseFileSizeLimitation = false;
            action.UseManualSending = true;

            MailActionImpl loaded = Helpers.Reload(action);

            Assert.Equal(action.Id, loaded.Id);
            Assert.Equal("Daily", loaded.Name);
            Assert.Equal("Report", loaded.Subject);
            Assert.Equal("line one\nline two", loaded.Body);
            Assert.Equal(123, loaded.MaxTotalFileSize);
            Assert.False(loaded.UseFileSizeLimitation);
            Assert.True(loaded.UseManualSending);
            Assert.Equal(new[] { "alice@example.com", "bob@example.com" },
                loaded.GetRecipients().Select(c => c.MailAddress));
        }

        [Fact]
        public void ActionWithoutRecipientsLoads()
        {
            MailActionImpl action = Helpers.NewAction();
            // Removes the two recipients the helper added, so the saved action has none.
            action.ClearRecipients();

            MailActionImpl loaded = Helpers.Reload(action);

            Assert.Empty(loaded.GetRecipients());
            Assert.Equal(action.Id, loaded.Id);
        }
    }
}
