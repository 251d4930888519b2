// Stand-in server base (the real servers are not available here): what every stand-in shares.
using System;
using System.IO;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Messaging;

namespace CALRIRIX.StandIns
{
    /// <summary>
    /// A stand-in for one server: registered on the message bus under the target name the
    /// library sends to, it answers each message on the group the sender named and can broadcast
    /// to any group. Its data comes from the files in stubs/data, copied beside this assembly.
    /// </summary>
    public abstract class StandInServer : IDisposable
    {
        protected StandInServer(string targetName)
        {
            TargetName = targetName;
            SecomConnection.Instance.RegisterTarget(targetName, (text, replyGroup, user) =>
            {
                Sender = user;
                OnMessage(text, replyGroup);
            });
        }

        public string TargetName { get; }

        /// <summary>
        /// The user whose connection sent the message being answered (one message at a time).
        /// </summary>
        protected string Sender { get; private set; }

        /// <summary>
        /// One message sent to this server, with the group its replies go to.
        /// </summary>
        protected abstract void OnMessage(string text, string replyGroup);

        protected void Reply(string replyGroup, FixMessage reply)
        {
            Broadcast(replyGroup, reply.ToString());
        }

        public void Broadcast(string group, string text)
        {
            SecomConnection.Instance.Publish(group, text, TargetName);
        }

        public static string DataFile(string name)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(StandInServer).Assembly.Location), "data", name);
        }

        public void Dispose()
        {
            SecomConnection.Instance.UnregisterTarget(TargetName);
        }
    }
}
