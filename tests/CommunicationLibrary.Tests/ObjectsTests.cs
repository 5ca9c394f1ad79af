/*
 * Round-trips objects through the object-transfer commands on a device opened by TcpSession, and
 * checks the XML and BASE36 helpers locally without any device. Recipe is the payload for both the
 * binary and the JSON transfer. Its value-based Equals lets each assertion compare a decoded copy
 * with the shared Sample. Each reply is checked for its error code, its echoed ID and the object
 * or text it carries.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CommunicationLibrary.Communication.API.ObjectTransfer;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.ObjectTransfer;
using CommunicationLibrary.Communication.Utils.HWUID;
using CommunicationLibrary.Communication.Utils.XML;
using Xunit;

namespace CommunicationLibrary.Tests
{
    /// <summary>
    /// [Serializable] lets the binary transfer accept a Recipe; the ManualResetEventSlim in the
    /// second test lacks it and is refused.
    /// </summary>
    [Serializable]
    public class Recipe
    {
        public string Name;
        public int Steps;
        public double Intensity;
        public List<int> Channels;
        public DateTime Created;

        public override bool Equals(object obj)
        {
            // Channels are compared through their comma-joined text, so two lists match only with
            // the same values in the same order: {1,3,5} matches {1,3,5} but not {5,3,1}.
            return obj is Recipe r && r.Name == Name && r.Steps == Steps && r.Intensity == Intensity
                && r.Created == Created && string.Join(",", r.Channels) == string.Join(",", Channels);
        }

        public override int GetHashCode()
        {
            // Equal recipes always have equal Steps, so this hash stays consistent with Equals.
            return Steps;
        }
    }

    public class ObjectsTests
    {
        /// <summary>
        /// One shared instance; every transfer and the XML round trip compare their decoded copy
        /// with it by value.
        /// </summary>
        private static readonly Recipe Sample = new Recipe
        {
            Name = "Bloom", Steps = 7, Intensity = 0.75, Channels = new List<int> { 1, 3, 5 }, Created = new DateTime(2026, 1, 2, 3, 4, 5)
        };

        [Fact]
        public void J26_BinaryAndJsonObjectsComeBackEqualSyncAndAsync()
        {
            using (var s = new TcpSession("--version", "2"))
            {
                var api = new ObjectTransferAPI();
                var binary = api.ObjectTransfer.Sync.CsharpBinaryObjectTransfer(s.Main,
                    new CsharpBinaryObjectTransfer_Send { ID = 0xA1B2C3D4, ObjectToSend = Sample }, 1000);
                Assert.Equal(ErrorCode.ERR_OK, binary.Error);
                Assert.Equal(0xA1B2C3D4, binary.ID);
                Assert.Equal(Sample, binary.ReceivedObject);

                // The first type argument is the type sent and the second the type expected back,
                // as the mismatched pair in the next test shows.
                var json = api.ObjectTransfer.Sync.JsonObjectTransfer<Recipe, Recipe>(s.Main,
                    new JsonObjectTransfer_Send<Recipe> { ID = 9, dataObject = Sample }, 1000);
                Assert.Equal(ErrorCode.ERR_OK, json.Error);
                Assert.Equal(9u, json.ID);
                Assert.Equal(Sample, json.DataObject);

                var done = new ManualResetEventSlim();
                JsonObjectTransfer_Receive text = null;
                // This form sends the JSON text as given, and the non-ASCII character must come
                // back unchanged.
                api.ObjectTransfer.Async.JsonObjectTransfer(s.Main, new JsonObjectTransfer_Send { ID = 4, JsonString = "{\"a\":\"ü\"}" }, 1000,
                    (t, r) => { text = r; done.Set(); });
                // The callback runs on another thread, so the test waits up to 3 s before reading
                // text.
                Assert.True(done.Wait(3000));
                Assert.Equal(ErrorCode.ERR_OK, text.Error);
                Assert.Equal(4u, text.ID);
                Assert.Equal("{\"a\":\"ü\"}", text.JsonString);
            }
        }

        [Fact]
        public void ObjectTransferNeedsASerializableObjectAndCannotTravelInVersion1()
        {
            using (var s = new TcpSession("--version", "3"))
            {
                var api = new ObjectTransferAPI();
                // An object BinaryFormatter refuses goes out as an empty payload; a reply without an object is a parsing error.
                var refused = api.ObjectTransfer.Sync.CsharpBinaryObjectTransfer(s.Main,
                    new CsharpBinaryObjectTransfer_Send { ID = 1, ObjectToSend = new ManualResetEventSlim() }, 1000);
                Assert.Equal(ErrorCode.ErrParsingError, refused.Error);
                // A string is sent but a Recipe is expected back, so decoding the reply fails with
                // a parsing error.
                var wrongType = api.ObjectTransfer.Sync.JsonObjectTransfer<string, Recipe>(s.Main,
                    new JsonObjectTransfer_Send<string> { ID = 3, dataObject = "x" }, 1000);
                Assert.Equal(ErrorCode.ErrParsingError, wrongType.Error);
            }
            using (var s = new TcpSession("--version", "1"))
            {
                // With packet version 1 no answer arrives within the 300 ms allowed, so the caller
                // sees a timeout rather than a device error.
                var reply = new ObjectTransferAPI().ObjectTransfer.Sync.CsharpBinaryObjectTransfer(s.Main,
                    new CsharpBinaryObjectTransfer_Send { ID = 1, ObjectToSend = Sample }, 300);
                Assert.Equal(ErrorCode.ErrTimeOut, reply.Error);
            }
        }

        [Fact]
        public void J27_XmlAndBase36RoundTrip()
        {
            var xml = XML_WriterReader<Recipe>.ToXml(Sample);
            Assert.Contains("<Name>Bloom</Name>", xml);
            Assert.Equal(Sample, XML_WriterReader<Recipe>.FromXml(xml));

            // Z is digit 35, so "ZZ" is 35 × 36 + 35 = 1295, the largest two-digit value; zero
            // still encodes to one digit.
            Assert.Equal("ZZ", BASE36.Encode(1295));
            Assert.Equal("0", BASE36.Encode(0));
            Assert.Equal(1295, BASE36.Decode("ZZ"));
            // Encode takes an unsigned value and Decode returns a signed one; a 15-digit value
            // survives the round trip.
            Assert.Equal(123456789012345L, BASE36.Decode(BASE36.Encode(123456789012345UL)));
            // Decode reports input it does not accept as -1; "z1" is refused while the uppercase
            // "ZZ" above decodes.
            Assert.Equal(-1, BASE36.Decode("z1"));
        }
    }
}
