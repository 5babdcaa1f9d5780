/*
 * Handles command 0xAA. A request body is start and count written as two UInt16 fields. A reply is
 * read into four MessageData items in order: the LoRa address and the supplier address as int, a
 * string read from a 20-byte field, and a 32-bit frequency.
 */
using System;
using System.Linq;
using System.IO;
using WelneTro.DataSerialization;

namespace WelneTro.DeviceManagerTool.LoRa.Message
{
    public class LoRaMessageAA : LoRaMessage
    {
        public override byte[] BodyToBytes()
        {
            if( MessageData.Count > 1 )
            {
                int count = ( int )MessageData[ 1 ];
                int start = ( int )MessageData[ 0 ];
                MemoryStream ms = new MemoryStream();
                WelneTro.DataSerialization.BaseParseUtility.WriteObject( ms, DeviceDataParse.ObjectToBytes( ( UInt16 )start, FieldType.UInt16, true ) );
                WelneTro.DataSerialization.BaseParseUtility.WriteObject( ms, DeviceDataParse.ObjectToBytes( ( UInt16 )count, FieldType.UInt16, true ) );
                return ms.ToArray();
            }
            return null;
        }

        public override void BodyFromBytes( byte[] bytes )
        {
            // The reply needs 2 + 2 + 20 + 4 = 28 bytes. A null or shorter body adds nothing to
            // MessageData, and any bytes past 28 are ignored.
            if( bytes == null || bytes.Length < 28 )
            {
                return;
            }
            int index = 0;
            ushort loraAddr = DeviceDataParse.ReadUInt16( bytes, ref index );
            ushort supplierAddr = DeviceDataParse.ReadUInt16( bytes, ref index );
            string SN = DeviceDataParse.ReadString( bytes, ref index, 20 );
            int frequency = DeviceDataParse.ReadInt32( bytes, ref index );
            MessageData.Add( ( int )loraAddr );
            MessageData.Add( ( int )supplierAddr);
            MessageData.Add( SN );
            MessageData.Add( frequency );
        }
    }
}
