/*
 * Tests the framing protocol and its checksum in isolation. Two ClassSDF3ConfProt instances are
 * wired together by hand. Each takes a function that writes bytes out, one that receives a whole
 * packet and one that receives a control code. What the sender writes goes into the receiver's
 * onData, and the receiver's reply goes back to the sender.
 */
using System.Collections.Generic;
using System.Text;
using Xunit;

namespace SDF3Konfigurator.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void CalcCRC32_GivesTheStandardCheckValue()
        {
            var data = Encoding.ASCII.GetBytes("123456789");
            Assert.Equal(0xCBF43926u, ClassUtils.CalcCRC32(data));
            // The second argument limits the checksum to the first 9 bytes, so the trailing "xyz"
            // is ignored.
            Assert.Equal(0xCBF43926u, ClassUtils.CalcCRC32(Encoding.ASCII.GetBytes("123456789xyz"), 9));
        }

        [Fact]
        public void PacketArrivesWholeAndIsAcked_WrongCrcIsNakedAndNotDelivered()
        {
            var wire = new List<byte>();
            var delivered = new List<byte[]>();
            var controls = new List<ClassSDF3ConfProt.ControlType>();
            var sender = new ClassSDF3ConfProt(d => { wire.AddRange(d); return d.Length; }, d => true, c => { controls.Add(c); return 0; });
            var acks = new List<byte>();
            var receiver = new ClassSDF3ConfProt(d => { acks.AddRange(d); return d.Length; }, d => { delivered.Add(d); return true; }, c => 0);

            // Fields separated by 0x1C, plus a zero byte and 255, so the frame must carry bytes
            // that are not plain text.
            var packet = new byte[] { (byte)'S', (byte)'E', (byte)'T', 0x1C, 0xB9, 0x1C, 0, 255 };
            sender.SendPacket(packet);
            // A frame starts with 2 (STX) and ends with 4 (EOT).
            Assert.Equal(2, wire[0]);
            Assert.Equal(4, wire[wire.Count - 1]);
            receiver.onData(wire.ToArray(), wire.Count);
            Assert.Equal(packet, Assert.Single(delivered));
            // A good frame is answered with 6 (ACK), which the sender reports as ControlType.ACK.
            Assert.Equal(new byte[] { 6 }, acks.ToArray());
            sender.onData(acks.ToArray(), acks.Count);
            Assert.Equal(ClassSDF3ConfProt.ControlType.ACK, Assert.Single(controls));

            var bad = wire.ToArray();
            // Changes the byte just before the end marker to '1' if it was '0' and to '0'
            // otherwise, so it always differs and the checksum check fails.
            bad[bad.Length - 2] = (byte)(bad[bad.Length - 2] == (byte)'0' ? '1' : '0');
            acks.Clear();
            receiver.onData(bad, bad.Length);
            Assert.Single(delivered);
            // A bad frame is answered with 21 (NAK) and is not delivered.
            Assert.Equal(new byte[] { 21 }, acks.ToArray());
        }
    }
}
