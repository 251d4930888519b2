/*
 * Turns a FIX message of type ISUp that carries a Base64 protobuf payload into an
 * InstrumentUpdate. Both public methods go through GetProtobufObject, which checks the message
 * type and the payload tag, then Base64-decodes the payload and deserializes it with one shared
 * serializer. If any of these checks fails, the result is null.
 */
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Messaging.Protobuf_Services.Interface;
using CALRIRIX.Messaging.Protobuf_Services.Utilities;
using CALRIRIX.Protobuf.Models;
using System;
using System.IO;
using System.Threading.Tasks;

namespace CALRIRIX.Business.InstrumentDefinition.Updates.NFRsModelUpdates
{
    /// <summary>
    /// Class for converting custom Fix tag message into protobuf object.
    /// </summary>
    public class FixTagToProtobuf : IFixTagToProtobuf
    {
        private readonly IMessageSerializer<InstrumentUpdate> _serializer 
            = new ProtobufSerializer<InstrumentUpdate>();
        private readonly string _correctMsgType = "ISUp";

        #region Public methods

        /// <summary>
        /// Converts <see cref="FixMessage"/> message into protobuf <see cref="InstrumentUpdate"/>
        /// </summary>
        /// <param name="msg">Variable <see cref="FixMessage"/></param>
        /// <returns><see cref="InstrumentUpdate"/> object.</returns>
        public InstrumentUpdate ConvertFixTagMsg(FixMessage msg)
        {
            return GetProtobufObject(msg);
        }
        /// <summary>
        /// Converts <see cref="FixMessage"/> message into protobuf <see cref="InstrumentUpdate"/>
        /// </summary>
        /// <param name="msg">Variable <see cref="FixMessage"/></param>
        /// <returns><see cref="InstrumentUpdate"/> object.</returns>
        public async Task<InstrumentUpdate> ConvertFixTagMsgAsync(FixMessage msg)
        {
            // Runs the same synchronous conversion on a thread-pool task and adds no other work.
            return await Task.Run(() => GetProtobufObject(msg));
        }
        #endregion
        #region Private methods
        private InstrumentUpdate GetProtobufObject(FixMessage msg)
        {
            string strBase64Binary;

            // Messages of another type, or without a non-empty payload, are rejected before any
            // decoding is tried.
            if (!IsCorrectFixMsg(msg, out strBase64Binary))
                return null;

            byte[] data = strBase64Binary.DecodeBase64(null);
            
            // A null or empty decode result gives null instead of deserializing an empty stream.
            if (data == null || data.Length == 0)
                return null;

            return _serializer.DeserializeItem(new MemoryStream(data));;
        }

        private bool IsCorrectFixMsg(FixMessage msg, out string base64String)
        {
            // Set here because the first return false comes before the payload tag is read, and an
            // out parameter must be assigned on every path.
            base64String = string.Empty;
            string messageType;

            // string.Equals is ordinal and case-sensitive, so a type of "isup" is rejected.
            if (!msg.TryGet(FixTag.MsgType, out messageType) || !messageType.Equals(_correctMsgType))
                return false;

            if(!msg.TryGet(FixTag.CustomBase64Protobuf, out base64String))
                return false;

            return !string.IsNullOrEmpty(base64String);
        }
        #endregion
    }
}
