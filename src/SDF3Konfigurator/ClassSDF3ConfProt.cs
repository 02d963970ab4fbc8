/*
 * Frames binary packets over a byte stream and parses them back. SendPacket Base64-encodes the
 * payload and appends its CRC32 as 8 hex characters. It passes the parts to the send callback
 * between begin and end bytes. onData reads incoming bytes one at a time. ACK and NAK bytes go to
 * the control callback, and collected packets are CRC-checked, decoded and passed to the packet
 * callback. The parser state and buffer position persist between onData calls, so one packet may
 * arrive across several chunks.
 */
using System;
using System.Text;
using System.Threading.Tasks;

namespace SDF3Konfigurator
{
    public class ClassSDF3ConfProt
    {
        public delegate int SendDataCallback(byte[] data);
        public delegate bool OnPacket(byte[] data);
        public delegate Task<bool> OnPacketAsync(byte[] data);
        public delegate int OnControl(ControlType controlType);

        SendDataCallback m_sendDataCallback;
        OnPacket m_onPacket;
        OnControl m_onControl;

        public enum PacketSpChar
        {
            PACKET_BEGIN_CH = 2,
            PACKET_END_CH = 4,
            PACKET_ACK_CH = 6,
            PACKET_NAK_CH = 21,
        }

        public enum ControlType
        {
            ACK = 0,
            NAK = 1,
        }
        /// <summary>
        /// Holds the Base64 text plus the 8 CRC characters of the packet being received. It is
        /// reused for every packet, and its length caps how long a packet can be.
        /// </summary>
        byte[] m_packetBuffer = new byte[1000000];

        public ClassSDF3ConfProt(SendDataCallback sendDataCallback, OnPacket onPacket, OnControl onControl)
        {
            m_sendDataCallback = sendDataCallback;
            m_onPacket = onPacket;
            m_onControl = onControl;
        }

        /// <summary>
        /// Sends four separate callback writes: begin byte, Base64 text, CRC, end byte. The CRC
        /// covers the Base64 text rather than the raw payload, matching what onData checks. For
        /// example, payload {0x01} becomes "AQ==", followed by the CRC of those 4 ASCII bytes.
        /// </summary>
        public void SendPacket(byte[] packet)
        {
            byte[] ch = new byte[1];
            byte[] vc = new byte[1];
            ch[0] = (byte)PacketSpChar.PACKET_BEGIN_CH;
            vc[0] = (byte)PacketSpChar.PACKET_END_CH;

            byte[] b64Packet = Encoding.ASCII.GetBytes(Convert.ToBase64String(packet));
            var crc = ClassUtils.CalcCRC32(b64Packet);
            // X8 always yields exactly 8 zero-padded uppercase hex digits, which the receiver
            // relies on when it splits off the last 8 bytes.
            byte[] crcBytes = Encoding.ASCII.GetBytes(crc.ToString("X8"));
            m_sendDataCallback(ch);
            m_sendDataCallback(b64Packet);
            m_sendDataCallback(crcBytes);
            m_sendDataCallback(vc);
        }

        private void SendACK()
        {
            byte[] ch = new byte[1];
            ch[0] = (byte)PacketSpChar.PACKET_ACK_CH;
            m_sendDataCallback(ch);
        }

        private void SendNAK()
        {
            byte[] ch = new byte[1];
            ch[0] = (byte)PacketSpChar.PACKET_NAK_CH;
            m_sendDataCallback(ch);
        }
        
        public enum ParserState 
        {
            PARSET_STATE_WAITFORBEGIN = 0,
            PARSET_STATE_COLLECTING = 1,
        }

        /// <summary>
        /// Starts as WAITFORBEGIN (value 0), so bytes before the first begin byte are ignored.
        /// </summary>
        ParserState m_ParserState;
        int m_currPacketPos;

        public void SendControl(ControlType ct)
        {
            byte[] ch = new byte[1];
            switch(ct)
            {
                case ControlType.ACK:
                    ch[0] = (byte)PacketSpChar.PACKET_ACK_CH;
                    break;
                case ControlType.NAK:
                    ch[0] = (byte)PacketSpChar.PACKET_NAK_CH;
                    break;
            }
            m_sendDataCallback(ch);
        }

        /// <summary>
        /// TickCount at the last delivered packet, used only for the console timing line.
        /// </summary>
        long timeSincePacket;
        public void onData(byte[] dataBuffer, int len)
        {
            for (int i = 0; i < len; i++)
            {
                try
                {
                    // Control bytes are tested first in every state, so they are never stored.
                    // Base64 and hex characters never take these values, so they cannot be
                    // mistaken for payload.
                    if (dataBuffer[i] == (byte)PacketSpChar.PACKET_ACK_CH)
                    {
                        m_onControl(ControlType.ACK);
                    }
                    else if (dataBuffer[i] == (byte)PacketSpChar.PACKET_NAK_CH)
                    {
                        m_onControl(ControlType.NAK);
                    }
                    else if (dataBuffer[i] == (byte)PacketSpChar.PACKET_BEGIN_CH)
                    {
                        // A begin byte restarts collection and drops any partial packet.
                        m_ParserState = ParserState.PARSET_STATE_COLLECTING;
                        m_currPacketPos = 0;
                    }
                    else if (m_ParserState == ParserState.PARSET_STATE_COLLECTING)
                    {
                        if (dataBuffer[i] == (byte)PacketSpChar.PACKET_END_CH)
                        {
                        	// A body shorter than 8 bytes cannot contain a CRC, so it is dropped
                        	// without a NAK.
                        	if (m_currPacketPos < 8)
	                        {
    	                        m_ParserState = ParserState.PARSET_STATE_WAITFORBEGIN;
        	                }
            	            else
                	        {
                             	// The CRC covers everything except the trailing 8 characters. With
                             	// 12 bytes "AQ==" plus 8 hex digits, only the first 4 are checked.
                             	var crc = ClassUtils.CalcCRC32(m_packetBuffer, m_currPacketPos - 8);                    	    
                                var rescivedCrcStr = Encoding.ASCII.GetString(m_packetBuffer, m_currPacketPos - 8, 8);

                            	// Non-hex CRC text makes ToUInt32 throw, which the catch below
                            	// turns into a NAK.
                            	if (crc == Convert.ToUInt32(rescivedCrcStr, 16))
                            	{
 	                               byte[] data = new byte[m_currPacketPos - 8];
    	                           Array.Copy(m_packetBuffer, data, data.Length);

    	                           // Malformed Base64 throws here and is also answered with NAK.
    	                           var decodedByte = Convert.FromBase64CharArray(Encoding.ASCII.GetChars(data), 0, data.Length);
                                Console.WriteLine("m_onPacket: " + (Environment.TickCount-timeSincePacket));
                                timeSincePacket = Environment.TickCount;

                    	       // The packet callback's result decides whether ACK or NAK is
                    	       // returned.
                    	       if (m_onPacket(decodedByte))
                               {
                                    SendACK();
                               }
                               else
                               {
                                SendNAK();
                               }
                            	}
                            	else
                            	{
                                	SendNAK();
                            	}

                            	m_ParserState = ParserState.PARSET_STATE_WAITFORBEGIN;

    	                    }
                        }
                        else
                        {
                            // On overflow the packet is abandoned with a NAK, and later bytes are
                            // ignored until the next begin byte.
                            if (m_currPacketPos >= m_packetBuffer.Length)
                            {
                                m_ParserState = ParserState.PARSET_STATE_WAITFORBEGIN;
                                SendNAK();
                            }
                            else
                            {
                                m_packetBuffer[m_currPacketPos++] = dataBuffer[i];
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception resets the parser and sends a NAK, then the loop continues
                    // with the next byte.
                    m_ParserState = ParserState.PARSET_STATE_WAITFORBEGIN;
                    SendNAK();
                }
            }
        }
    }

}
