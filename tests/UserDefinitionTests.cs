using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using Xunit;

namespace CALRIRIX.Business.Tests
{
    public class UserDefinitionTests
    {
        /// <summary>
        /// Builds a web-logon message with the XML document carried whole in the Text tag.
        /// </summary>
        private static FixMessage WebLogon(string xml)
        {
            var message = new FixMessage();
            message.Set(FixTag.MsgType, "U+");
            message.Set(FixTag.Text, xml);
            return message;
        }

        [Fact]
        public void WebLogonReportsOnlyTheFieldsThatChanged()
        {
            var user = new UserDefinition();

            // An Unknown element sits beside the known one; the test checks only that L2UserName
            // is reported and stored.
            var first = (TagUpdate<UserManagerUpdateFields>)user.Process(WebLogon("<Doc><L2UserName>jsmith</L2UserName><Unknown>x</Unknown></Doc>"));
            Assert.True(first.Contains(UserManagerUpdateFields.L2UserName));
            Assert.Equal("jsmith", user.GetField(UserManagerUpdateFields.L2UserName));

            // The same value sent again must give null, not an empty update.
            Assert.Null(user.Process(WebLogon("<Doc><L2UserName>jsmith</L2UserName></Doc>")));

            // The nested L2User/WebsiteId element maps to WebsiteId, and the update lists only
            // that field even though L2UserName is still held.
            var third = (TagUpdate<UserManagerUpdateFields>)user.Process(WebLogon("<Doc><L2User><WebsiteId>uk</WebsiteId></L2User></Doc>"));
            Assert.True(third.Contains(UserManagerUpdateFields.WebsiteId));
            Assert.False(third.Contains(UserManagerUpdateFields.L2UserName));
        }

        [Fact]
        public void FieldsLogOnAndLogOffReportsWhatWasDropped()
        {
            var user = new UserDefinition();
            var logon = new FixMessage();
            logon.Set(FixTag.MsgType, "A");
            logon.Set(FixTag.Account, "ABC12");

            var update = (UserDefinitionUpdate)user.Process(logon);
            Assert.True(user.IsLoggedOn);
            Assert.True(update.Contains(FixTag.Account));
            // MsgType itself is never reported as a changed field.
            Assert.False(update.Contains(FixTag.MsgType));
            Assert.Null(user.Process(logon));

            var logoff = new FixMessage();
            logoff.Set(FixTag.MsgType, "5");
            update = (UserDefinitionUpdate)user.Process(logoff);
            Assert.False(user.IsLoggedOn);
            // Logoff reports Account as changed because it was dropped, and the field then reads
            // null.
            Assert.True(update.Contains(FixTag.Account));
            Assert.Null(user.GetField(FixTag.Account));
        }
    }
}
